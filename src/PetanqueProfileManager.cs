/*
 * Loads the petanque settings, holds the player's petanque profile (item ownership, tutorial step,
 * daily ad step) in static fields, and styles the ball and course theme buttons to show what is
 * owned. OnEnable copies the inspector lists into statics so the static methods can reach the
 * scene objects, so an instance must be enabled before they are called. Offline, it builds a
 * profile seeded from the shop when none is held yet. Online, it only requests the data. Every
 * change goes through UpdatePetanqueProfile, which saves the XML locally or sends an
 * UpdatePetanque request, and then UnlockItem restyles the matching button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PetanqueProfileManager : ProfileManager
{
    /// <summary>
    /// Unlock builds the keys "Theme_x" and "Ball_x" from the text after the first underscore of
    /// each object's name, and UnlockItem looks objects up by that text, so every name here needs
    /// an underscore.
    /// </summary>
    public List<GameObject> CourseThemeLock;
    public List<GameObject> BallSelection;
    /// <summary>
    /// These buttons stay non-interactable until the tutorial step reaches Ended, unless GODMODE is
    /// set.
    /// </summary>
    public List<Button> ButtonToDisableUntilTuto;

    public AudioManager MusicManager;
    public AudioManager SoundManager; 

    public PetanqueIAManager IATweak;
    /// <summary>
    /// Entry i shows the reward of IASettings[i + 1].
    /// </summary>
    public List<GameObject> IAGain;

    public static AudioManager musicManager;
    public static AudioManager soundManager;
    public static XMLStructure.PetanqueProfile currentPetanqueProfile;

    bool initWithServer;
    /// <summary>
    /// These are static copies of the inspector lists, filled in OnEnable so the static methods can
    /// reach the scene objects. They stay null until an instance has been enabled.
    /// </summary>
    static List<GameObject> ballSelection;
    static List<GameObject> courseThemeLock;
    static List<Button> buttonToDisableUntilTuto;
    static XMLStructure.Petanque currentPetanqueSettings;

    private static List<GameObject> iagains;

    public override void OnEnable()
    {
        base.OnEnable();

        // The settings are reread each time the component is enabled, which replaces the shared
        // static settings.
        string path = string.Format("Petanque/XML/{0}", "settings");
        currentPetanqueSettings = XMLManager.OpenXml<XMLStructure.Petanque>(path);

        ballSelection = BallSelection;
        courseThemeLock = CourseThemeLock;
        buttonToDisableUntilTuto = ButtonToDisableUntilTuto;
        musicManager = MusicManager;
        soundManager = SoundManager;

        // Offline builds or reuses the profile here. Online only sends a Petanque loading request,
        // so this method does not set currentPetanqueProfile in that branch.
        if (ProfileManager.offline) {

            InitCurrencies(null);
            // A profile is built only when none is held yet. It starts at Initialisation, and that
            // step is saved before any shop item is added.
            if (currentPetanqueProfile == null)
            {
                currentPetanqueProfile = new XMLStructure.PetanqueProfile();
                currentPetanqueProfile.Items = new XMLStructure.PetanqueProfile.lItem();
                currentPetanqueProfile.Items.pItem = new List<XMLStructure.PetanqueProfile.PetanqueItem>();
                currentPetanqueProfile.PetanqueTutorialStep = PetanqueTutorialManager.TutorialStep.Initialisation;
                UpdatePetanqueProfile(currentPetanqueProfile.PetanqueTutorialStep);
                ActivateButtonTutoEnded(currentPetanqueProfile.PetanqueTutorialStep);

                // Every shop item gets an entry, and only Ball_02, Ball_11 and Theme_01 start as
                // purchased. Each UpdatePetanqueProfile call saves the whole profile again and
                // restyles the matching button.
                foreach (var item in ProfileManager.CurrentShopStatic.PetanqueShopItem.Items)
                {
                    XMLStructure.PetanqueProfile.PetanqueItem pItem = new XMLStructure.PetanqueProfile.PetanqueItem();
                    pItem.Id = item.Id;

                    if (pItem.Id == "Ball_02" || pItem.Id == "Ball_11" || pItem.Id == "Theme_01")
                    {
                        pItem.Purchased = true;
                    }
                    else
                    {
                        pItem.Purchased = false;
                    }
                    UpdatePetanqueProfile(pItem);
                }
            }

            // This runs for new and existing profiles alike. Only ActivateButtonTutoEnded turns
            // the buttons back on.
            if (currentPetanqueProfile.PetanqueTutorialStep != PetanqueTutorialManager.TutorialStep.Ended && !ProfileManager.GODMODE) {
                foreach (var button in ButtonToDisableUntilTuto)
                {
                    button.interactable = false;
                }
            }

            // The daily ad step is reset unless AdsTimestamp, in the sortable "s" format, equals
            // the start of today, which means the same date at 00:00:00.
            if (currentPetanqueProfile.AdsTimestamp.ToString("s") != DateTime.Today.ToString("s"))
            {
                currentPetanqueProfile.CurrentStepAdsPetanque = 0;
            }

            // Unlock reads ownership from the profile, so it has to follow the profile setup
            // above.
            Unlock();
        }
        else
        {
            ((Client)NetManager.Instance).InitMinigameLoadingRequest(NetworkLowAPI.Request.TypeOfRequest.Petanque);
        }

        // This runs in both modes. With three IAGain entries, settings 1 to 3 are shown and entry
        // 0 never is, so IASettings needs at least IAGain.Count + 1 entries.
        IATweak.SetupIA(currentPetanqueSettings.IASettings);
        for (int i = 0; i < IAGain.Count; i++)
        {
            IAGain[i].transform.FindChild("price").GetComponent<Text>().text = currentPetanqueSettings.IASettings[i + 1].Reward.Amount.ToString();
            IAGain[i].transform.FindChild("icon_coin").GetComponent<Image>().sprite = GetCoinSprite((int)currentPetanqueSettings.IASettings[i + 1].Reward.Id);
        }
        // The static copy is what DeactivateDailyTargetImage walks.
        iagains = new List<GameObject>(IAGain.Count);
        iagains = IAGain;
    }

    /// <summary>
    /// Finds the entry with this exact, case-sensitive id, marks it purchased, and stamps the UTC
    /// date that GetItemsSorted orders by. The overload below then stores and restyles it.
    /// </summary>
    public static void UpdatePetanqueProfile(string id)
    {
        XMLStructure.PetanqueProfile.PetanqueItem item = currentPetanqueProfile.Items.pItem.Find(x => x.Id == id);
        item.Purchased = true;
        item.Date = System.DateTime.UtcNow;

        UpdatePetanqueProfile(item);
    }

    /// <summary>
    /// An existing entry with the same id takes only the new Purchased flag, and its Date is left
    /// as is; otherwise the item itself is added. Offline saves the whole profile as
    /// "PetanqueProfile" XML, while online sends a single UpdatePetanque request. A null item is
    /// ignored.
    /// </summary>
    public static void UpdatePetanqueProfile(XMLStructure.PetanqueProfile.PetanqueItem item)
    {
        if (item != null)
        {
            if (currentPetanqueProfile.Items.pItem.Count > 0)
            {
                XMLStructure.PetanqueProfile.PetanqueItem currentItem = currentPetanqueProfile.Items.pItem.Find(x => x.Id == item.Id);
                if (currentItem != null)
                {
                    currentItem.Purchased = item.Purchased;
                }
                else
                {
                    currentPetanqueProfile.Items.pItem.Add(item);
                }

                if (ProfileManager.offline)
                {
                    XMLManager.SaveXml<XMLStructure.PetanqueProfile>(StorageDataPath.GetInternalDataPath(), "PetanqueProfile", currentPetanqueProfile);
                }
                else
                {
                    // The payload is "itemJSON@null". The left side carries an item and the right
                    // side a tutorial step, and the unused side is the literal "null".
                    string datasToSend = string.Format("{0}@{1}", NetManager.SerializeJSON<XMLStructure.PetanqueProfile.PetanqueItem>(item), "null");

                    ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.UpdatePetanque, datasToSend);
                }
            }
            else
            {
                // With an empty list the item is added without a lookup, and the save and send
                // steps match the branch above.
                currentPetanqueProfile.Items.pItem.Add(item);

                if (ProfileManager.offline)
                {
                    XMLManager.SaveXml<XMLStructure.PetanqueProfile>(StorageDataPath.GetInternalDataPath(), "PetanqueProfile", currentPetanqueProfile);
                }
                else
                {
                    string datasToSend = string.Format("{0}@{1}", NetManager.SerializeJSON<XMLStructure.PetanqueProfile.PetanqueItem>(item), "null");
                    ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.UpdatePetanque, datasToSend);
                }
            }
            // UnlockItem does not read Purchased; it always restyles the matching button as owned.
            UnlockItem(item);
        }
    }

    /// <summary>
    /// Stores the step. Online, the payload is "null@stepJSON", the mirror of the item form.
    /// </summary>
    public static void UpdatePetanqueProfile(PetanqueTutorialManager.TutorialStep tS)
    {
        currentPetanqueProfile.PetanqueTutorialStep = tS;

        if (ProfileManager.offline)
        {
            XMLManager.SaveXml<XMLStructure.PetanqueProfile>(StorageDataPath.GetInternalDataPath(), "PetanqueProfile", currentPetanqueProfile);
        }
        else
        {
            string datasToSend = string.Format("{0}@{1}", "null", NetManager.SerializeJSON<PetanqueTutorialManager.TutorialStep>(tS));
            ((Client)NetManager.Instance).SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.UpdatePetanque, datasToSend);
        }
    }

    /// <summary>
    /// Only Ended changes anything: it re-enables the buttons, and no step disables them here.
    /// </summary>
    public static void ActivateButtonTutoEnded(PetanqueTutorialManager.TutorialStep tS)
    {
        if (tS == PetanqueTutorialManager.TutorialStep.Ended)
        {
            foreach (var button in buttonToDisableUntilTuto)
            {
                button.interactable = true;
            }
        }
    }

    public static List<XMLStructure.Petanque.IATweak> GetIATweak()
    {
        return currentPetanqueSettings.IASettings;
    }

    public static List<XMLStructure.Petanque.ShotTweak> GetShotTweak()
    {
        return currentPetanqueSettings.ShotSettings;
    }

    /// <summary>
    /// Hides the first active child at index 6 found among the IAGain parents and then stops, so
    /// one call hides at most one image.
    /// </summary>
    public static void DeactivateDailyTargetImage()
    {
        for (int i = 0; i < iagains.Count; i++)
        {
            if (iagains[i].transform.parent.GetChild(6).gameObject.activeSelf)
            {
                iagains[i].transform.parent.GetChild(6).gameObject.SetActive(false);
                break;
            }
            
        }
    }

    #region Utility
    /// <summary>
    /// The id match ignores case. Returns false when no profile is held, no entry exists, or the
    /// entry is not purchased.
    /// </summary>
    public static bool ItemPurchased(string s)
    {
        if (currentPetanqueProfile == null) return false;
        XMLStructure.PetanqueProfile.PetanqueItem item = currentPetanqueProfile.Items.pItem.Find(x => x.Id.ToLower() == s.ToLower());
        
        if (item != null)
        {
            return item.Purchased;
        }
        return false;
    }

    /// <summary>
    /// Uses the same lookup as ItemPurchased and returns default(DateTime) when there is no profile
    /// or no entry.
    /// </summary>
    public static DateTime GetItemPurchasing(string s)
    {
        if (currentPetanqueProfile == null) return default(DateTime);
        XMLStructure.PetanqueProfile.PetanqueItem item = currentPetanqueProfile.Items.pItem.Find(x => x.Id.ToLower() == s.ToLower());

        if (item != null)
        {
            return item.Date;
        }
        return default(DateTime);
    }

    /// <summary>
    /// Orders the profile items whose id contains typeItems, ignoring case. Purchased items come
    /// first, newest Date first. The rest follow in the order of soft-currency shop items by
    /// ascending price, then hard-currency ones. Shop items with no profile entry are left out.
    /// </summary>
    public static List<XMLStructure.PetanqueProfile.PetanqueItem> GetItemsSorted(string typeItems)
    {
        List<XMLStructure.PetanqueProfile.PetanqueItem> list = new List<XMLStructure.PetanqueProfile.PetanqueItem>();


        List<XMLStructure.PetanqueProfile.PetanqueItem> currentItems = new List<XMLStructure.PetanqueProfile.PetanqueItem>();

        List<XMLStructure.ShopItems.PetanqueShop.Item> items = ProfileManager.currentShop.PetanqueShopItem.Items.FindAll(x => x.Id.ToLower().Contains(typeItems.ToLower()));
        List<XMLStructure.ShopItems.PetanqueShop.Item> itemsSoft = items.FindAll(x => x.Currency.Id == XMLStructure.Currencies.TypeOfCurrency.Soft);
        List<XMLStructure.ShopItems.PetanqueShop.Item> itemsHard = items.FindAll(x => x.Currency.Id == XMLStructure.Currencies.TypeOfCurrency.Hard);


        foreach (var it in currentPetanqueProfile.Items.pItem)
        {
            if (it.Id.ToLower().Contains(typeItems.ToLower()) && it.Purchased)
            {
                currentItems.Add(it);
            }
        }
  
        if (currentItems.Count > 0)
        {
            currentItems.Sort(SortItemByDate);
        }
        if (itemsSoft.Count > 0)
        {
            itemsSoft.Sort(SortByPrice);
        }
        if (itemsHard.Count > 0)
        {
            itemsHard.Sort(SortByPrice);
        }

        // list is currentItems itself, so the reverse and the adds below change that one list.
        // Reversing the ascending date sort puts the newest first: dates A<B<C become C, B, A.
        list = currentItems;
        if (list.Count > 0)
        {
            list.Reverse();
        }

        foreach (var shopI in itemsSoft)
        {
            XMLStructure.PetanqueProfile.PetanqueItem it = currentPetanqueProfile.Items.pItem.Find(x => x.Id == shopI.Id);
            // The Contains test skips items already placed as purchased, so each profile item
            // appears once.
            if (it != null && !list.Contains(it))
            {
                list.Add(it);
            }
        }
        foreach (var shopI in itemsHard)
        {
            XMLStructure.PetanqueProfile.PetanqueItem it = currentPetanqueProfile.Items.pItem.Find(x => x.Id == shopI.Id);
            if (it != null && !list.Contains(it))
            {
                list.Add(it);
            }
        }

        return list;
    }

    public static PetanqueTutorialManager.TutorialStep GetTutorialStep()
    {
        // Returns None before any profile exists, so the tutorial launches no step.
        if (currentPetanqueProfile == null) return PetanqueTutorialManager.TutorialStep.None;
        return currentPetanqueProfile.PetanqueTutorialStep;
    }

    static int SortItemByDate(XMLStructure.PetanqueProfile.PetanqueItem i1, XMLStructure.PetanqueProfile.PetanqueItem i2)
    {
        // Sorts by ascending date, earliest first.
        return i1.Date.CompareTo(i2.Date);
    }

    static int SortByPrice(XMLStructure.ShopItems.PetanqueShop.Item x, XMLStructure.ShopItems.PetanqueShop.Item y)
    {
        return x.Currency.Amount.CompareTo(y.Currency.Amount);
    }
    #endregion

    /// <summary>
    /// Finds the button by the text after the first underscore. "Ball_11" gives "11", and the first
    /// ball object whose name contains "11" is restyled. The test is a substring match, so order in
    /// the list decides between names that both contain the text. Ids containing neither "Ball" nor
    /// "Theme" are ignored.
    /// </summary>
    static void UnlockItem(XMLStructure.PetanqueProfile.PetanqueItem item)
    {
        if (item.Id.Contains("Ball"))
        {
            string[] split = item.Id.Split('_');
            GameObject go = ballSelection.Find(x => x.name.Contains(split[1]));
            if (go != null)
            {
                Transform t = go.transform.FindChild("btn");
                if (t != null)
                {
                    // The ball button is switched off while its children change and switched back
                    // on at the end, while the theme branch restyles in place.
                    t.gameObject.SetActive(false);
                    t.GetComponent<Image>().color = new Color(29f / 255f, 165f / 255f, 242f / 255f, 1);
                    t.FindChild("price").gameObject.SetActive(false);
                    t.FindChild("icon_coin").gameObject.SetActive(false);
                    t.FindChild("lock").gameObject.SetActive(false);
                    Transform bg = t.FindChild("bg");
                    if (bg != null)
                    {
                        bg.gameObject.SetActive(false);
                    }
                    t.gameObject.SetActive(true);
                }
            }
        }
        else if (item.Id.Contains("Theme"))
        {
            string[] split = item.Id.Split('_');
            GameObject go = courseThemeLock.Find(x => x.name.Contains(split[1]));
            if (go != null)
            {
                Transform t = go.transform.FindChild("btn");
                if (t != null)
                {
                    t.GetComponent<Image>().color = Color.white;
                    t.FindChild("price").gameObject.SetActive(false);
                    t.FindChild("icon_coin").gameObject.SetActive(false);
                    t.FindChild("lock").gameObject.SetActive(false);
                    Transform bg = t.FindChild("bg");
                    if (bg != null)
                    {
                        bg.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets every ball and theme button from the profile. Owned items, or all of them under
    /// GODMODE, get the owned tint and hide price, coin, lock and the optional bg; the others show
    /// them. An object named "x_05" is checked as item "Ball_05". Theme buttons not owned keep
    /// their current color.
    /// </summary>
    void Unlock()
    {
        foreach (GameObject go in BallSelection)
        {
            bool b;
            string s = string.Format("Ball_{0}", go.name.Split('_')[1]);
            Transform t = go.transform.FindChild("btn");
            if (t != null)
            {
                if (ProfileManager.GODMODE) b = true;
                else b = ItemPurchased(s);

                if (b)
                {
                    t.GetComponent<Image>().color = new Color(29f / 255f, 165f / 255f, 242f / 255f, 1);
                    
                }
                else
                {
                    t.GetComponent<Image>().color = new Color(85f / 255f, 90f / 255f, 96 / 255f, 1);
                }
                t.FindChild("price").gameObject.SetActive(!b);
                t.FindChild("icon_coin").gameObject.SetActive(!b);
                t.FindChild("lock").gameObject.SetActive(!b);
                Transform bg = t.FindChild("bg");
                if (bg != null)
                {
                    bg.gameObject.SetActive(!b);
                }
            }
        }

        foreach (GameObject go in CourseThemeLock)
        {
            bool b;
            string s = string.Format("Theme_{0}", go.name.Split('_')[1]);
            Transform t = go.transform.FindChild("btn");
            if (t != null)
            {
                if (ProfileManager.GODMODE) b = true;
                else b = ItemPurchased(s);

                if (b)
                {
                    t.GetComponent<Image>().color = Color.white;
                }
                t.FindChild("price").gameObject.SetActive(!b);
                t.FindChild("icon_coin").gameObject.SetActive(!b);
                t.FindChild("lock").gameObject.SetActive(!b);
                Transform bg = t.FindChild("bg");
                if (bg != null)
                {
                    bg.gameObject.SetActive(!b);
                }
            }
        }
    }
}
