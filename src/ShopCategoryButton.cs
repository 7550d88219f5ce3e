/*
 * Drives one shop category button. InitButton stores the category, maps its Name to an
 * EShopCategory, shows the matching thumbnail object and fills its images, sets the corner banner
 * and picks a skin sprite. Select clears a pending one-shot outside banner and asks the shared
 * ShopManager to open the category. The static ShopManager must be assigned before InitButton,
 * InitBanner or Select run, and InitButton must run before Select, because it sets
 * currentCategory.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using static XMLStructure;
using System;

public class ShopCategoryButton : MonoBehaviour
{
    public enum EShopCategory
    {
        Packs,
        Heros,
        Hats,
        Houses,
        Decos,
        Rewards,
        Buildings,
        News,
        Plots,
        Event,
        Gambling,
    }

    public Text categoryTitle;
    public GameObject thumbPacks;
    public GameObject thumbHeros;
    public GameObject thumbHats;
    public GameObject thumbHouses;
    public GameObject thumbDecos;
    public GameObject thumbBuildings;
    public GameObject thumbNews;
    public GameObject thumbPlots;
    public GameObject thumbRewards;
    public GameObject thumbEvent;
    public GameObject thumbGambling;
    public GameObject specialBanner;
    public Image buttonSkin;
    public List<Sprite> availableSkins;

    /// <summary>
    /// Shared by every button. It is read for promotions, the daily news list, category removal and
    /// switching categories.
    /// </summary>
    public static ShopManagerV2 ShopManager;

    /// <summary>
    /// Set in InitButton. Select, FillThumbsImage and the category removal in
    /// SetThumbnailFromCategory all read it.
    /// </summary>
    CityBuilderShopInterface.CityBuilderCategory currentCategory;

    void Awake()
    {
        // Default deactive
        ActivateBanner(false);
    }

    // UI button
    public void InitButton(string title, CityBuilderShopInterface.CityBuilderCategory category)
    {
        categoryTitle.text = title;
        currentCategory = category;

        // currentCategory is assigned first because the thumbnail fill and the removal on a
        // missing thumbnail both read it.
        SetThumbnailFromCategory(GetCategoryFromString(currentCategory.Name));

        InitBanner(category);

        // Skin is an index into availableSkins. With 3 skins, Skin 3 fails the check and the
        // prefab's current sprite stays.
        if (availableSkins.Count > category.Skin)
        {
            buttonSkin.sprite = availableSkins[category.Skin];
        }
    }

    // UI button
    // Open the shop selected category
    public void Select()
    {
		// Remove outside banner notification if needed
		if (currentCategory.OutsideBanner != null && ShopManagerV2.VisitOneShotBanner(currentCategory, currentCategory.OutsideBanner)) {
			// Save and hide happen only when VisitOneShotBanner returns true, so the banner is
			// dismissed once and that state is persisted.
			GPGSCenter.RequestAutoSave();
			ActivateBanner(false);
        }

        ShopManager.SetCategory(currentCategory.Name);
	}

    public void InitBanner(CityBuilderShopInterface.CityBuilderCategory category)
    {
        // Display discount read only field instead of banner property
        string vBanner = (ShopManager.IsCategoryPromoted(category)) ? "cat_banner_discount" : category.Banner;

        // If not discount and with a custom banner coming from outside
		if (category.OutsideBanner != null && !ShopManagerV2.HasOneShotBannerBeenVisitedYet(category.Name, category.OutsideBanner)) {
            vBanner = category.OutsideBanner.Label;
        }

        // A null or empty label hides the banner, for example when the category is not promoted
        // and has no Banner or unvisited outside banner.
        if (!string.IsNullOrEmpty(vBanner))
        {
            ActivateBanner(true, vBanner);
        }
        else
        {
            ActivateBanner(false);
        }
    }

    public void ActivateBanner(bool activate, string bannerLabel = null)
    {
        // The text is only rewritten when showing. The label is a localization key resolved
        // through Localization.Instance.
        if (activate)
        {
            // Change Text
            Text vContent = specialBanner.GetComponentInChildren<Text>();
            if (vContent != null)
            {
				vContent.text = Localization.Instance.GetLabel(bannerLabel);
            }
        }

        if (specialBanner != null)
        {
            specialBanner.gameObject.SetActive(activate);
        }
    }

    public void SetThumbnailFromCategory(EShopCategory category)
    {
        // Every thumbnail is hidden first, so at most one stays visible after the lookup.
        ResetThumbnail();

        GameObject vResult = GetThumbnailObjectFromCategory(category);

        // On null, the category is removed from ShopManager.Categories. The News case returns null
        // when no item is dated today, and an unassigned thumb field also leads here.
        if (vResult != null)
        {
            vResult.SetActive(true);
        }
        else
        {
            // No thumbnail = category delete
            ShopManager.Categories.Remove(currentCategory);
        }
    }

    private void ResetThumbnail()
    {
        thumbBuildings.SetActive(false);
        thumbDecos.SetActive(false);
        thumbRewards.SetActive(false);
        thumbHats.SetActive(false);
        thumbHeros.SetActive(false);
        thumbHouses.SetActive(false);
        thumbPacks.SetActive(false);
        thumbNews.SetActive(false);
        thumbPlots.SetActive(false);
        thumbEvent.SetActive(false);
        thumbGambling.SetActive(false);
    }

    public GameObject GetThumbnailObjectFromCategory(EShopCategory category)
    {
        GameObject vResult = null;

        switch (category)
        {
            case EShopCategory.Buildings:
                vResult = thumbBuildings;
                break;
            case EShopCategory.Decos:
                vResult = thumbDecos;
                break;
            case EShopCategory.Rewards:
                vResult = thumbRewards;
                break;
            case EShopCategory.Hats:
                vResult = thumbHats;
                break;
            case EShopCategory.Heros:
                vResult = thumbHeros;
                break;
            case EShopCategory.Houses:
                vResult = thumbHouses;
                break;
            case EShopCategory.Packs:
                vResult = thumbPacks;
                break;
            case EShopCategory.News:
                // Matches on month and day only, ignoring the year. An item dated 14 March of any
                // year counts on every 14 March.
                if (ShopManager.dailyRoll.monthlyXml.itemsList.item.FindAll(x => x.date.Month == DateTime.Today.Month && x.date.Day == DateTime.Today.Day).Count <= 0)
                {
                    vResult = null;
                    break;
                }
                else
                {
                    vResult = thumbNews;
                    break;
                }
            case EShopCategory.Plots:
                vResult = thumbPlots;
                break;
            case EShopCategory.Event:
                vResult = thumbEvent;
                break;
            case EShopCategory.Gambling:
                vResult = thumbGambling;
                break;
            // Every declared enum value has its own case, so only values outside the enum fall
            // back to the Buildings thumbnail.
            default:
                vResult = thumbBuildings;
                break;
        }

        // Called even when vResult is null; FillThumbsImage then does nothing.
        FillThumbsImage(vResult);

        return vResult;
    }

    private void FillThumbsImage(GameObject vResult)
    {
        // With no thumbs listed, the prefab's own images stay unchanged.
        if (vResult != null && currentCategory.thumbs != null && currentCategory.thumbs.Count > 0)
        {
            Image[] imagesInThumb = vResult.GetComponentsInChildren<Image>();

            int thumbIndex = 0;

            foreach (Image vChild in imagesInThumb)
            {
                // Only child images whose name contains "thumb" are replaced. Each one takes the
                // next entry in order: the first such image gets thumbs[0], the second gets
                // thumbs[1], each loaded from Resources by its Name.
                if (vChild.name.Contains("thumb"))
                {
                    vChild.sprite = Resources.Load<Sprite>(currentCategory.thumbs[thumbIndex++].Name);
                }
            }
        }
    }

    /// <summary>
    /// Translates the category Name key into the enum. "cat_accessories" maps to Hats,
    /// "cat_characters" maps to Heros, and any unknown or null name becomes Buildings.
    /// </summary>
    public EShopCategory GetCategoryFromString(string categoryName)
    {
        EShopCategory category;

        switch (categoryName)
        {
            case "cat_buildings":
                category = EShopCategory.Buildings;
                break;
            case "cat_decos":
                category = EShopCategory.Decos;
                break;
            case "cat_rewards":
                category = EShopCategory.Rewards;
                break;
            case "cat_accessories":
                category = EShopCategory.Hats;
                break;
            case "cat_characters":
                category = EShopCategory.Heros;
                break;
            case "cat_houses":
                category = EShopCategory.Houses;
                break;
            case "cat_packs":
                category = EShopCategory.Packs;
                break;
            case "cat_news":
                category = EShopCategory.News;
                break;
            case "cat_plots":
                category = EShopCategory.Plots;
                break;
            case "cat_event":
                category = EShopCategory.Event;
                break;
            case "cat_gambling":
                category = EShopCategory.Gambling;
                break;
            default:
                category = EShopCategory.Buildings;
                break;
        }

        return category;
    }
}
