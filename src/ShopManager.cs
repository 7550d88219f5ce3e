/*
 * Builds and runs a city-builder shop UI in two modes, a standard shop and an architect variant.
 * Update waits until the shop interface data is loaded (and, when online, the connection and
 * inventory too), then sizes and instantiates pools of category, filter and item GameObjects under
 * their holders and deactivates the shop. When the shop is enabled again, OpenShop selects the
 * remembered category and filter through ShopButton, and OnDisable resets both to zero. Helpers
 * filter shop items by category, lay out active item slots, map items to thumbnail resource paths
 * and pass a confirmation popup's result back to the selected ShopItem.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure.ShopItems;
using static XMLStructure.CityBuilderShopInterface;
using static XMLStructure.CityBuilderInventory;
using static XMLStructure.CityBuilderBuildingsSettings;

public class ShopManager : MonoBehaviour {
    /// <summary>
    /// Picks which distance ArrowScroll returns; None and any other value give 0.
    /// </summary>
    public enum ShopField {
        None = -1, 
        Category, 
        Filter, 
        Item
    }

    public int XOffsetCategory = 360;
    /// <summary>
    /// LoadFilters places filter i at x = XOffsetFilter * i, so 300 gives 0, 300, 600.
    /// </summary>
    public int XOffsetFilter = 300;
    /// <summary>
    /// XOffsetItem and YOffsetItem are the horizontal gap and fixed y that RepositionItems uses for
    /// active item slots.
    /// </summary>
    public int XOffsetItem = 20;
    public int YOffsetItem = 500;

    public Transform CategoryHolder;
    public Transform FilterHolder;
    public GameObject ScrollViewContent;
    public Transform ItemHolder;

    public CityBuilderProfileManager CBPM;
    public CityBuilderManager CBM;
    public IAPManager InAppPurchasesManager;

    public bool IsArchitect = false;
    public List<XMLStructure.MiniGameReward> mGR = new List<XMLStructure.MiniGameReward>();

    public Scrollbar scrollBar;

    public Sprite Hero;
    public Sprite Pop;
    public Sprite Clock;
    public Sprite Cooldown;

    public float ScrollTime = 0;
    /// <summary>
    /// ArrowScroll multiplies these by the arrow's sign to get a signed scroll step per field.
    /// </summary>
    public float CategoryScrollDist = 0.125f;
    public float FilterScrollDist = 0.125f;
    public float ItemScrollDist = 0.125f;

    /// <summary>
    /// InitConfirmTransaction shows this popup and FinishTransaction hides it, so it must be
    /// assigned before any transaction starts.
    /// </summary>
    public GameObject hcConfirmPopup = null;

    /// <summary>
    /// These three lists stay null until InitShopInterface has run.
    /// </summary>
    public List<GameObject> Categories {
        get {
            return categories;
        }
    }
    public List<GameObject> Filters {
        get {
            return filters;
        }
    }
    public List<GameObject> Items {
        get {
            return items;
        }
    }

    /// <summary>
    /// Filled only by UpdateItemsForArchitect.
    /// </summary>
    public List<Item> ItemsForArchitect {
        get {
            return itemsForArchitect;
        }
    }

    /// <summary>
    /// currentCategory indexes Categories, and currentFilter is handed to ShopButton.Select;
    /// OnDisable and SetDefaultCategory reset both to 0.
    /// </summary>
    public int currentCategory {
        get;
        set;
    }
    public int currentFilter {
        get;
        set;
    }
    #region Init
    /// <summary>
    /// Polls every frame until the data the shop needs exists; shopInitialised makes initialisation
    /// run once. Offline play needs only ShopInterface, while online play also needs a live
    /// connection and the current inventory. Deactivating the object afterwards stops further
    /// Update calls and triggers OnDisable.
    /// </summary>
    void Update() {
        if(ProfileManager.offline) {
            if(CityBuilderProfileManager.ShopInterface != null && !shopInitialised) {
                InitShopInterface();
                this.gameObject.SetActive(false);
            }

        } else if(((Client)NetManager.Instance).IsConnected && CityBuilderProfileManager.CurrentInventory != null && CityBuilderProfileManager.ShopInterface != null && !shopInitialised) {
            InitShopInterface();
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The architect shop returns without opening. Before initialisation nothing is opened, because
    /// the button lists do not exist yet.
    /// </summary>
    void OnEnable() {
        if(IsArchitect)
            return;
        if(shopInitialised) {
            OpenShop(true);
        }
    }

    void OnDisable() {
        currentCategory = 0;
        currentFilter = 0;
    }

    /// <summary>
    /// For "subcat_all" this returns the shop's own list, so callers that change it change the shop
    /// data. For any other id it builds a new list of items that carry a category with exactly that
    /// id, for example every item tagged "cat_houses".
    /// </summary>
    public List<CityBuilderShop.Item> ItemsForCategory(string category) {
        if(category == "subcat_all") {
            return CBPM.CurrentShop.CityBuilderShopItem.Items;
        }

        List<CityBuilderShop.Item> iL = new List<CityBuilderShop.Item>();
        foreach(CityBuilderShop.Item i in CBPM.CurrentShop.CityBuilderShopItem.Items) {
            CityBuilderShop.Item.Category c = i.Categories.Find(x => x.Id == category);
            if(c != null) {
                iL.Add(i);
            }
        }
        return iL;

    }

    /// <summary>
    /// Calls Clear on every item slot, whether it is active or not.
    /// </summary>
    public void ClearArchiItem() {
        foreach(GameObject g in items) {
            g.GetComponent<ShopItem>().Clear();
        }
    }

    /// <summary>
    /// Pool sizes computed by InitStandardInterface or InitArchiInterface, then used as list
    /// capacities and as the number of filter and item instances to create.
    /// </summary>
    int nbCategory;
    int nbFilter;
    int nbItem;
    bool shopInitialised = false;

    List<GameObject> categories;

    List<GameObject> filters;

    List<GameObject> items;

    List<Item> itemsForArchitect;
    /// <summary>
    /// Splits the item's comma-separated filter string for the given category, so
    /// "subcat_essentials,subcat_premium" gives two entries; returns null if the item lacks that
    /// category.
    /// </summary>
    public string[] FiltersForItem(CityBuilderShop.Item item, string category) {
        CityBuilderShop.Item.Category iC = item.Categories.Find(x => x.Id == category);
        if(iC != null) {
            return iC.filter.Split(',');
        }
        return null;
    }

    /// <summary>
    /// Lays out only the active slots in a row, using each slot's own width. Slot 0 sits at
    /// XOffsetItem and slot i &gt; 0 at i * (width + XOffsetItem), so width 200 with offset 20
    /// gives x = 20, 220, 440, all at y = YOffsetItem.
    /// </summary>
    public void RepositionItems() {
        List<GameObject> g = items.FindAll(x => x.activeSelf == true);
        for(int i = 0; i < g.Count; i++) {
            RectTransform r = g[i].GetComponent<RectTransform>();
            r.anchoredPosition = new Vector2(i > 0 ? i * (r.sizeDelta.x + XOffsetItem) : XOffsetItem, YOffsetItem);
        }
        g.Clear();
    }

    public float ArrowScroll(ShopField sF, int sign) {
        switch(sF) {
        case ShopField.Category:
            return CategoryScrollDist * sign;
        case ShopField.Filter:
            return FilterScrollDist * sign;
        case ShopField.Item:
            return ItemScrollDist * sign;
        case ShopField.None:
        default:
            return 0;
        }
    }

    /// <summary>
    /// Stops the ScrollRect's inertia first; otherwise leftover velocity would move the content
    /// again after it snaps back to the origin.
    /// </summary>
    public void RepositionView() {
        ItemHolder.transform.parent.GetComponent<ScrollRect>().StopMovement();
        ItemHolder.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
       

    }

    /// <summary>
    /// Only updates the remembered selection and does not refresh the UI. The filter name is
    /// searched within the category found by name, and a name that is not found leaves
    /// currentFilter unchanged.
    /// </summary>
    public void OpenShop(string cat, string f) {
        int index = CityBuilderProfileManager.ShopInterface.ShopCategory.FindIndex(x => x.Name == cat);
        if(index != -1) {
            currentCategory = index;
        }
        int idx = CityBuilderProfileManager.ShopInterface.ShopCategory[index].filters.FindIndex(x => x.Name == f);
        if(idx != -1) {
            currentFilter = idx;
        }

    }

   
    #endregion
    /// <summary>
    /// During the tutorial, scrolling and content-size fitting are turned off, and the architect
    /// shop is forced to category 2. The current category's ShopButton then selects itself with
    /// currentFilter, and the category and filter strips snap back to x = 0 while keeping their y.
    /// FilterHolder may be null.
    /// </summary>
    public void OpenShop(bool specificOpen) {
        if(CBM.TutoManager.startTuto) {
            ItemHolder.parent.GetComponent<ScrollRect>().enabled = false;
            ItemHolder.GetComponent<ContentSizeFitter>().enabled = false;
            if(IsArchitect) {
                currentCategory = 2;
            }
        } else {
            ItemHolder.parent.GetComponent<ScrollRect>().enabled = true;
            ItemHolder.GetComponent<ContentSizeFitter>().enabled = true;
        }

        Categories[currentCategory].GetComponent<ShopButton>().Select(specificOpen, currentFilter);
        RectTransform rT = CategoryHolder as RectTransform;
        rT.anchoredPosition = new Vector2(0, rT.anchoredPosition.y);
        if(FilterHolder != null) {
            RectTransform fT = FilterHolder as RectTransform;
            fT.anchoredPosition = new Vector2(0, fT.anchoredPosition.y);
        }
    }

    public void UpdateItemsForArchitect() {
        itemsForArchitect = CityBuilderProfileManager.GetItemsForArchitect();
    }

    /// <summary>
    /// Walks the item's categories in order, and the first one that yields a path wins. Buildings
    /// and characters also need an exact single filter match; a filter outside the switch falls
    /// through to the next category. Houses and buildings append the level: an item "bakery" at
    /// level 2 with filter "subcat_businesses" gives "City
    /// Builder/Thumb/Building/Business/bakery_2". When nothing matches, the result is an empty
    /// string.
    /// </summary>
    public string GetThumbPath(CityBuilderShop.Item item, int lvl = 1) {
        foreach(CityBuilderShop.Item.Category iC in item.Categories) {
            if(iC.Id.Contains("houses")) {
                // path house
                return string.Format("City Builder/Thumb/Houses/{0}_{1}", item.Id, lvl);
            } else if(iC.Id.Contains("buildings")) {
                switch(iC.filter) {
                case "subcat_essentials":
                    return string.Format("City Builder/Thumb/Building/Essential/{0}_{1}", item.Id, lvl);
                case "subcat_businesses":
                    // path businesses
                    return string.Format("City Builder/Thumb/Building/Business/{0}_{1}", item.Id, lvl);
                case "subcat_leisures":
                    // path Leisures
                    return string.Format("City Builder/Thumb/Building/Leisure/{0}_{1}", item.Id, lvl);
                case "subcat_minigames":
                    // path mini game
                    return string.Format("City Builder/Thumb/Building/Minigame/{0}_{1}", item.Id, lvl);
                case "subcat_specials":
                case "subcat_premium":
                    // path specials
                    return string.Format("City Builder/Thumb/Building/Special/{0}_{1}", item.Id, lvl);
                }
            } else if(iC.Id.Contains("decos")) {
                // path decos
                return string.Format("City Builder/Thumb/Deco/{0}", item.Id);
            } else if(iC.Id.Contains("characters")) {
                switch(iC.filter) {
                case "subcat_staff":
                    //path heroe
                    return string.Format("City Builder/Thumb/Heros/{0}_neutral", item.Id);
                case "subcat_heads":
                    //path hats
                    return string.Format("City Builder/Thumb/Hats/{0}", item.Id);
                }
            } else if(iC.Id.Contains("plot")) {
                // path plot
                return string.Format("City Builder/Thumb/Plot/{0}", item.Id);
            } else if(iC.Id.Contains("packs")) {
                // path currency
                return string.Format("City Builder/Thumb/Currency/{0}", item.Id);
            } else if(iC.Id.Contains("roads")) {
                // path roads
                return string.Format("City Builder/Thumb/Roads/{0}", item.Id);
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Re-initialises only the slots that are currently shown.
    /// </summary>
    public void RefreshPackUI() {
        foreach(GameObject go in items) {
            if(go.activeSelf) {
                go.GetComponent<ShopItem>().Initialize();
            }
        }
    }

    /// <summary>
    /// Holds the ShopItem waiting for confirmation between InitConfirmTransaction and
    /// FinishTransaction.
    /// </summary>
    ShopItem selectedItem;
    public void InitConfirmTransaction(ShopItem item) {
        selectedItem = item;
        hcConfirmPopup.SetActive(true);
        SetTextAndIcon data = hcConfirmPopup.GetComponent<SetTextAndIcon>();
        data.SetTitle(item.Title.text);
        data.SetIcon(item.Image.sprite);
    }

    /// <summary>
    /// On success with a pending item, the item continues its transaction. The popup is hidden and
    /// the selection cleared in every case, so a repeated call does nothing more.
    /// </summary>
    public void FinishTransaction(bool success) {
        if(success && selectedItem != null) {
            hcConfirmPopup.SetActive(false);
            selectedItem.continueTransaction();
        }
        hcConfirmPopup.SetActive(false);
        selectedItem = null;
    }

    /// <summary>
    /// Returns the first slot whose CompareToItem matches the name and level, or null if none does.
    /// </summary>
    public ShopItem FindArchiShopItem(string itemName, int itemLvl = 0) {
        ShopItem item = null;
        foreach(GameObject g in items) {
            if(g.GetComponent<ShopItem>().CompareToItem(itemName, itemLvl)) {
                item = g.GetComponent<ShopItem>();
                break;
            }
        }
        return item;
    }

    /// <summary>
    /// Matches on category GameObject names, which LoadCategories sets from the category names.
    /// FindIndex gives -1 when that category was not created, and types not listed here keep index
    /// 0. Paths and decos whose names contain "social", "minigolf" or "runner" go to rewards.
    /// </summary>
    public int GetArchiCategoryFromBuildingType(Settings buildingSettings) {
        int catIndex = 0;
        switch(buildingSettings.CurrentType) {
        case Settings.TypeOfBuilding.Special:
        case Settings.TypeOfBuilding.MiniGame:
        case Settings.TypeOfBuilding.Essential:
        case Settings.TypeOfBuilding.Business:
        case Settings.TypeOfBuilding.Leisure:
            catIndex = Categories.FindIndex(x => x.name == "cat_buildings");
            break;
        case Settings.TypeOfBuilding.House:
            catIndex = Categories.FindIndex(x => x.name == "cat_houses");
            break;
        case Settings.TypeOfBuilding.Path:
        case Settings.TypeOfBuilding.Deco:
            string name = buildingSettings.Name;
            if(name.Contains("social")
                || name.Contains("minigolf")
                || name.Contains("runner"))
                catIndex = Categories.FindIndex(x => x.name == "cat_rewards");
            else
                catIndex = Categories.FindIndex(x => x.name == "cat_decos");
            break;
        }

        return catIndex;
    }

    /// <summary>
    /// nbCategory counts all categories, nbFilter becomes the largest filter count of any category,
    /// and nbItem the largest item count for any category and filter pair. An item adds one for
    /// each split entry that matches, and under "subcat_all" every entry matches. For example,
    /// filter "subcat_a,subcat_b" adds 1 to subcat_a and 2 to subcat_all.
    /// </summary>
    void InitStandardInterface() {
        nbCategory = CityBuilderProfileManager.ShopInterface.ShopCategory.Count;

        foreach(CityBuilderCategory cC in CityBuilderProfileManager.ShopInterface.ShopCategory) {
            if(cC.filters.Count > nbFilter) {
                nbFilter = cC.filters.Count;
            }
            foreach(CityBuilderCategory.Filter f in cC.filters) {
                int numItemInFilterCount = 0;
                foreach(CityBuilderShop.Item iC in CBPM.CurrentShop.CityBuilderShopItem.Items) {
                    CityBuilderShop.Item.Category c = iC.Categories.Find(x => x.Id == cC.Name);
                    if(c != null) {
                        string[] filters = c.filter.Split(',');
                        for(int i = 0; i < filters.Length; i++) {
                            if(filters[i] == f.Name || f.Name == "subcat_all") {
                                numItemInFilterCount++;
                            }
                        }
                    }
                }

                if(numItemInFilterCount > nbItem) {
                    nbItem = numItemInFilterCount;
                }
            }
        }
    }

    /// <summary>
    /// Uses a fixed 4 categories and sizes the item pool to the largest of the building, house,
    /// deco and reward lists. nbFilter stays 0, so no filter buttons are created. The Houses
    /// variable is reused for each count.
    /// </summary>
    void InitArchiInterface() {
        nbCategory = 4;
        List<CityBuilderShop.Item> Buildings = ItemsForCategory("cat_buildings");
        nbItem = Buildings.Count;
        List<CityBuilderShop.Item> Houses = ItemsForCategory("cat_houses");
        if(nbItem < Houses.Count) {
            nbItem = Houses.Count;
        }
        Houses = ItemsForCategory("cat_decos");
        if(nbItem < Houses.Count) {
            nbItem = Houses.Count;
        }
        Houses = ItemsForCategory("cat_rewards");
        if(nbItem < Houses.Count) {
            nbItem = Houses.Count;
        }
    }

    /// <summary>
    /// The flag is set first so Update never starts a second initialisation. The counters are
    /// zeroed because the init methods only raise them. Sizes must be known before the Load
    /// methods, which both use them as capacities and iterate over them.
    /// </summary>
    void InitShopInterface() {
        shopInitialised = true;
        nbFilter = 0;
        nbItem = 0;
        if(IsArchitect) {
            InitArchiInterface();
        } else {
            InitStandardInterface();
        }

        //Load categories
        categories = new List<GameObject>(nbCategory);
        LoadCategories();

        // Load Filters
        filters = new List<GameObject>(nbFilter);
        LoadFilters();

        // Load Items
        items = new List<GameObject>(nbItem);
        LoadItems();

        SetDefaultCategory();


    }

    /// <summary>
    /// Creates nbItem slots named Item_1, Item_2 and so on from a preloaded prefab. Architect slots
    /// from index 8 onward start inactive, so only the first eight show at first.
    /// </summary>
    void LoadItems() {
        string path = string.Empty;
        if(IsArchitect) {
            path = "item_arch";
        } else {
            path = "item";
        }

        GameObject iG = PreloadAssets.Instance.GetAssets(path);
        for(int i = 0; i < nbItem; i++) {
            // instantiate iG
            GameObject item = Instantiate(iG);
            item.name = string.Format("Item_{0}", i + 1);
            item.transform.SetParent(ItemHolder, false);
            if(IsArchitect && i >= 8) {
                item.SetActive(false);
            }
            items.Add(item);

        }
    }

    /// <summary>
    /// In architect mode, only categories whose names contain buildings, houses, deco or rewards
    /// are created. Each button is named after its category, which GetArchiCategoryFromBuildingType
    /// relies on, and its header is localised from that name.
    /// </summary>
    void LoadCategories() {
        GameObject cG;
        if(IsArchitect) {
            cG = PreloadAssets.Instance.GetAssets("Category_arch");
        } else {
            cG = PreloadAssets.Instance.GetAssets("Category");
        }
        for(int i = 0; i < CityBuilderProfileManager.ShopInterface.ShopCategory.Count; i++) {
            if(IsArchitect && !CityBuilderProfileManager.ShopInterface.ShopCategory[i].Name.Contains("buildings") &&
                !CityBuilderProfileManager.ShopInterface.ShopCategory[i].Name.Contains("houses") &&
                !CityBuilderProfileManager.ShopInterface.ShopCategory[i].Name.Contains("deco") &&
                !CityBuilderProfileManager.ShopInterface.ShopCategory[i].Name.Contains("rewards")) {
                continue;
            }

            // instantiate cG
            GameObject cat = Instantiate(cG);
            cat.name = CityBuilderProfileManager.ShopInterface.ShopCategory[i].Name;
            if(IsArchitect)
                cat.GetComponent<ShopButton>().IsArchitect = true;
            cat.transform.FindChild("Header").FindChild("Text").GetComponent<Text>().text = Localization.Instance.GetLabel(cat.name);
            cat.transform.SetParent(CategoryHolder, false);
            cat.GetComponent<ShopButton>().sM = this;
            categories.Add(cat);
        }
    }

    /// <summary>
    /// Loads the filter prefab from Resources on each iteration, names the buttons Filter_1,
    /// Filter_2 and so on, and links each one back to this manager.
    /// </summary>
    void LoadFilters() {
        string path = string.Empty;

        path = string.Format("City Builder/Prefabs/ShopInterface/{0}", "Filter");
        for(int i = 0; i < nbFilter; i++) {
            GameObject fil = Instantiate(Resources.Load<GameObject>(path));
            fil.name = string.Format("Filter_{0}", i + 1);
            fil.transform.SetParent(FilterHolder, false);
            fil.GetComponent<RectTransform>().anchoredPosition = new Vector2(XOffsetFilter * i, 0);
            fil.GetComponent<ShopButton>().sM = this;
            filters.Add(fil);

        }
    }

    /// <summary>
    /// Selects the first category and its first filter after initialisation.
    /// </summary>
    void SetDefaultCategory() {

        currentCategory = 0;
        currentFilter = 0;

    }
}
