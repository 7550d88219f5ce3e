/*
 * Runs a pooled shop screen: a main menu of category buttons, the item cards of one category, and
 * the purchases made from them. Awake starts a coroutine that waits for the shop interface,
 * current shop and player save. Init then builds the placeholder, category and item pools once and
 * hides the object, and each later OnEnable calls RestartShop to recompute active sale events and
 * reopen the main menu or a category queued by OpenShop. SetCategory switches views by flushing
 * every pooled object and reactivating what the view needs. BuyItem routes a purchase, possibly
 * through a confirmation popup, into ContinueTransaction, which picks its effect from substrings
 * of the item's category ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure;
using static XMLStructure.CityBuilderShopInterface;
using static XMLStructure.ShopItems;
using static XMLStructure.Currencies;
using static XMLStructure.CityBuilderBuildingsSettings;

public class ShopManagerV2 : MonoBehaviour
{
    #region Public data

    public Transform contentHolder;
    public Text titleHolder;
    public string shopMainMenuLabel;
    public List<MiniGameReward> mGR = new List<MiniGameReward>();
    public DiscountCounter discountCountDown;
    public GameObject InsideCategoryBanner;

    public CityBuilderProfileManager CBPM;
    public CityBuilderManager CBM;
    public BuildingManager BM;
    public IAPManager InAppPurchasesManager;

    public GameObject hcConfirmPopup;
    public Sprite Pop;
    public Sprite Clock;

    public AnimationCurve snapAnimationCurve;
    public float snapSpeed = 1f;

    public GameObject goToGambling;
    public DailyRoll dailyRoll;

    #endregion

    #region Private data

    private bool initialized = false;

    /// <summary>
    /// Number of cells that fit in one grid row, computed once in Init by ComputeItemPerRow; the
    /// placeholder count and the last-row test both take a modulo by it, which throws on an int
    /// zero.
    /// </summary>
    private int itemsPerRow;
    private List<CityBuilderCategory> categories;
    /// <summary>
    /// One button per category, created once; displayed buttons are taken from the end of the list
    /// backwards.
    /// </summary>
    private List<GameObject> categoryPool;
    /// <summary>
    /// Item cards, as many as the largest category needs; displayed item i uses items[Count - 1 -
    /// i].
    /// </summary>
    private List<GameObject> items;
    /// <summary>
    /// Invisible placeholders, itemsPerRow of them, activated to fill out an incomplete last row.
    /// </summary>
    private List<GameObject> emptyItemPool;
    /// <summary>
    /// How many buttons or cards the current view shows; IsItemOnLastRow reads it to find where the
    /// last row starts.
    /// </summary>
    private int displayedItemCount;
    /// <summary>
    /// Card whose purchase is in progress; set by BuyItem or InitConfirmTransaction and cleared
    /// when ContinueTransaction or FinishTransaction ends.
    /// </summary>
    private ShopItemV2 selectedItem;
    /// <summary>
    /// Card whose help panel is open; at most one at a time.
    /// </summary>
    private ShopItemV2 currentOpenedItem;
    private bool isContentHolderExpanded;
    /// <summary>
    /// Bottom padding as authored in the layout, restored on every flush so a 600-unit expansion
    /// never carries into another view.
    /// </summary>
    private int defaultContentHolderPadding;
    private GridLayoutGroup contentLayout;
    /// <summary>
    /// Category name queued by OpenShop while the shop is inactive; Init or RestartShop consumes
    /// and clears it.
    /// </summary>
    private string categoryToOpen;

    /// <summary>
    /// True between OnEnable and OnDisable; decides whether OpenShop switches category now or
    /// queues it.
    /// </summary>
    private bool isShopOpen;
    /// <summary>
    /// Sale events whose UTC window contained the moment InitDiscountEvent last ran.
    /// </summary>
    private List<SaleEvent> currentSaleEvents;

    /// <summary>
    /// A negative target means no snap animation is running; Update only animates while it is zero
    /// or more.
    /// </summary>
    private float snapTargetPosition = -1;
    private float snapStartPosition = -1;
    private float snapAnimationTimer = 0;


    /// <summary>
    /// World-space y of the bottom (x) and top (y) edges of this object's rect, measured once in
    /// Awake for IsItemVisible.
    /// </summary>
    private Vector2 scrollVisibilityLimits;

    /// <summary>
    /// Shared by all instances; null until LoadHeroEffectIcons runs during Init.
    /// </summary>
    private static Dictionary<XMLStructure.HeroEffects.EffectType, Sprite> heroEffectIcons = null;

    #endregion

    #region Public methods

    public List<XMLStructure.CityBuilderShopInterface.CityBuilderCategory> Categories
    {
        get
        {
            return categories;
        }
    }
    public List<GameObject> Items
    {
        get
        {
            return items;
        }
    }
    public int currentCategoryIdx
    {
        get;
        set;
    }
    /// <summary>
    /// Null on the main menu (index -1) or when the index is past the end of Categories.
    /// </summary>
    public XMLStructure.CityBuilderShopInterface.CityBuilderCategory currentCategory
    {
        get
        {
            if (Categories != null && currentCategoryIdx >= 0 &&
                currentCategoryIdx < Categories.Count)
            {
                return Categories[currentCategoryIdx];
            }
            return null;
        }
    }
    /// <summary>
    /// On the main menu any active sale event counts; inside a category, only an event whose name
    /// equals that category's ShowDuringEvent does.
    /// </summary>
    public bool IsDiscountEventOn
    {
        get
        {
            if (currentSaleEvents != null && currentSaleEvents.Count > 0)
            {
                if (currentCategoryIdx < 0)
                {
                    return true;
                }
                return currentSaleEvents.Exists(x => x.name == Categories[currentCategoryIdx].ShowDuringEvent);
            }
            return false;
        }
    }
    public List<XMLStructure.CityBuilderShopInterface.SaleEvent> CurrentSaleEvents { get { return currentSaleEvents; } }

    #endregion
    #region MonoBehaviour methods

    private void Awake()
    {
        this.currentCategoryIdx = -1;
        this.categories = new List<XMLStructure.CityBuilderShopInterface.CityBuilderCategory>();
        this.items = new List<GameObject>();

        var rt = this.GetComponent<RectTransform>();
        // Transforming the rect's local bottom and top into world space gives the scroll window
        // that IsItemVisible compares item bounds against.
        scrollVisibilityLimits.x = this.transform.TransformPoint(Vector3.up * rt.rect.y).y;
        scrollVisibilityLimits.y = this.transform.TransformPoint(Vector3.up * (rt.rect.y + rt.rect.height)).y;

        // Until Init runs, initialized stays false, so OnEnable does not try to rebuild pools that
        // do not exist yet.
        this.StartCoroutine(this.InitWhenReady());
    }
    private void OnEnable()
    {
        this.goToGambling.SetActive(false);

        if (this.initialized)
        {
            this.RestartShop();
        }

        this.isShopOpen = true;

        // dailyRoll is only initialized once the profile timers exist.
        if (this.dailyRoll != null && CityBuilderProfileManager.timers != null)
            this.dailyRoll.Init(this, this.items, this.CBPM);
    }
    private void OnDisable()
    {
        this.isShopOpen = false;
    }
    private void Update()
    {
        if (this.snapTargetPosition >= 0)
        {
            // Advancing by deltaTime times snapSpeed makes a snap last 1/snapSpeed seconds: with
            // snapSpeed 2 it takes half a second. The curve maps the elapsed fraction to the blend
            // between start and target y.
            this.snapAnimationTimer += Time.deltaTime * this.snapSpeed;
            Vector3 pos = this.contentHolder.localPosition;
            pos.y = Mathf.Lerp(this.snapStartPosition,
                this.snapTargetPosition,
                this.snapAnimationCurve.Evaluate(this.snapAnimationTimer));
            // Once the timer reaches 1 the position lands exactly on the target and the sentinels
            // go back to -1, which stops the animation.
            if (this.snapAnimationTimer >= 1)
            {
                pos.y = this.snapTargetPosition;
                this.snapTargetPosition = -1;
                this.snapStartPosition = -1;
                this.snapAnimationTimer = 0;
            }
            this.contentHolder.localPosition = pos;
        }
    }
    #endregion

    #region Public methods

    public void Back()
    {
        this.goToGambling.SetActive(false);

        // On the main menu Back leaves the shop altogether; inside a category it returns to the
        // main menu.
        if (this.currentCategoryIdx == -1)
        {
            this.CBM.ExitShop();
            this.dailyRoll.banner.SetActive(false);
        }
        else
        {
            this.SetCategory(-1);
        }
    }
    /// <summary>
    /// Any negative index shows the main menu, otherwise the category at that index. The title is
    /// set, all pooled objects are flushed, then either the category's items or the category
    /// buttons are activated.
    /// </summary>
    public void SetCategory(int nextCategory)
    {
        this.currentCategoryIdx = nextCategory;
        string title;
        if (this.currentCategoryIdx < 0)
        {
            title = Localization.Instance.GetLabel(this.shopMainMenuLabel);
        }
        else
        {
            title = Localization.Instance.GetLabel(
                this.Categories[this.currentCategoryIdx].Name);
        }
        this.titleHolder.text = title;

        this.FlushContentHolder();
        if (this.currentCategoryIdx >= 0)
        {
            // The countdown follows the PromoEvent when it is active, but a non-empty
            // ShowDuringEvent replaces that choice with its own lookup, which yields null when no
            // active event has that name.
            SaleEvent promo = null;
            if (IsCategoryPromoted(this.currentCategory))
            {
                promo = this.currentSaleEvents.Find(x => x.name == this.currentCategory.PromoEvent);
            }
            if (!string.IsNullOrEmpty(this.currentCategory.ShowDuringEvent))
            {
                promo = this.currentSaleEvents.Find(x => x.name == this.currentCategory.ShowDuringEvent);
            }
            if (promo != null)
            {
                this.discountCountDown.gameObject.SetActive(true);
                this.discountCountDown.Init(promo);
            }
            // For cat_news the countdown is set up for the daily flash deal instead, overriding
            // any promo countdown chosen above.
            if (string.Equals(this.currentCategory.Name, "cat_news") && this.dailyRoll != null && CityBuilderProfileManager.timers.flashSales != null)
            {
                this.discountCountDown.gameObject.SetActive(true);
                this.discountCountDown.InitForFlashDeals(dailyRoll.currentDeal,CityBuilderProfileManager.timers.flashSales);
            }
            this.LoadItemsFromCategory(this.currentCategory.Name);
        }
        else
        {
            // If an event started or ended since the list was last built, RestartShop rebuilds it
            // and reopens the main menu; that inner SetCategory(-1) then finds the events valid,
            // so the recursion stops after one level.
            if (!this.AreCurrentSaleEventsValid())
            {
                this.RestartShop();
            }
            this.LoadCategoryButtons();
        }
    }
    public void SetCategory(string nextCategoryName)
    {
        // FindIndex yields -1 for an unknown name, which opens the main menu.
        int nextCategoryIdx = this.Categories.FindIndex(x => x.Name == nextCategoryName);
        this.SetCategory(nextCategoryIdx);
    }

    public void OpenShop(bool specificOpen)
    {

    }

    /// <summary>
    /// When the shop is already open the category switches at once; otherwise it waits in
    /// categoryToOpen until OnEnable triggers RestartShop.
    /// </summary>
    public void OpenShop(string cat)
    {
        if (this.dailyRoll != null)
        {
            this.dailyRoll.Init(this, this.items, this.CBPM);
        }

        goToGambling.SetActive(false);

        if (this.isShopOpen)
        {
            this.SetCategory(cat);
        }
        else
        {
            this.categoryToOpen = cat;
        }
    }
    /// <summary>
    /// The alternative thumbnail is used only while AreBonusItemsValid holds, that is while the
    /// item has a bonus list none of whose entries is already owned.
    /// </summary>
    public string GetShopThumbPath(XMLStructure.ShopItems.CityBuilderShop.Item item, int lvl = 1)
    {
        string name = item.Id;
        if (item.BonusItems != null &&
            !string.IsNullOrEmpty(item.BonusItems.AlternativeThumbnail) &&
            this.AreBonusItemsValid(item))
        {
            name = item.BonusItems.AlternativeThumbnail;
        }
        return GetBasicThumbPath(name, item.Categories, lvl);
    }

    /// <summary>
    /// Only the first plot's building list is searched for the building by name.
    /// </summary>
    public void OpenGamblingFromPopupMaj()
    {
        //find building gamble relic
        GambleManager gm = this.CBPM.CBMI.cm.Plots[0].Buildings.Find(x => x.name == "relic_reception").GetComponent<GambleManager>();
        gm.PopupMajOpenGamble();
    }

    /// <summary>
    /// subcat_all returns the shop's own list object, so changes to the result change the shop.
    /// Otherwise an item qualifies when one of its categories has the requested Id with a filter
    /// not containing subcat_invisible, and none of its categories is cat_invisible.
    /// </summary>
    public List<XMLStructure.ShopItems.CityBuilderShop.Item> ItemsForCategory(string category)
    {
        if (category == "subcat_all")
        {
            return this.CBPM.CurrentShop.CityBuilderShopItem.Items;
        }
        List<XMLStructure.ShopItems.CityBuilderShop.Item> result =
            new List<XMLStructure.ShopItems.CityBuilderShop.Item>();
        foreach (var item in this.CBPM.CurrentShop.CityBuilderShopItem.Items)
        {
            var category_found = item.Categories.Find(x => x.Id == category && !x.filter.Contains("subcat_invisible"));
            if (category_found != null)
            {
                if (!item.Categories.Exists(x => x.Id == "cat_invisible"))
                    result.Add(item);
            }
        }
        return result;
    }
    /// <summary>
    /// Real-money items go to the IAP manager only when the last underscore-separated part of the
    /// id is a number, as in pack_hc_s_250 giving 250; the Buy request is sent whenever online,
    /// parsed or not. Other currencies remember the card and continue the transaction.
    /// </summary>
    public void BuyItem(ShopItemV2 itemToBuy)
    {
        XMLStructure.ShopItems.CityBuilderShop.Item currentItem = itemToBuy.CurrentItem;

        if (currentItem.Currency.Id == XMLStructure.Currencies.TypeOfCurrency.RealMoney)
        {
            string[] t = currentItem.Id.Split('_');
            int holding;
            if (int.TryParse(t[t.Length - 1], out holding))
            {
                this.InAppPurchasesManager.BuyPack(currentItem.Id);
            }
            if (!ProfileManager.offline)
                NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Buy, currentItem.Id);
        }
        else
        {
            this.selectedItem = itemToBuy;
            // During the tutorial the purchase proceeds without affordability checks or
            // confirmation.
            if (this.CBM.TutoManager.startTuto)
            {
                this.ContinueTransaction();
            }
            else if (currentItem.Currency.Id == TypeOfCurrency.Hard)
            {
                // Discounted hard-currency items are checked against the item itself, others
                // against their listed currency; a failed check ends here without opening the
                // popup. Non-hard currencies skip the confirmation.
                if (currentItem.DiscountAmount != 0)
                {
                    if (!CityBuilderProfileManager.CanBuy(currentItem, false))
                        return;
                }
                else if (!CityBuilderProfileManager.CanBuy(currentItem.Currency, false))
                {
                    return;
                }
                this.InitConfirmTransaction(itemToBuy);
            }
            else
            {
                this.ContinueTransaction();
            }
        }
    }
    /// <summary>
    /// Receives the id of a purchased pack. A pack whose bonus list has no owned entry gets its
    /// bonus items granted as free gifts; a pack with no bonus list gets -1 from
    /// CountInvalidBonusItems, fails the check and only records the purchase event under its id.
    /// </summary>
    public void IAPManagerCallBack(string packId)
    {
        XMLStructure.ShopItems.CityBuilderShop.Item itemPack =
            this.CBPM.CurrentShop.CityBuilderShopItem.Items.Find(x => x.Id == packId);
        if (itemPack != null && this.AreBonusItemsValid(itemPack))
        {
            // These two pack ids record their event under a fixed label rather than the pack id.
            if (itemPack.Id == "pack_hc_xxs_50") AdjustManager.Instance.RecordIAPEvent(AdjustManager.MyAdjustEvents.PackPurchaseIAP, "welcome_pack_tipi");
            if (itemPack.Id == "pack_hc_s_250") AdjustManager.Instance.RecordIAPEvent(AdjustManager.MyAdjustEvents.PackPurchaseIAP, "welcome_pack_questTower");

            foreach (string itemName in itemPack.BonusItems.items)
            {
                XMLStructure.ShopItems.CityBuilderShop.Item otherItemInfo =
                    this.CBPM.CurrentShop.CityBuilderShopItem.Items.
                    Find(x => x.Id == itemName);
                if (otherItemInfo != null)
                {
                    this.ContinueTransaction(otherItemInfo, true);
                }
            }
        }
        else
        {
            AdjustManager.Instance.RecordIAPEvent(AdjustManager.MyAdjustEvents.PackPurchaseIAP, packId);
        }
    }
    /// <summary>
    /// The popup shows the card's current title text and thumbnail sprite; the answer comes back
    /// through FinishTransaction.
    /// </summary>
    public void InitConfirmTransaction(ShopItemV2 item)
    {
        this.selectedItem = item;
        this.hcConfirmPopup.SetActive(true);
        SetTextAndIcon confirmPopup = this.hcConfirmPopup.GetComponent<SetTextAndIcon>();
        confirmPopup.SetTitle(item.itemTitleHolder.text);
        confirmPopup.SetIcon(item.thumbnail.sprite);
    }
    /// <summary>
    /// On success the stored card is bought; in every case the popup is hidden and selectedItem
    /// cleared, so a cancel drops the pending purchase.
    /// </summary>
    public void FinishTransaction(bool success)
    {
        if (success && this.selectedItem != null)
        {
            this.hcConfirmPopup.SetActive(false);
            this.ContinueTransaction();
        }
        this.hcConfirmPopup.SetActive(false);
        this.selectedItem = null;
    }
    public void RequestHelpOpen(ShopItemV2 itemToOpen, bool open)
    {
        if (open)
        {
            // currentOpenedItem is replaced before the previous card is closed, so a close request
            // for that previous card reaching this method no longer matches it and leaves the
            // expansion to be decided for the new card.
            ShopItemV2 lastOpened = this.currentOpenedItem;
            this.currentOpenedItem = itemToOpen;
            if (lastOpened != null)
            {
                lastOpened.OpenHelp(false);
            }
            this.ExpandContentHolderIfNeeded(itemToOpen, open);
            // The content then scrolls so the newly opened card sits at the top.
            this.SnapContentToItem(this.currentOpenedItem.GetComponent<RectTransform>());
        }
        else if (this.currentOpenedItem == itemToOpen)
        {
            this.currentOpenedItem = null;
            this.ExpandContentHolderIfNeeded(itemToOpen, false);
        }
    }
    public void SnapContentToItem(RectTransform item)
    {
        this.snapAnimationTimer = 0;
        this.snapStartPosition = this.contentHolder.localPosition.y;
        // The target moves the content up by the item's depth below the top plus the top padding:
        // an item at local y -450 with top padding 20 gives 430. A result below zero leaves
        // Update's animation idle.
        this.snapTargetPosition = -(item.localPosition.y + this.contentLayout.padding.top);
    }
    public void ResetContentPosition()
    {
        Vector3 pos = this.contentHolder.localPosition;
        pos.y = 0;
        this.contentHolder.localPosition = pos;
    }
    /// <summary>
    /// Toggles only the first ScrollRect found on this object or its children; without one nothing
    /// happens.
    /// </summary>
    public void ActivateContentScrolling(bool activate)
    {
        ScrollRect sr = this.GetComponentInChildren<ScrollRect>();
        if (sr != null)
        {
            sr.enabled = activate;
        }
    }
    /// <summary>
    /// Does nothing before Init. Otherwise it refreshes the active sale events, empties the view,
    /// opens the queued category or the main menu, and clears the queue.
    /// </summary>
    public void RestartShop()
    {
        if (!this.initialized)
        {
            return;
        }
        this.InitDiscountEvent();

        this.FlushContentHolder();
        if (string.IsNullOrEmpty(this.categoryToOpen))
        {
            this.SetCategory(-1);
        }
        else
        {
            this.SetCategory(this.categoryToOpen);
        }
        this.categoryToOpen = null;
    }
    /// <summary>
    /// posY.x is the item's lower world y and posY.y its upper one; the item is visible unless it
    /// lies wholly above the top limit or wholly below the bottom one. With limits (100, 900), a
    /// span of 850 to 950 is visible, one of 920 to 1000 is not.
    /// </summary>
    public bool IsItemVisible(Vector2 posY)
    {
        bool isVisible = true;

        if (posY.x > scrollVisibilityLimits.y || posY.y < scrollVisibilityLimits.x)
        {
            isVisible = false;
        }
        else
        {
            isVisible = true;
        }
        return isVisible;
    }
    /// <summary>
    /// Sale status comes from category ids: an item is on sale when any of its category ids equals
    /// the name of an active sale event.
    /// </summary>
    public bool IsItemOnSale(XMLStructure.ShopItems.CityBuilderShop.Item item)
    {
        for (int i = 0; i < item.Categories.Count; i++)
        {
            if (this.currentSaleEvents.Exists(x => x.name == item.Categories[i].Id))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// A category with no PromoEvent is never promoted.
    /// </summary>
    public bool IsCategoryPromoted(XMLStructure.CityBuilderShopInterface.CityBuilderCategory pCategory)
    {
        bool isPromo = false;

        if (pCategory != null && !string.IsNullOrEmpty(pCategory.PromoEvent))
        {
            isPromo = this.currentSaleEvents.Exists(x => x.name == pCategory.PromoEvent);
        }
        return isPromo;
    }
    /// <summary>
    /// Counts bonus entries the player already has, as a building on the map or with inventory
    /// quantity above zero; entries missing from the shop are not counted. Returns -1 with no bonus
    /// list, so AreBonusItemsValid is true only for an existing list with nothing owned, an empty
    /// list included.
    /// </summary>
    public int CountInvalidBonusItems(XMLStructure.ShopItems.CityBuilderShop.Item item)
    {
        int i = 0;
        if (item.BonusItems != null && item.BonusItems.items != null)
        {
            foreach (string bonusItemName in item.BonusItems.items)
            {

                XMLStructure.ShopItems.CityBuilderShop.Item bonusItemInfo =
                    this.CBPM.CurrentShop.CityBuilderShopItem.Items.
                    Find(x => x.Id == bonusItemName);
                if (bonusItemInfo != null)
                {
                    if (this.CBM.IsBuildingPresentOnMap(bonusItemInfo) ||
                        CityBuilderProfileManager.GetQuantityItem(bonusItemInfo.Id, 0) > 0)
                    {
                        i++;
                    }
                }
            }
        }
        else
        {
            i = -1;
        }
        return i;
    }
    public bool AreBonusItemsValid(XMLStructure.ShopItems.CityBuilderShop.Item item)
    {
        return this.CountInvalidBonusItems(item) == 0;
    }

    #endregion
    #region Private methods

    /// <summary>
    /// Replaces any previous contents with the categories from the profile's shop interface.
    /// </summary>
    private void LoadCategories()
    {
        if (this.categories == null)
        {
            this.categories = new List<CityBuilderCategory>();
        }
        else
        {
            this.categories.Clear();
        }
        this.categories.AddRange(
            CityBuilderProfileManager.ShopInterface.ShopCategory);
    }
    /// <summary>
    /// Shows categories tied to any active event name, or those marked NO_EVENTS when no event is
    /// active, followed by those with no ShowDuringEvent.
    /// </summary>
    private void LoadCategoryButtons()
    {
        if (this.categoryPool == null)
        {
            this.GenerateCategoryPool();
        }
        List<CityBuilderCategory> displayedCategories = new List<CityBuilderCategory>();
        if (this.currentSaleEvents != null && this.currentSaleEvents.Count > 0)
        {
            foreach (SaleEvent saleEvent in this.currentSaleEvents)
            {
                if (!string.IsNullOrEmpty(saleEvent.name))
                {
                    displayedCategories.AddRange(this.categories.FindAll(
                        x => x.ShowDuringEvent == saleEvent.name));
                }
            }
        }
        else
        {
            displayedCategories.AddRange(
                this.categories.FindAll(x => x.ShowDuringEvent == "NO_EVENTS"));
        }

        displayedCategories.AddRange(this.categories.FindAll(
            x => string.IsNullOrEmpty(x.ShowDuringEvent)));
        this.displayedItemCount = displayedCategories.Count;

        // Placeholders fill out the last row: 10 buttons with 4 per row leaves 10 % 4 = 2, so 4 -
        // 2 = 2 placeholders are activated; a full last row needs none.
        if (this.displayedItemCount % this.itemsPerRow != 0)
        {
            for (int i = 0; i < this.itemsPerRow - (this.displayedItemCount % this.itemsPerRow); i++)
            {
                this.emptyItemPool[i].SetActive(true);
            }
        }

        for (int i = 0; i < this.displayedItemCount; i++)
        {
            CityBuilderCategory currentCategory = displayedCategories[i];
            // Buttons are taken from the end of the pool backwards, the same ordering the item
            // cards use.
            GameObject currentCategoryButton = this.categoryPool[this.categoryPool.Count - 1 - i];
            currentCategoryButton.GetComponent<ShopCategoryButton>().InitButton(
                Localization.Instance.GetLabel(currentCategory.Name), currentCategory);
            currentCategoryButton.SetActive(true);
        }
    }
    private void LoadItemsFromCategory(string category)
    {
        // The gambling shortcut appears for any category whose name contains gambling.
        this.goToGambling.SetActive(category.Contains("gambling"));

        List<XMLStructure.ShopItems.CityBuilderShop.Item> itemsFromCategory = this.ItemsForCategory(category);

        if (itemsFromCategory == null) return;

        this.displayedItemCount = itemsFromCategory.Count;

        // cat_news hands the display to dailyRoll instead of the item pool; displayedItemCount is
        // still set from the filtered list.
        if (string.Equals(category, "cat_news") && dailyRoll != null)
        {
            this.dailyRoll.ShowDeal();
        }
        else
        {
            if (this.displayedItemCount % this.itemsPerRow != 0)
            {
                for (int i = 0; i < this.itemsPerRow - (this.displayedItemCount % this.itemsPerRow); i++)
                {
                    this.emptyItemPool[i].SetActive(true);
                }
            }

            for (int i = 0; i < this.displayedItemCount; i++)
            {
                // Item i of the list goes to the card at Count - 1 - i, the ordering
                // IsItemOnLastRow relies on.
                GameObject currentItem = this.items[this.items.Count - 1 - i];
                if (currentItem != null)
                {
                    currentItem.SetActive(true);
                    currentItem.GetComponent<ShopItemV2>().Initialize(itemsFromCategory[i], this, false);
                }
            }

            // The inside banner shows once per category and banner id: VisitOneShotBanner records
            // it in the player save, so later visits skip it.
            var cCat = Categories.Find(x => x.Name == category);
            if (cCat.InsideBanner != null && !HasOneShotBannerBeenVisitedYet(category, cCat.InsideBanner))
            {
                InsideCategoryBanner.GetComponentInChildren<Text>().text = Localization.Instance.GetLabel(cCat.InsideBanner.Label);
                InsideCategoryBanner.SetActive(true);
                VisitOneShotBanner(cCat, cCat.InsideBanner);
            }
        }
    }

    /// <summary>
    /// Deactivates every pooled object and resets what a view may have changed: countdown, open
    /// help card, bottom padding, expansion flag and scroll position. Every view is built on top of
    /// this reset.
    /// </summary>
    private void FlushContentHolder()
    {
        for (int i = 0; i < this.categoryPool.Count; i++)
        {
            this.categoryPool[i].SetActive(false);
        }
        for (int i = 0; i < this.items.Count; i++)
        {
            this.items[i].SetActive(false);
        }
        for (int i = 0; i < this.emptyItemPool.Count; i++)
        {
            this.emptyItemPool[i].SetActive(false);
        }
        this.discountCountDown.gameObject.SetActive(false);
        this.currentOpenedItem = null;
        this.contentLayout.padding.bottom = this.defaultContentHolderPadding;
        this.isContentHolderExpanded = false;
        this.ResetContentPosition();
    }

    /// <summary>
    /// Checks every frame until the shop interface, current shop and player save are all loaded,
    /// then runs Init once.
    /// </summary>
    private IEnumerator InitWhenReady()
    {
        yield return new WaitWhile(() => CityBuilderProfileManager.ShopInterface == null ||
                                        this.CBPM.CurrentShop == null ||
                                        CityBuilderProfileManager.playerSave == null);
        this.Init();
    }
    /// <summary>
    /// Order matters: sale events must exist before SetCategory, the layout must be fetched before
    /// ComputeItemPerRow reads its padding and cell size, itemsPerRow before the placeholder pool,
    /// and categories before their buttons and the item pool size. The Flexible constraint lets the
    /// grid derive its column count from width, as ComputeItemPerRow does.
    /// </summary>
    private void Init()
    {
        this.initialized = true;
        this.InitDiscountEvent();
        LoadHeroEffectIcons();

        this.contentLayout = this.contentHolder.GetComponent<GridLayoutGroup>();
        this.contentLayout.constraint = GridLayoutGroup.Constraint.Flexible;
        this.defaultContentHolderPadding = this.contentLayout.padding.bottom;

        this.itemsPerRow = this.ComputeItemPerRow();
        this.GenerateEmptyItemPool();
        this.LoadCategories();
        this.GenerateCategoryPool();
        this.GenerateItemPool();
        if (string.IsNullOrEmpty(this.categoryToOpen))
        {
            this.SetCategory(-1);
        }
        else
        {

            this.SetCategory(this.categoryToOpen);
        }

        this.categoryToOpen = null;

        // The shop hides itself after the first build; the next enable goes through RestartShop.
        this.gameObject.SetActive(false);
    }
    /// <summary>
    /// Completes the purchase of the card stored in selectedItem.
    /// </summary>
    private void ContinueTransaction()
    {
        this.ContinueTransaction(this.selectedItem.CurrentItem);
    }
    /// <summary>
    /// Carries out one purchase or gift and finishes by clearing selectedItem. The effect is chosen
    /// by testing substrings of the category ids in order; the first matching branch wins.
    /// </summary>
    private void ContinueTransaction(XMLStructure.ShopItems.CityBuilderShop.Item itemInfo, bool isGift = false)
    {
        // The fee keeps the item's currency. Gifts cost 0; items on sale or discounted pay
        // floor(amount * (1 - DiscountAmount)), so 100 with discount 0.25 gives 75, while an item
        // on sale with discount 0 pays full price.
        XMLStructure.Currencies.LocalCurrency fee = new XMLStructure.Currencies.LocalCurrency();
        fee.Id = itemInfo.Currency.Id;
        if (isGift)
        {
            fee.Amount = 0;
        }
        else
        {
            if (this.IsItemOnSale(itemInfo) || itemInfo.DiscountAmount != 0)
            {
                fee.Amount = Mathf.FloorToInt(itemInfo.Currency.Amount * (1 - itemInfo.DiscountAmount));
            }
            else
            {
                fee.Amount = itemInfo.Currency.Amount;
            }
        }

        bool isBought = false;


        // Buildings, houses, decorations, roads, and rewards that are not also accessories go to
        // the map for placement. Only CanBuy is checked here; the fee is handed to BM rather than
        // debited, and the level check below can stop the purchase.
        if (itemInfo.Categories.Find(x => x.Id.Contains("building")) != null ||
            itemInfo.Categories.Find(x => x.Id.Contains("house")) != null ||
            itemInfo.Categories.Find(x => x.Id.Contains("deco")) != null ||
            (itemInfo.Categories.Find(x => x.Id.Contains("rewards")) != null && itemInfo.Categories.Find(x => x.Id.Contains("accessories")) == null) ||
            itemInfo.Categories.Find(x => x.Id.Contains("roads")) != null)
        {
            CityBuilderManager.AudioInput.Play("clic_button");

            // In the tutorial the purchase also advances the tutorial step, keyed by the selected
            // card's object name.
            if (this.BM.CBM.TutoManager.startTuto)
            {
                this.ActivateContentScrolling(true);
                this.BM.CBM.TutoManager.NextStep(this.selectedItem.gameObject.name);
            }

            if (CityBuilderManager.CGodMode || CityBuilderProfileManager.CanBuy(fee, false))
            {
                isBought = true;

                // An item with no banner and no discount stays locked while the camping level is
                // below its first evolution's UnlockLvl, unless UnlockGodMode is set; the method
                // then returns without leaving the shop.
                if (itemInfo.Banner == null && itemInfo.DiscountAmount == 0 && !this.CBM.UnlockGodMode && CityBuilderProfileManager.GetLevelCamping() < CityBuilderProfileManager.Buildings.BuildingsSettings.Find(x => x.Name == itemInfo.Id).BuildingsEvolutionSettings[0].UnlockLvl)
                {
                    return;
                }
                else
                {
                    dailyRoll.banner.SetActive(false);
                    this.BM.BuildingToBuild = itemInfo.Id;
                    this.BM.Currency = fee;
                    this.CBM.ExitShopToBuild();
                    this.gameObject.SetActive(false);
                }
            }
        }
        else if (
            itemInfo.Categories.Find(x => x.Id.Contains("character")) != null)
        {
            if (CityBuilderProfileManager.CanBuy(fee, false) && this.BM.CBM.DebitCurrencyCB(fee))
            {
                isBought = true;

                CityBuilderProfileManager.AddInventoryItem(itemInfo.Id, 0, false);
                if (!ProfileManager.offline) NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Buy, itemInfo.Id);

                if (itemInfo.Categories[0].filter.Contains("staff"))
                {
                    this.CBM.BuilderHerosManager.ExitShopToNewHero(itemInfo.Id);

                    dailyRoll.banner.SetActive(false);

                    this.CBM.GetComponent<CityBuilderMissionManager>().OwnCharacter(itemInfo.Id);
                    this.gameObject.SetActive(false);

                    AdjustManager.Instance.RecordHeroBuyEvent(AdjustManager.MyAdjustEvents.HeroPurchase, itemInfo.Id);

                }
                else
                {
                    this.CBM.ExitShop();
                    dailyRoll.banner.SetActive(false);
                    this.CBM.ReceptionObject.SetActive(true);
                    this.gameObject.SetActive(false);

                    this.CBM.GetComponent<CityBuilderMissionManager>().OwnItem(itemInfo.Id);

                    this.CBM.BuilderHerosManager.Heros[
                        this.CBM.BuilderHerosManager.CBIH.currentFocusHero]
                        .ChangeHead(itemInfo.Id);

                    this.CBM.BuilderHerosManager.CBIH.ClickMenuHero(
                        this.CBM.BuilderHerosManager.Heros[
                            this.CBM.BuilderHerosManager.CBIH.currentFocusHero].Name
                    );

                    this.CBM.BuilderHerosManager.CBIH.ShowDressing(true);

                    this.CBM.CurrentCameraHolder.Focus(this.CBM.BuilderHerosManager.Heros[
                        this.CBM.BuilderHerosManager.CBIH.currentFocusHero].gameObject);

                }
            }
        }
        else if (
            itemInfo.Categories.Find(x => x.Id.Contains("accessories")) !=
            null)
        {
            if (CityBuilderProfileManager.CanBuy(fee, false) &&
                          this.BM.CBM.DebitCurrencyCB(fee))
            {
                isBought = true;
                // Accessory ids containing set are only debited here; the others go to inventory
                // and, when a hero that is not busy qualifies, are put on that hero.
                if (!itemInfo.Id.Contains("set"))
                {
                    CityBuilderProfileManager.AddInventoryItem(itemInfo.Id, 0, false);
                    this.CBM.GetComponent<CityBuilderMissionManager>().OwnItem(itemInfo.Id);

                    List<CityBuilderHero> heroesNotBusy = this.CBM.BuilderHerosManager.Heros.FindAll(x => x.myHeroSave.busy == false);
                    if (heroesNotBusy.Count > 0)
                    {
                        if (itemInfo.Id.Contains("hat"))
                        {
                            // For a hat the chosen hero is one still wearing the head given by its
                            // model entry; chests and tools look for a hero whose slot still holds
                            // the value chest or tool.
                            CityBuilderHero selHero = heroesNotBusy.Find(x => x.myHeroSave.headSet ==
                                                                CityBuilderProfileManager.HerosModel.listHero.Find(y => y.name == x.Name).headSet);

                            if (selHero != null)
                            {
                                this.CBM.ExitShop();

                                dailyRoll.banner.SetActive(false);
                                this.CBM.ReceptionObject.SetActive(true);
                                this.gameObject.SetActive(false);

                                selHero.ChangeHead(itemInfo.Id);

                                this.CBM.BuilderHerosManager.CBIH.ClickMenuHero(
                                    selHero.Name);
                                this.CBM.CurrentCameraHolder.Focus(selHero.gameObject);
                                this.CBM.BuilderHerosManager.CBIH.ShowDressing(true);
                            }
                            else
                            {
                                // With no suitable hero the player stays in the shop: the category
                                // is refreshed in place and the card plays its buy feedback.
                                this.LoadItemsFromCategory(this.currentCategory.Name);

                                if (this.selectedItem != null)
                                {
                                    this.selectedItem.gameObject.GetComponent<Animator>().Play("ShopItemBuyFeedback");
                                }
                            }

                            AdjustManager.Instance.RecordIAPEvent(AdjustManager.MyAdjustEvents.HatPurchaseIAP, itemInfo.Id);
                        }
                        else if (itemInfo.Id.Contains("chest"))
                        {
                            CityBuilderHero selHero = heroesNotBusy.Find(x => x.myHeroSave.chestSet == "chest");

                            if (selHero != null)
                            {
                                this.CBM.ExitShop();

                                dailyRoll.banner.SetActive(false);
                                this.CBM.ReceptionObject.SetActive(true);
                                this.gameObject.SetActive(false);

                                selHero.ChangeChest(itemInfo.Id);

                                this.CBM.BuilderHerosManager.CBIH.ClickMenuHero(
                                    selHero.Name);
                                this.CBM.CurrentCameraHolder.Focus(selHero.gameObject);
                                this.CBM.BuilderHerosManager.CBIH.ShowDressing(true);
                            }
                            else
                            {
                                this.LoadItemsFromCategory(this.currentCategory.Name);

                                if (this.selectedItem != null)
                                {
                                    this.selectedItem.gameObject.GetComponent<Animator>().Play("ShopItemBuyFeedback");
                                }
                            }

                            AdjustManager.Instance.RecordIAPEvent(AdjustManager.MyAdjustEvents.ChestPurchaseIAP, itemInfo.Id);
                        }
                        else if (itemInfo.Id.Contains("tool"))
                        {
                            CityBuilderHero selHero = heroesNotBusy.Find(x => x.myHeroSave.toolSet == "tool");

                            if (selHero != null)
                            {
                                this.CBM.ExitShop();

                                dailyRoll.banner.SetActive(false);
                                this.CBM.ReceptionObject.SetActive(true);
                                this.gameObject.SetActive(false);

                                selHero.ChangeTool(itemInfo.Id);

                                this.CBM.BuilderHerosManager.CBIH.ClickMenuHero(
                                    selHero.Name);
                                this.CBM.CurrentCameraHolder.Focus(selHero.gameObject);
                                this.CBM.BuilderHerosManager.CBIH.ShowDressing(true);
                            }
                            else
                            {
                                this.LoadItemsFromCategory(this.currentCategory.Name);

                                if (this.selectedItem != null)
                                {
                                    this.selectedItem.gameObject.GetComponent<Animator>().Play("ShopItemBuyFeedback");
                                }
                            }

                            AdjustManager.Instance.RecordIAPEvent(AdjustManager.MyAdjustEvents.ToolPurchaseIAP, itemInfo.Id);
                        }
                        else
                        {
                            Debug.LogError("Item not equippable?");
                        }
                    }
                    else
                    {
                        this.LoadItemsFromCategory(this.currentCategory.Name);

                        if (this.selectedItem != null)
                        {
                            this.selectedItem.gameObject.GetComponent<Animator>().Play("ShopItemBuyFeedback");
                        }
                    }
                }
            }
        }
        else if (
            itemInfo.Categories.Find(x => x.Id.Contains("plots")) !=
            null)
        {
            // Plots are debited, added to inventory and reported for missions before leaving the
            // shop to place the new plot.
            if (CityBuilderProfileManager.CanBuy(fee, false) &&
                       this.BM.CBM.DebitCurrencyCB(fee))
            {
                isBought = true;

                if (!ProfileManager.offline) NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Buy, itemInfo.Id);

                CityBuilderManager.AudioInput.Play("new_plot");
                CityBuilderProfileManager.AddInventoryItem(itemInfo.Id, 0, false);
                this.CBM.GetComponent<CityBuilderMissionManager>().OwnItem(
                    itemInfo.Id);
                this.CBM.ExitShopToNewPlot(itemInfo.Id);
                this.gameObject.SetActive(false);
            }
        }
        else if (itemInfo.Currency.Id == XMLStructure.Currencies.TypeOfCurrency.Hard)
        {
            if (!ProfileManager.offline) NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Buy, itemInfo.Id);

            // Remaining hard-currency items are packs whose id ends in a number, the amount
            // granted: an id ending in _500 credits 500 of the currency named by the first
            // category filter.
            string[] t = itemInfo.Id.Split('_');
            int holding;
            if (int.TryParse(t[t.Length - 1], out holding))
            {
                if (itemInfo.Categories[0].filter.Contains("energy"))
                {
                    // Energy refills cost the missing energy: maximum 30 with 12 held gives a fee
                    // of 18 and a grant of 18; a full or over-full bar gives a fee of 0.
                    fee.Amount = ProfileManager.currentCurrencies.maxEnergy - ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == XMLStructure.Currencies.TypeOfCurrency.Energy).Amount;
                    if (fee.Amount <= 0)
                    {
                        fee.Amount = 0;
                    }
                }

                if (CityBuilderManager.CGodMode || this.CBM.DebitCurrencyCB(fee))
                {
                    isBought = true;
                    XMLStructure.Currencies.LocalCurrency res = new LocalCurrency();
                    if (itemInfo.Categories[0].filter.Contains("hc"))
                    {
                        res.Id = TypeOfCurrency.Hard;
                    }
                    else if (itemInfo.Categories[0].filter.Contains("sc"))
                    {
                        res.Id = TypeOfCurrency.Soft;
                    }
                    else if (itemInfo.Categories[0].filter.Contains("smiley"))
                    {
                        res.Id = TypeOfCurrency.Smiley;
                    }
                    else if (itemInfo.Categories[0].filter.Contains("energy"))
                    {
                        res.Id = TypeOfCurrency.Energy;
                        holding = ProfileManager.currentCurrencies.maxEnergy - ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == XMLStructure.Currencies.TypeOfCurrency.Energy).Amount;
                    }
                    res.Amount = holding;
                    this.BM.CBM.CreditCurrencyCB(res, true);
                    this.LoadItemsFromCategory(this.currentCategory.Name);
                }
            }
        }
        // Bonus items are granted only after a purchase went through, each as a free gift through
        // this same method, so a bonus item with its own bonus list grants those as well.
        if (isBought && itemInfo.BonusItems != null &&
            itemInfo.BonusItems.items != null)
        {
            for (int i = 0; i < itemInfo.BonusItems.items.Count; i++)
            {
                XMLStructure.ShopItems.CityBuilderShop.Item bonusItemInfo =
                    this.CBPM.CurrentShop.CityBuilderShopItem.Items.
                    Find(x => x.Id == itemInfo.BonusItems.items[i]);
                if (bonusItemInfo != null)
                {
                    this.ContinueTransaction(bonusItemInfo, true);
                }
            }
        }
        this.selectedItem = null;
    }
    /// <summary>
    /// Estimates the count without spacing, then subtracts the gaps that count implies and divides
    /// again: width 1040 with padding 20 each side leaves 1000, 1000 / 200 gives 5, then 1000 - 4 *
    /// 30 = 880 gives 4. The gaps come from the first estimate, not the final count.
    /// </summary>
    private int ComputeItemPerRow()
    {
        int itemPerRow;
        RectTransform rt = this.contentHolder.GetComponent<RectTransform>();
        float lineWidth = rt.rect.width -
                            (this.contentLayout.padding.left + this.contentLayout.padding.right);
        float cellWidth = this.contentLayout.cellSize.x;
        itemPerRow = Mathf.FloorToInt(lineWidth / cellWidth);

        lineWidth -= (itemPerRow - 1) * this.contentLayout.spacing.x;
        itemPerRow = Mathf.FloorToInt(lineWidth / cellWidth);

        return itemPerRow;
    }
    private bool IsItemOnLastRow(ShopItemV2 item)
    {
        bool posY = false;
        int limitIdx = (this.displayedItemCount % this.itemsPerRow);

        if (limitIdx == 0)
        {
            limitIdx = this.displayedItemCount - this.itemsPerRow;
        }
        else
        {
            limitIdx = this.displayedItemCount - limitIdx;
        }
        // realIdx turns the pool index back into the 1-based display position, since display i
        // uses pool index Count - 1 - i. With 10 shown and 4 per row the last row begins after
        // position 8, so 9 and 10 qualify; with 8 shown it begins after 4.
        int realIdx = this.Items.Count - this.Items.FindIndex(x => x == item.gameObject);
        if (realIdx > limitIdx)
        {
            posY = true;
        }
        else
        {
            posY = false;
        }
        return posY;
    }
    /// <summary>
    /// Keeps the extra bottom padding exactly while an opened card sits on the last row: it expands
    /// on opening a last-row card, collapses on closing, and collapses on opening a card in another
    /// row. A last-row card opened while already expanded changes nothing.
    /// </summary>
    private void ExpandContentHolderIfNeeded(ShopItemV2 item, bool expandRequest)
    {
        if (this.isContentHolderExpanded)
        {
            if (!expandRequest)
            {
                this.ExpandContentHolder(false);
            }
            else
            {
                if (!this.IsItemOnLastRow(item))
                {
                    this.ExpandContentHolder(false);
                }
            }
        }
        else
        {
            if (expandRequest)
            {
                if (this.IsItemOnLastRow(item))
                {
                    this.ExpandContentHolder(true);
                }
            }
        }
    }
    /// <summary>
    /// Adds or removes 600 units of bottom padding. Callers only flip the state, so additions and
    /// removals stay paired; the rebuild mark makes the new padding take effect.
    /// </summary>
    private void ExpandContentHolder(bool expand)
    {
        this.isContentHolderExpanded = expand;
        int paddingDelta = this.isContentHolderExpanded ? 600 : -600;
        this.contentLayout.padding.bottom += paddingDelta;
        LayoutRebuilder.MarkLayoutForRebuild(this.contentHolder.GetComponent<RectTransform>());
    }
    /// <summary>
    /// Builds one button per category under the content holder, once; a non-empty pool returns
    /// early. The static ShopCategoryButton.ShopManager is pointed at this instance first.
    /// </summary>
    private void GenerateCategoryPool()
    {
        if (this.categoryPool == null)
        {
            this.categoryPool = new List<GameObject>();
        }

        if (this.categoryPool.Count != 0)
        {
            return;
        }
        if (ShopCategoryButton.ShopManager != this)
        {
            ShopCategoryButton.ShopManager = this;
        }
        if (this.categories.Count == 0)
        {
            this.LoadCategories();
        }
        GameObject prefab = PreloadAssets.Instance.GetAssets("CategoryV2");
        for (int i = 0; i < this.categories.Count; i++)
        {
            GameObject go = GameObject.Instantiate(prefab) as GameObject;
            go.name = string.Format("Category {0}", i);
            go.transform.SetParent(this.contentHolder, false);
            this.categoryPool.Add(go);
        }
    }

    /// <summary>
    /// Creates itemsPerRow bare RectTransform objects, one more than any row needs, since at most
    /// itemsPerRow - 1 placeholders fill a row. Being created first in Init, they precede buttons
    /// and cards among the content holder's children; with itemsPerRow 0 the error is logged and
    /// none are made.
    /// </summary>
    private void GenerateEmptyItemPool()
    {
        if (this.emptyItemPool == null)
        {
            this.emptyItemPool = new List<GameObject>();
        }
        if (this.emptyItemPool.Count != 0)
        {
            return;
        }
        if (this.itemsPerRow == 0)
        {
            Debug.LogError("GenerateEmptyItemPool Error: no items per row");
        }
        for (int i = 0; i < this.itemsPerRow; i++)
        {
            GameObject go = new GameObject(
                string.Format("EmptyItem_{0}", i),
                new System.Type[] { typeof(RectTransform) });
            go.transform.SetParent(
                this.contentHolder,
                false);
            this.emptyItemPool.Add(go);
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Creates as many hidden cards as the largest category count, so any listed category fits in
    /// the pool.
    /// </summary>
    private void GenerateItemPool()
    {
        if (this.items == null)
        {
            this.items = new List<GameObject>();
        }
        if (this.items.Count != 0)
        {
            return;
        }
        int maxItemPerCategory = this.CalculateMaxItemPerCategory();
        GameObject prefab = PreloadAssets.Instance.GetAssets("ItemV3");
        for (int i = 0; i < maxItemPerCategory; i++)
        {
            GameObject go = GameObject.Instantiate(prefab) as GameObject;
            go.name = string.Format("Item_{0}", i);
            go.transform.SetParent(this.contentHolder, false);
            this.items.Add(go);
            go.SetActive(false);
        }
    }
    /// <summary>
    /// Counts the items whose category list contains each category's name and keeps the maximum,
    /// with subcat_all counting every item: counts 5, 12 and 7 give 12. The invisibility filters of
    /// ItemsForCategory are ignored, so a listed category never displays more than its count.
    /// </summary>
    private int CalculateMaxItemPerCategory()
    {
        int maximum = 0;
        List<XMLStructure.ShopItems.CityBuilderShop.Item> items = this.CBPM.CurrentShop.CityBuilderShopItem.Items;
        int i = 0, j;
        string catName = null;
        for (j = 0; j < this.Categories.Count; j++)
        {
            catName = this.Categories[j].Name;
            for (int k = 0; k < items.Count; k++)
            {
                if (items[k].Categories.Exists(x => x.Id == catName))
                {
                    i++;
                }
            }
            if (catName == "subcat_all")
            {
                i = items.Count;
            }
            if (maximum < i)
            {
                maximum = i;
            }
            i = 0;
        }
        return maximum;
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Rebuilds the active list from scratch; both window bounds are exclusive and compared with
    /// UTC now.
    /// </summary>
    public void InitDiscountEvent()
    {

        this.currentSaleEvents = new List<SaleEvent>();
        foreach (SaleEvent saleEvent in CityBuilderProfileManager.ShopInterface.SaleEventList)
        {
            if (saleEvent.eventStart < System.DateTime.UtcNow &&
                System.DateTime.UtcNow < saleEvent.eventEnd)
            {
                this.currentSaleEvents.Add(saleEvent);
            }
        }
    }
    /// <summary>
    /// Returns false as soon as one configured event's active state differs from its presence in
    /// currentSaleEvents, meaning it began or ended since InitDiscountEvent.
    /// </summary>
    public bool AreCurrentSaleEventsValid()
    {
        bool isValid = false;
        foreach (SaleEvent saleEvent in CityBuilderProfileManager.ShopInterface.SaleEventList)
        {
            isValid = saleEvent.eventStart < System.DateTime.UtcNow &&
                System.DateTime.UtcNow < saleEvent.eventEnd;
            if (isValid != this.currentSaleEvents.Contains(saleEvent))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns null for effects without a loaded icon; it needs LoadHeroEffectIcons to have created
    /// the dictionary during Init.
    /// </summary>
    public static Sprite GetIconFromHeroEffect(XMLStructure.HeroEffects.EffectType effect)
    {
        Sprite effectIcon = null;
        ShopManagerV2.heroEffectIcons.TryGetValue(effect, out effectIcon);
        return effectIcon;
    }

    /// <summary>
    /// Records a banner as seen and reports whether it was new. Before adding, it drops this
    /// category's entries whose banner id matches neither the category's current outside nor inside
    /// banner, reading both of those banners whenever such an entry exists.
    /// </summary>
    public static bool VisitOneShotBanner(XMLStructure.CityBuilderShopInterface.CityBuilderCategory pCategory, XMLStructure.CityBuilderShopInterface.CityBuilderCategory.OneShotBanner pBanner)
    {
        if (HasOneShotBannerBeenVisitedYet(pCategory.Name, pBanner))
            return false;

        if (CityBuilderProfileManager.playerSave.visitedCategoryBanner == null)
            CityBuilderProfileManager.playerSave.visitedCategoryBanner = new List<XMLStructure.CityBuilderPlayerSave.VisitedShopCategoryBanner>();

        CityBuilderProfileManager.playerSave.visitedCategoryBanner.RemoveAll(x => (x.CategoryName == pCategory.Name && x.BannerID != pCategory.OutsideBanner.ID && x.BannerID != pCategory.InsideBanner.ID));

        XMLStructure.CityBuilderPlayerSave.VisitedShopCategoryBanner visitedEntry = new XMLStructure.CityBuilderPlayerSave.VisitedShopCategoryBanner();

        visitedEntry.CategoryName = pCategory.Name;
        visitedEntry.BannerID = pBanner.ID;

        CityBuilderProfileManager.playerSave.visitedCategoryBanner.Add(visitedEntry);

        return true;
    }

    /// <summary>
    /// A banner counts as visited when the save holds an entry with the same category name and
    /// banner id; with no list yet, nothing has been visited.
    /// </summary>
    public static bool HasOneShotBannerBeenVisitedYet(string categoryName, XMLStructure.CityBuilderShopInterface.CityBuilderCategory.OneShotBanner pBanner)
    {
        bool visited = false;

        if (CityBuilderProfileManager.playerSave.visitedCategoryBanner != null)
        {
            visited = CityBuilderProfileManager.playerSave.visitedCategoryBanner.Exists(x => (x.CategoryName == categoryName && x.BannerID == pBanner.ID));
        }

        return visited;
    }

    #endregion

    #region Static Public methods
    public static string GetThumbPath(XMLStructure.ShopItems.CityBuilderShop.Item item, int lvl = 1)
    {
        return GetBasicThumbPath(item.Id, item.Categories, lvl);
    }

    /// <summary>
    /// Uses the categories of the shop item with the building's id and the building's current
    /// evolution level, so the thumbnail follows its upgrades.
    /// </summary>
    public static string GetThumbPath(Building b, int lvl = 1)
    {
        List<XMLStructure.ShopItems.CityBuilderShop.Item.Category> catBuilding =
            new List<XMLStructure.ShopItems.CityBuilderShop.Item.Category>();

        catBuilding = ProfileManager.CurrentShopStatic.CityBuilderShopItem.Items.Find(x =>
            x.Id == b.BuildingData.ID).Categories;

        return GetBasicThumbPath(b.BuildingData.ID, catBuilding, b.BuildingData.EvolutionLvl);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Loads one sprite per effect type, named after the enum value, from City Builder/Thumb/Icons,
    /// starting at the second value; types without a sprite get no entry.
    /// </summary>
    private static void LoadHeroEffectIcons()
    {

        if (ShopManagerV2.heroEffectIcons == null)
        {
            ShopManagerV2.heroEffectIcons = new Dictionary<XMLStructure.HeroEffects.EffectType, Sprite>();
        }
        else
        {
            ShopManagerV2.heroEffectIcons.Clear();
        }

        Array values = Enum.GetValues(typeof(XMLStructure.HeroEffects.EffectType));
        for (int i = 1; i < values.Length; i++)
        {
            Sprite icon = Resources.Load<Sprite>("City Builder/Thumb/Icons/" +
                values.GetValue(i).ToString());
            if (icon != null)
            {
                ShopManagerV2.heroEffectIcons.Add((XMLStructure.HeroEffects.EffectType)i, icon);
            }
        }
    }

    /// <summary>
    /// Walks the categories in order and returns the path for the first substring match, with
    /// houses tested before buildings. Building and character categories with an unlisted filter
    /// fall through to the next category, and no match returns an empty string. Item abc at level 2
    /// in a houses category gives City Builder/Thumb/Houses/abc_2.
    /// </summary>
    private static string GetBasicThumbPath(string itemID, List<XMLStructure.ShopItems.CityBuilderShop.Item.Category> categories, int lvl)
    {
        foreach (XMLStructure.ShopItems.CityBuilderShop.Item.Category cat in categories)
        {
            if (cat.Id.Contains("houses"))
            {
                return string.Format("City Builder/Thumb/Houses/{0}_{1}", itemID, lvl);
            }
            if (cat.Id.Contains("buildings"))
            {
                switch (cat.filter)
                {
                    case "subcat_essentials":
                        return string.Format("City Builder/Thumb/Building/Essential/{0}_{1}", itemID, lvl);
                    case "subcat_businesses":
                        return string.Format("City Builder/Thumb/Building/Business/{0}_{1}", itemID, lvl);
                    case "subcat_leisures":
                        return string.Format("City Builder/Thumb/Building/Leisure/{0}_{1}", itemID, lvl);
                    case "subcat_minigames":
                        return string.Format("City Builder/Thumb/Building/Minigame/{0}_{1}", itemID, lvl);
                    case "subcat_specials":
                    case "subcat_premium":
                        return string.Format("City Builder/Thumb/Building/Special/{0}_{1}", itemID, lvl);
                }
            }
            else if (cat.Id.Contains("accessories"))
            {
                // Accessories split on the id: ids containing hat use the Hats folder, all others
                // the Sets folder.
                if (itemID.Contains("hat"))
                {
                    return string.Format("City Builder/Thumb/Hats/{0}", itemID);
                }
                else
                {
                    return string.Format("City Builder/Thumb/Sets/{0}", itemID);
                }
            }
            else if (cat.Id.Contains("decos") ||
                cat.Id.Contains("rewards"))
            {
                return string.Format("City Builder/Thumb/Deco/{0}", itemID);
            }
            else if (cat.Id.Contains("characters"))
            {
                switch (cat.filter)
                {
                    case "subcat_staff":
                        return string.Format("City Builder/Thumb/Heros/{0}_neutral", itemID);
                    case "subcat_heads":
                        return string.Format("City Builder/Thumb/Hats/{0}", itemID);
                }
            }
            else if (cat.Id.Contains("plot"))
            {
                return string.Format("City Builder/Thumb/Icons/{0}", itemID);
            }
            else if (cat.Id.Contains("packs"))
            {
                return string.Format("City Builder/Thumb/Currency/{0}", itemID);
            }
            else if (cat.Id.Contains("roads"))
            {
                return string.Format("City Builder/Thumb/Roads/{0}", itemID);
            }
            else if (cat.Id.Contains("gambling"))
            {
                return string.Format("City Builder/Thumb/Gambling/{0}", itemID);
            }

        }
        return string.Empty;
    }

    #endregion
}
