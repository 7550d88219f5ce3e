/*
 * Fills one shop entry's widgets from an item record and passes purchase and help-panel requests
 * back to the owning ShopManagerV2. Initialize stores the item, the shop and a force-unlock flag,
 * then runs ClearUI to reset every widget before InitUI rebuilds it, so one component can be
 * reused for another item. InitUI sets the thumbnail, price and banner, then branches on item
 * type: packs go through LoadPackInfo, other items through LoadBuildingInfo, which chooses
 * building, accessory, set or hero help data and may lock the item. Locks and discounts mostly
 * toggle itemButton.interactable and overwrite the price text, so the order of these steps decides
 * what the player finally sees.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System.Collections.Generic;

using System;

using System.Linq;

public class ShopItemV2 : MonoBehaviour
{
    /// <summary>
    /// Groups a label, a secondary text, an icon and the parent object whose active state shows or
    /// hides the whole row.
    /// </summary>
    [System.Serializable]
    public class UIData
    {
        public Text Text;
        public Text bonusText;
        public Image Image;
        public GameObject Parent;
    }
    public Image thumbnail;
    public Button itemButton;	//click to get item
    public UIData moneyGain;
    public UIData xpGain;
    public UIData price;

    public UIData oldPrice;
    public Text itemTitleHolder;
    public GameObject banner;

    [Space(20)]
    [Header("Help section")]
    public Button helpButton;
    public Button closeHelpButton;
    public GameObject BuildingTimeSection;
    public GameObject BuildingCycleSection;
    public GameObject constructionHeroRequired;
    public Text constructionDuration;

    public GameObject cycleHeroRequired;
    public UIData cycleDuration;
    /// <summary>
    /// Rows of the help cycle section, filled from index 0 upward by LoadBuildingHelpInfo: an
    /// optional cost row first, then the gain rows.
    /// </summary>
    public List<UIData> cycleGainList;

    public UIData coolDown;

    public GameObject AccessoryEffectSection;
    /// <summary>
    /// Rows for hero effects; LoadHeroEffectHelpInfo fills no more rows than this list holds.
    /// </summary>
    public List<UIData> AccessoryEffectList;

    public Text AccessorySetText;

    public UnityEvent openHelpEvents;
    public UnityEvent closeHelpEvents;

    /// <summary>
    /// Set only by Initialize and read by every other method, so Initialize must run before Buy,
    /// OpenHelp or any UI method.
    /// </summary>
    XMLStructure.ShopItems.CityBuilderShop.Item currentItem;
	ShopManagerV2 _sM;
    public XMLStructure.ShopItems.CityBuilderShop.Item CurrentItem
    {
        get
        {
            return currentItem;
        }
    }

    static ShopItemV2 openedItemRef = null;

    Rect rectT;
    Transform childTransform;
    /// <summary>
    /// When true, LoadBuildingInfo skips the unlock-level check, and InitUI may apply the discount
    /// even with no sale flag.
    /// </summary>
    bool forceUnlock = false;

    /// <summary>
    /// ClearUI must run before InitUI, because InitUI only switches on the parts that apply to the
    /// new item and leaves the rest at the cleared defaults.
    /// </summary>
    public void Initialize(XMLStructure.ShopItems.CityBuilderShop.Item item, ShopManagerV2 shop, bool ForceUnlock = false)
    {
        currentItem = item;
		_sM = shop;

        forceUnlock = ForceUnlock;

        ClearUI();
        InitUI();
    }

    /// <summary>
    /// Passes this component so the shop manager can read CurrentItem.
    /// </summary>
    public void Buy()
    {
        _sM.BuyItem(this);
    }

    /// <summary>
    /// Fires the matching UnityEvent, then notifies the shop manager; the manager call sits inside
    /// the null check, so it is skipped when the event field is null.
    /// </summary>
    public void OpenHelp(bool open)
    {
        if (open)
        {
            if (openHelpEvents != null)
            {
                openHelpEvents.Invoke();

                _sM.RequestHelpOpen(this, true);
            }
        }
        else
        {
            if (closeHelpEvents != null)
            {
                closeHelpEvents.Invoke();

                _sM.RequestHelpOpen(this, false);
            }

        }

    }

    #region private functions
    /// <summary>
    /// Default state: button and help clickable, money and XP rows and the price icon visible;
    /// banner, old price, hero flags, help sections, cooldown and every accessory and cycle row
    /// hidden.
    /// </summary>
    void ClearUI()
    {
        itemButton.interactable = true;

        banner.SetActive(false);

        helpButton.interactable = true;

        moneyGain.Parent.SetActive(true);
        xpGain.Parent.SetActive(true);
        price.Image.gameObject.SetActive(true);
        oldPrice.Parent.SetActive(false);




        cycleHeroRequired.SetActive(false);
        constructionHeroRequired.SetActive(false);

        helpButton.gameObject.SetActive(true);
        closeHelpButton.gameObject.SetActive(false);

        BuildingTimeSection.SetActive(false);
        BuildingCycleSection.SetActive(false);
        AccessoryEffectSection.SetActive(false);

        coolDown.Parent.SetActive(false);

        for (int i = 0; i < AccessoryEffectList.Count; i++)
        {
            AccessoryEffectList[i].Parent.SetActive(false);
        }

        for (int i = 0; i < cycleGainList.Count; i++)
        {
            cycleGainList[i].Parent.SetActive(false);
        }

        AccessorySetText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Order matters: price and banner are set first, then the type branch may replace the price
    /// text with owned or lock labels, and the discount step at the end runs only if the button is
    /// still clickable.
    /// </summary>
    void InitUI()
    {
        //define sprite
        thumbnail.sprite = Resources.Load<Sprite>(_sM.GetShopThumbPath(currentItem, 1));

        //define price
        if (currentItem.Currency.Amount == 0)
        {
            price.Text.text = Localization.Instance.GetLabel("shopitem_free");
        }
        else
        {
            // Real-money amounts are stored in hundredths, so 499 shows as 4.99; G7 keeps up to
            // seven significant digits and drops trailing zeros.
            if (currentItem.Currency.Id == XMLStructure.Currencies.TypeOfCurrency.RealMoney)
                price.Text.text = (currentItem.Currency.Amount * .01).ToString("G7");
            else
                price.Text.text = currentItem.Currency.Amount.ToString();
        }
        // The currency icon is set even for free items.
        price.Image.sprite = ProfileManager.GetCoinSprite((int)currentItem.Currency.Id);

        // Runs before the type branch; ApplyDiscountToItem may later show the banner with a
        // percentage when the item has no banner key.
        ActivateBannerIfNeeded();

        switch (currentItem.Type)
        {
            case XMLStructure.ShopItems.TypeOfItem.Pack:

                LoadPackInfo();

                break;
            // A unique item counts as owned when its building is on the map, the profile holds at
            // least one, or it has bonus items that are not valid; with 2 invalid out of 5 bonus
            // items the price reads the owned label followed by 2/5.
            case XMLStructure.ShopItems.TypeOfItem.Unique:
                //If item is in place or if item is already owned we disable the button
                if (_sM.CBM.IsBuildingPresentOnMap(currentItem) ||
                    CityBuilderProfileManager.GetQuantityItem(currentItem.Id, 0) > 0 ||
                    (currentItem.BonusItems != null && !_sM.AreBonusItemsValid(currentItem)))
                {
                    price.Text.text = Localization.Instance.GetLabel("shopitem_owned");
                    int countInvalid = _sM.CountInvalidBonusItems(currentItem);
                    if (countInvalid > 0)
                    {
                        price.Text.text += " " + countInvalid + "/" + currentItem.BonusItems.items.Count;
                    }
                    price.Image.gameObject.SetActive(false);
                    itemButton.interactable = false;
                }				
                goto default;

            default:
                // Reached by both unique items and every type other than Pack; the title is the
                // localized item id.
                itemTitleHolder.text = Localization.Instance.GetLabel(currentItem.Id);
                LoadBuildingInfo();
                break;
        }

        // Needs the button to still be clickable after the owned and lock checks;
        // ApplyDiscountToItem returns at once when the discount is zero, so forceUnlock or a sale
        // alone changes nothing on screen.
        if ((itemButton.interactable && currentItem.DiscountAmount != 0) || (itemButton.interactable && forceUnlock) || (itemButton.interactable && _sM.IsItemOnSale(CurrentItem)))
        {
            ApplyDiscountToItem();
        }
    }

    /// <summary>
    /// Items with building settings whose Name matches the item id show building stats; the rest
    /// are handled by their accessory or character category.
    /// </summary>
    void LoadBuildingInfo()
    {
        //If it is marked as exclusive
        if (CurrentItem.Categories.Exists(x => x.Id == "cat_gambling"))
        {
            // A cat_gambling item is made unpurchasable first, with the exclusive label and gacha
            // icon in the price slot.
            IsExclusiveItem();
        }

        // Find gives null when no building setting has a Name equal to the item id, which sends
        // the item to the else branch below.
        XMLStructure.CityBuilderBuildingsSettings.Settings buildTypeValue = CityBuilderProfileManager.Buildings.BuildingsSettings.Find(x => x.Name == currentItem.Id);
        if (buildTypeValue != null)
        {
            // Every figure shown for a building comes from the first evolution stage.
            XMLStructure.CityBuilderBuildingsSettings.Settings.EvolutionSettings evolutionSettingsStage1 = buildTypeValue.BuildingsEvolutionSettings[0];

            xpGain.Image.sprite = _sM.CBPM.XPIcon;
            xpGain.Text.text = "" + evolutionSettingsStage1.GainXP;

            //Definition of help section and first icon xpGain
            moneyGain.Parent.SetActive(false);
            xpGain.Parent.SetActive(false);
            // Building type chooses the summary rows: None shows neither, Path and Deco show XP
            // only, House shows XP and population, every other type shows XP and its first cycle
            // gain.
            switch (buildTypeValue.CurrentType)
            {
                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.None:
                    break;

                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path:
                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco:
                    xpGain.Parent.SetActive(true);
                    break;

                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House:
                    xpGain.Parent.SetActive(true);
                    moneyGain.Parent.SetActive(true);

                    moneyGain.Image.sprite = _sM.Pop;
                    moneyGain.Text.text = evolutionSettingsStage1.Population.ToString();
                    break;
                default:
                    xpGain.Parent.SetActive(true);
                    moneyGain.Parent.SetActive(true);

                    moneyGain.Image.sprite = ProfileManager.GetCoinSprite((int)evolutionSettingsStage1.CycleGain[0].Id);
                    moneyGain.Text.text = evolutionSettingsStage1.CycleGain[0].Amount.ToString();
                    break;
            }

            //if not forced unlock and there is no banner, define its locked state
            if (!forceUnlock && currentItem.Banner == null)
            {

                //check if it's unlocked and define as such
                IsBuildingUnlocked(buildTypeValue);
            }

            //buildings with a current type above 4000 show extra information in the help section
            if (itemButton.interactable && (int)buildTypeValue.CurrentType > 4000)
            {
                helpButton.interactable = true;
                LoadBuildingHelpInfo(buildTypeValue);
            }
            else
            {
                // Help stays off when the item is locked or owned, or its type value is 4000 or
                // lower.
                helpButton.interactable = false;
            }
        }
        else
        {
            // Help starts disabled here; LoadHeroEffectHelpInfo turns it back on when it receives
            // at least one effect.
            helpButton.interactable = false;
            moneyGain.Parent.SetActive(false);
            xpGain.Parent.SetActive(false);

            if (CurrentItem.Categories.Exists(x => x.Id == "cat_accessories"))
            {
                // Minigolf and runner accessories are gated by cup progress; when that lock
                // disables the button, the help loaders below are skipped.
                if (CurrentItem.Id.Contains("minigolf") || CurrentItem.Id.Contains("runner"))
                {
                    IsMiniGameItemUnlocked();
                }

                if (itemButton.interactable)
                {
                    // The item id is tried first as a single accessory, then as a set id.
                    XMLStructure.HeroAccessories.Accessory accessory = CityBuilderProfileManager.HeroAccessories.AccessoriesList.Find(x => x.Id == currentItem.Id);
                    if (accessory != null)
                    {
                        LoadAccessoriesHelpInfo(accessory);
                    }
                    else
                    {
                        XMLStructure.HeroAccessories.Set setData = CityBuilderProfileManager.HeroAccessories.SetsList.Find(x => x.Id == CurrentItem.Id);
                        if (setData != null)
                        {
                            LoadAccessorySetHelpInfo(setData);
                        }
                    }
                }
               
            }
            else if (CurrentItem.Categories.Exists(x => x.Id == "cat_characters"))
            {
                if (itemButton.interactable)
                {
                    // The hero is found by name equal to the item id, and its effect list feeds
                    // the same effect rows as accessories.
                    LoadHeroEffectHelpInfo(CityBuilderProfileManager.HerosModel.listHero.Find(x => x.name == CurrentItem.Id).EffectList);
                }
            }
        }
    }

    /// <summary>
    /// Makes the entry unpurchasable and shows the exclusive label with the gacha icon in the price
    /// slot.
    /// </summary>
    bool IsExclusiveItem()
    {
        bool isExclusive = false;
        string iconPath = string.Empty;

        iconPath = "City Builder/Thumb/Icons/gacha_icon";
        itemButton.interactable = false;

        price.Text.text = Localization.Instance.GetLabel("shopitem_exclusive");
        price.Image.sprite = Resources.Load<Sprite>(iconPath);

        return isExclusive;
    }

    /// <summary>
    /// Fills the construction time, cycle cost and gains, and cooldown sections for one building,
    /// all from its first evolution stage.
    /// </summary>
    void LoadBuildingHelpInfo(XMLStructure.CityBuilderBuildingsSettings.Settings settings)
    {
        if (settings == null)
            return;

        //load time
        BuildingTimeSection.SetActive(true);
        BuildingCycleSection.SetActive(true);

        int cycleCost = 0;
        XMLStructure.CityBuilderBuildingsSettings.Settings.EvolutionSettings evolutionSettingsStage1 = settings.BuildingsEvolutionSettings[0];

        constructionHeroRequired.SetActive(false);
        cycleHeroRequired.SetActive(false);
        // Relic, MiniGame and Essential only flag a hero for construction, with no cycle cost.
        // Business and Leisure flag a hero for the cycle, take the population as cost and then
        // jump to the Relic case, so they also flag construction; a Leisure building with
        // population 3 gets both flags and a cost of 3. Other types use the cycle cost amount.
        switch (settings.CurrentType)
        {
            case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Relic:
            case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.MiniGame:
            case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Essential:
                constructionHeroRequired.SetActive(true);
                break;

            case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Business:
            case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure:
                cycleHeroRequired.SetActive(true);
                cycleCost = evolutionSettingsStage1.Population;
                goto case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Relic;

            default:
                cycleCost = evolutionSettingsStage1.CycleCost.Amount;
                break;
        }
       
        //en secondes
        constructionDuration.text = StringFormatingTools.FormatTimeToText(evolutionSettingsStage1.TimeToUp);
        cycleDuration.Text.text = StringFormatingTools.FormatTimeToText(evolutionSettingsStage1.CycleDuration);

        // Next free row in cycleGainList, shared by the cost row and the gain rows.
        int index = 0;

        //if there is a cycle cost
        if (cycleCost != 0)
        {
            // House shows the icon of its cycle cost currency; every other type shows the
            // population sprite. Cost text is red and gains below are green.
            if (settings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House)
            {
                cycleGainList[index].Image.sprite = ProfileManager.GetCoinSprite((int)evolutionSettingsStage1.CycleCost.Id);
            }
            else
            {
                cycleGainList[index].Image.sprite = _sM.Pop;
            }
            cycleGainList[index].bonusText.text = "" + cycleCost;
            cycleGainList[index].bonusText.color = Color.red;
            cycleGainList[index].Parent.SetActive(true);

            cycleGainList[index].Text.text = Localization.Instance.GetLabel("shop_cycle_cost");

            index++;

        }
        // Each cycle gain writes into the row at the current index.
        foreach (var localCurrency in evolutionSettingsStage1.CycleGain)
        {
            cycleGainList[index].Image.sprite = ProfileManager.GetCoinSprite((int)localCurrency.Id);
            cycleGainList[index].bonusText.text = "" + localCurrency.Amount;
            
            // Soft-currency gains of Leisure buildings show a range up to three times the amount,
            // so 10 reads 10~30.
            if (settings.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Leisure && localCurrency.Id == XMLStructure.Currencies.TypeOfCurrency.Soft)
            {
                cycleGainList[index].bonusText.text += "~" + localCurrency.Amount * 3;
            }

            cycleGainList[index].bonusText.color = Color.green;
            cycleGainList[index].Parent.SetActive(true);

            // The row index moves on only for Soft, Smiley and Energy; any other currency is
            // logged and the next gain writes into the same row.
            switch (localCurrency.Id)
            {
                case XMLStructure.Currencies.TypeOfCurrency.Soft:
                    index++;
                    break;
                case XMLStructure.Currencies.TypeOfCurrency.Smiley:
                    index++;
                    break;
                case XMLStructure.Currencies.TypeOfCurrency.Energy:
                    index++;
                    break;
                default:
                    Debug.LogError("Cyclegain:" + localCurrency.Id);
                    break;
            }
        }

        // The cooldown row appears only for a positive cooldown.
        int cooldown = evolutionSettingsStage1.CooldownTime;
        if (cooldown > 0)
        {
            coolDown.bonusText.text = "" + StringFormatingTools.FormatTimeToText(cooldown);
            coolDown.Parent.SetActive(true);
        }
        else
        {
            coolDown.Parent.SetActive(false);
        }

    }

    /// <summary>
    /// Wraps the accessory's single effect in a list, then lists the sets it belongs to after the
    /// localized set label.
    /// </summary>
    void LoadAccessoriesHelpInfo(XMLStructure.HeroAccessories.Accessory accessory)
    {
		List < XMLStructure.HeroEffects > effects = new List<XMLStructure.HeroEffects>();
		effects.Add(accessory.Effect);
        LoadHeroEffectHelpInfo(effects);

        if (AccessorySetText != null)
        {
            if (accessory.relevantSet != null && accessory.relevantSet.Count > 0)
            {
                AccessorySetText.text = Localization.Instance.GetLabel("hero_set") + ":";
                for (int i = 0; i < accessory.relevantSet.Count; i++)
                {
                    AccessorySetText.text += " " + Localization.Instance.GetLabel(accessory.relevantSet[i].Id);
                }

                AccessorySetText.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Shows a set as one effect that takes its type and skill from the first member accessory and
    /// its value from the set's bonus, followed by a localized list of member names, one per line
    /// with a leading dash.
    /// </summary>
    void LoadAccessorySetHelpInfo(XMLStructure.HeroAccessories.Set setData)
    {
        if (setData == null || setData.SetAccessories == null)
            return;

        // If the first member is not a known accessory, the method returns with no effect row and
        // no content text.
        XMLStructure.HeroAccessories.Accessory accessory = CityBuilderProfileManager.HeroAccessories.AccessoriesList.Find(x => x.Id == setData.SetAccessories[0]);
        if (accessory == null)
            return;

        List<XMLStructure.HeroEffects> effectList = new List<XMLStructure.HeroEffects>();
		effectList.Add(new XMLStructure.HeroEffects(accessory.Effect.Type, setData.EffectBonus, accessory.Effect.SkillEffect));
        LoadHeroEffectHelpInfo(effectList);

        string bonusSetContentText = Localization.Instance.GetLabel("hero_shopitem_set_content");
        for (int i = 0; i < setData.SetAccessories.Count; i++)
        {
            bonusSetContentText += "\n-" + Localization.Instance.GetLabel(setData.SetAccessories[i]);
        }

        AccessorySetText.text = bonusSetContentText;
        AccessorySetText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Turns help on and fills effect rows up to the shorter of the two lists; with 3 effects and 2
    /// rows, only 2 are shown. The first effect is also copied into the XP summary row.
    /// </summary>
    void LoadHeroEffectHelpInfo(List<XMLStructure.HeroEffects> heroEffects)
    {
        if (heroEffects == null || heroEffects.Count == 0)
            return;

        helpButton.interactable = true;

        AccessoryEffectSection.SetActive(true);
        for (int i = 0; i < Mathf.Min(heroEffects.Count, AccessoryEffectList.Count); i++)
        {
            string finalEffectString = StringFormatingTools.FormatFloatToDifferentialPercentage(heroEffects[i].EffectValue);
            Sprite icon = ShopManagerV2.GetIconFromHeroEffect(heroEffects[i].Type);

            if (i == 0)
            {
                xpGain.Parent.SetActive(true);
                xpGain.Text.text = finalEffectString;
                xpGain.Image.sprite = icon;
            }

            AccessoryEffectList[i].Parent.SetActive(true);
            AccessoryEffectList[i].Text.text = StringFormatingTools.GetDescriptionFromAccessoryEffect(heroEffects[i]);
            AccessoryEffectList[i].Image.sprite = icon;
            AccessoryEffectList[i].bonusText.text = finalEffectString;
        }
    }

    /// <summary>
    /// Returns true unless a lock applies; the unlock level stays -1 without settings. Only the
    /// first matching category check decides, and a locked item stays clickable only when it has a
    /// non-zero discount.
    /// </summary>
    bool IsBuildingUnlocked(XMLStructure.CityBuilderBuildingsSettings.Settings settings)
    {
        bool isUnlocked = true;

        int levelUnlock = -1;
        if (settings != null)
        {
            levelUnlock = settings.BuildingsEvolutionSettings[0].UnlockLvl;
        }

        // Only the first category's filter is checked here.
        if (currentItem.Categories[0].filter.Contains("social"))
        {
            //Check if social lvl is lower than building unlock
            if (CityBuilderProfileManager.PlayerSave.player.socialLvl <= levelUnlock && FriendsProfileManager.socialProfile.socialXP < 5000)
            {
                // Locked while the social level is at or below the unlock level and social XP is
                // under 5000; at social level 3 with an unlock level of 3, the price shows the
                // social label followed by 3 and a gift icon.
                itemButton.interactable = currentItem.DiscountAmount != 0 ? true : false; 
                price.Text.text = Localization.Instance.GetLabel("shopitem_social") + levelUnlock;
                price.Image.sprite = Resources.Load<Sprite>("City Builder/Thumb/Icons/gift");

                isUnlocked = false;
            }
        }
        else if(CurrentItem.Categories.Exists(x => x.Id.Equals("cat_rewards") && x.filter.Contains("minigames")))
        {
            // Reward items with a minigames filter are gated by cup progress rather than by level.
            isUnlocked = IsMiniGameItemUnlocked();
        }
        else if (CityBuilderProfileManager.GetLevelCamping() < levelUnlock)
        {
            // Compared against the camping level; at level 4 with an unlock level of 5, the price
            // reads the level label followed by 5 and the currency icon is hidden.
            itemButton.interactable = currentItem.DiscountAmount != 0 ? true : false;
            price.Text.text = Localization.Instance.GetLabel("runner_level") + levelUnlock;
            price.Image.gameObject.SetActive(false);

            isUnlocked = false;
        }
        return isUnlocked;
    }

    void LoadPackInfo()
    {
        //Remove the suffix after the last underscore
        string tmpID = currentItem.Id;
        // For an id such as pack_gold_2 the label key becomes pack_gold; the id must contain an
        // underscore, since Remove throws on a negative index.
        tmpID = tmpID.Remove(tmpID.LastIndexOf('_'));
        itemTitleHolder.text = Localization.Instance.GetLabel(tmpID);
        helpButton.interactable = false;
        moneyGain.Parent.SetActive(false);
        xpGain.Parent.SetActive(false);
        if (currentItem.Categories.Exists(m => m.filter.Contains("energy")))
        {
            // Energy packs show how much energy is missing: with a maximum of 50 and 42 held, the
            // price reads 8. At zero or less the pack reads energy full, hides its icon and cannot
            // be bought.
            int maxEnergyDiff = ProfileManager.currentCurrencies.maxEnergy - ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == XMLStructure.Currencies.TypeOfCurrency.Energy).Amount;
            if (maxEnergyDiff <= 0)
            {
                price.Text.text = Localization.Instance.GetLabel("shop_energy_full");
                price.Image.gameObject.SetActive(false);
                itemButton.interactable = false;
            }
            else
            {
                price.Text.text = maxEnergyDiff.ToString();
            }

        }
    }

    /// <summary>
    /// Reads the item id split on underscores: the third part is a 1-based world index and the
    /// fourth the number of cups required, so an id ending in _2_15 needs 15 cups in world 2, read
    /// from cupPerWorld[1]. The id needs at least four parts with numbers in those positions, or
    /// int.Parse or the array access throws.
    /// </summary>
    bool IsMiniGameItemUnlocked()
    {
        bool isUnlocked = false;
        string[] buildName = CurrentItem.Id.Split('_');
        //fetch world Index
        int worldIndex = int.Parse(buildName[2]);
        //fetch cupIndex goal set in the shop
        int cupIndex = int.Parse(buildName[3]);
        //set it at 0 as not cup is given if there is no minigame info
        int curCupSum = 0;
        string iconPath = string.Empty;

        if (CurrentItem.Id.Contains("minigolf"))
        {
            XMLStructure.MiniGameReward gameRewardGolf = _sM.mGR.Find(x => x.minigame == "minigolf");
            // If there is no reward entry or the world index is beyond the list, the cup sum stays
            // 0, so the item stays locked unless it requires no cups.
            if (gameRewardGolf != null && gameRewardGolf.cups.cupPerWorld.Count > 0 && gameRewardGolf.cups.cupPerWorld.Count >= worldIndex)
            {
                curCupSum = gameRewardGolf.cups.cupPerWorld[worldIndex - 1];
            }
            iconPath = "City Builder/Thumb/Icons/minigolf_icon";
        }
        else if (CurrentItem.Id.Contains("runner"))
        {
            XMLStructure.MiniGameReward gameRewardRunner = _sM.mGR.Find(x => x.minigame == "runner");
            if (gameRewardRunner != null && gameRewardRunner.cups.cupPerWorld.Count > 0 && gameRewardRunner.cups.cupPerWorld.Count >= worldIndex)
            {
                curCupSum = gameRewardRunner.cups.cupPerWorld[worldIndex - 1];
            }
            iconPath = "City Builder/Thumb/Icons/runner_icon";
        }

        //if player cup sum is higher than item cup sum, is unlocked
        if (curCupSum >= cupIndex)
        {
            isUnlocked = true;
        }
        else
        {
            // A locked item stays clickable only with a discount, and then shows the currency icon
            // instead of the minigame icon.
            itemButton.interactable = currentItem.DiscountAmount != 0 ? true : false;
            price.Text.text = Localization.Instance.GetLabel("shopitem_lock");
            price.Image.sprite = currentItem.DiscountAmount != 0 ? ProfileManager.GetCoinSprite((int)currentItem.Currency.Id) : Resources.Load<Sprite>(iconPath);
        }

        return isUnlocked;
    }

    /// <summary>
    /// Shows the original amount as the old price and the floored discounted amount as the price:
    /// 250 at 0.2 becomes 200, 99 at 0.25 gives 74.25 and becomes 74. Without a custom banner key,
    /// the banner shows the percentage, so 0.2 reads -20 % !!.
    /// </summary>
    void ApplyDiscountToItem()
    {
        if (currentItem.DiscountAmount == 0)
            return;
        oldPrice.Text.text = currentItem.Currency.Amount.ToString();
        oldPrice.Image.sprite = ProfileManager.GetCoinSprite((int)currentItem.Currency.Id);
        oldPrice.Parent.SetActive(true);
        price.Text.text = Mathf.FloorToInt((currentItem.Currency.Amount) * (1f - currentItem.DiscountAmount)).ToString();

        if (string.IsNullOrEmpty(currentItem.Banner))
        {
            // Passing true also searches inactive children, so the text is found while the banner
            // is hidden.
            Text discountAmountTxt = banner.GetComponentsInChildren<Text>(true).FirstOrDefault();
            discountAmountTxt.text = "-" + (int)(currentItem.DiscountAmount * 100) + " % !!";
            banner.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the banner with the localized label when the item has a banner key and hides it
    /// otherwise; with no Text under the banner, it returns and leaves the banner's state
    /// unchanged.
    /// </summary>
    void ActivateBannerIfNeeded()
    {
        Text bannerText = banner.GetComponentsInChildren<Text>(true).FirstOrDefault();
        if (bannerText == null)
            return;
        bool activateBanner = false;
        if (!string.IsNullOrEmpty(currentItem.Banner))
        {
            bannerText.text = Localization.Instance.GetLabel(currentItem.Banner);
            activateBanner = true;
        }
        banner.SetActive(activateBanner);
    }

    #endregion

}
