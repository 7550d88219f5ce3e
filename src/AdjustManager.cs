/*
 * Reports game milestones and purchases as Adjust analytics events. Each Record method first
 * checks that the MyAdjustEvents value passed in is the kind it handles. A switch then turns a
 * level number, hero ID, building, store product ID or survey bracket into a fixed event token,
 * which is sent with Adjust.trackEvent. Input with no matching case sends nothing, and only the
 * IAP branches also log an error. Unity calls Awake, which publishes Instance for other scripts,
 * and then Start, which starts the SDK from appToken and environment.
 */
using com.adjust.sdk;
using UnityEngine;
using System.Collections.Generic;

public class AdjustManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first AdjustManager whose Awake runs. Any later instance stays alive, but this
    /// keeps pointing at the first one.
    /// </summary>
    public static AdjustManager Instance;

    string appToken = "YOUR_ADJUST_APP_TOKEN";

    /// <summary>
    /// Read only in Start, together with appToken, to build the AdjustConfig. Production mode is
    /// fixed here and not switched anywhere else.
    /// </summary>
    AdjustEnvironment environment = AdjustEnvironment.Production;

    //Events name to adjust things (case sensitive)
    string lvlResult = "levelUp_";

    public string currentEventShopCategory = null;
    public int nbOfEventItems;
    public int nbOfDiscountItems;
    List<XMLStructure.ShopItems.CityBuilderShop.Item> currentEventItems;
    List<XMLStructure.ShopItems.CityBuilderShop.Item> discountedItems;

    /// <summary>
    /// Picks which branch of which Record method runs. A method given a value meant for another
    /// method does nothing at all. Void (0) matches no branch in any method.
    /// </summary>
    public enum MyAdjustEvents
    {
        Void = 0,
        LevelUp,
        TutorialComplete,
        HeroPurchase,
        EventItemPurchase,
        HCBuildPurchase,
        PackPurchaseIAP,
        AccessoryPurchaseIAP,
        HatPurchaseIAP,
        ChestPurchaseIAP,
        ToolPurchaseIAP,
        UniqueLevel,
        LancementPetanque,
        LancementRunner,
        LancementMiniGolf
    }

    /// <summary>
    /// No duplicate check beyond the null test: the first Awake to run wins, and later instances
    /// never replace it.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void Start()
    {
        Debug.Log("==================== ADJUST START ====================");

        // The log level is set on the config before Adjust.start receives it. That is the only
        // setup done here.
        AdjustConfig config = new AdjustConfig(appToken, environment);
        config.setLogLevel(AdjustLogLevel.Info);
        Adjust.start(config);
    }

    //Track les levelUp majeur
    public void RecordLevelUpEvent(MyAdjustEvents customEventType, int campingLvl = 0)
    {
        // Builds the switch key from the prefix and the level. For example, campingLvl 12 gives
        // "levelUp_12". The default 0 gives "levelUp_0", which matches no case.
        string stringLvl = lvlResult + campingLvl.ToString();

        // With any other event type, even a valid level is ignored.
        if (customEventType == MyAdjustEvents.LevelUp)
        {
            AdjustEvent e1 = null;

            // Tokens exist for each level from 5 to 15, then for every fifth level from 20 to 50.
            // Levels such as 16, 21 or 51 reach default, so nothing is sent.
            switch (stringLvl)
            {
                case "levelUp_5":
                    e1 = new AdjustEvent("gmnlz5"); break;
                case "levelUp_6":
                    e1 = new AdjustEvent("e16dy2"); break;
                case "levelUp_7":
                    e1 = new AdjustEvent("s9bhei"); break;
                case "levelUp_8":
                    e1 = new AdjustEvent("kfuof3"); break;
                case "levelUp_9":
                    e1 = new AdjustEvent("ji4xre"); break;
                case "levelUp_10":
                    e1 = new AdjustEvent("xe78s3"); break;
                case "levelUp_11":
                    e1 = new AdjustEvent("r5406s"); break;
                case "levelUp_12":
                    e1 = new AdjustEvent("gcku80"); break;
                case "levelUp_13":
                    e1 = new AdjustEvent("w5lfjw"); break;
                case "levelUp_14":
                    e1 = new AdjustEvent("xl27ro"); break;
                case "levelUp_15":
                    e1 = new AdjustEvent("9kn4cz"); break;
                case "levelUp_20":
                    e1 = new AdjustEvent("i7y1ql"); break;
                case "levelUp_25":
                    e1 = new AdjustEvent("x7030u"); break;
                case "levelUp_30":
                    e1 = new AdjustEvent("qn6ejz"); break;
                case "levelUp_35":
                    e1 = new AdjustEvent("qmitu0"); break;
                case "levelUp_40":
                    e1 = new AdjustEvent("47fgab"); break;
                case "levelUp_45":
                    e1 = new AdjustEvent("jvk6g5"); break;
                case "levelUp_50":
                    e1 = new AdjustEvent("qm0hxu"); break;
                default:
                    e1 = null; break;
            }
            // e1 is still null when no case matched, so unmatched input never reaches trackEvent.
            // The same guard ends every Record method.
            if (e1 != null)
            {
                Adjust.trackEvent(e1);
            }
        }
    }

    /// <summary>
    /// Only hero_3, hero_4 and hero_5 send events. A null heroID (the default) or any other ID goes
    /// to default, because a C# string switch routes null there instead of throwing.
    /// </summary>
    public void RecordHeroBuyEvent(MyAdjustEvents customEventType, string heroID = null)
    {
        if (customEventType == MyAdjustEvents.HeroPurchase)
        {
            AdjustEvent e1 = null;

            switch (heroID)
            {
                case "hero_3":
                    e1 = new AdjustEvent("tkrkcb"); break;
                case "hero_4":
                    e1 = new AdjustEvent("db716l"); break;
                case "hero_5":
                    e1 = new AdjustEvent("p825fx"); break;

                default:
                    e1 = null; break;
            }
            if (e1 != null)
            {
                Adjust.trackEvent(e1);
            }
        }
    }

    /// <summary>
    /// Only two buildings send events: a House named "tipi" and a Special named "quest_tower". Deco
    /// and Path always send nothing, and so does any other name under House or Special.
    /// </summary>
    public void RecordHCBuildBuyEvent(MyAdjustEvents customEventType, XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding buildingType = 0, string buildingName = null)
    {
        if (customEventType == MyAdjustEvents.HCBuildPurchase)
        {
            AdjustEvent e1 = null;

            switch (buildingType)
            {
                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House:

                    // Static string.Equals is an ordinal, case-sensitive comparison and returns
                    // false for a null name, so the null default never matches. The break inside
                    // each branch leaves the switch.
                    if (string.Equals(buildingName, "tipi")) //Maison speciale quest
                    {
                        e1 = new AdjustEvent("um5d4j"); break;
                    }
                    else
                    {
                        e1 = null; break;
                    }

                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco:
                    e1 = null; break;

                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Special:

                    if (string.Equals(buildingName, "quest_tower")) //Tour de surveillance speciale quest
                    {
                        e1 = new AdjustEvent("3gbry3"); break;
                    }
                    else
                    {
                        e1 = null; break;
                    }

                case XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path:
                    e1 = null; break;

                default:
                    e1 = null; break;
            }
            if (e1 != null)
            {
                Adjust.trackEvent(e1);
            }
        }
    }

    /// <summary>
    /// The purchaseID is logged on every call, before any type check. Four separate if blocks
    /// handle packs, hats, chests and tools. AccessoryPurchaseIAP and every non-IAP type match none
    /// of them and send nothing beyond that log.
    /// </summary>
    public void RecordIAPEvent(MyAdjustEvents customEventType, string purchaseID)
    {
        Debug.Log("=============== ! ADJUST IAP ! =============== New purchase >>> " + purchaseID);

        if (customEventType == MyAdjustEvents.PackPurchaseIAP)
        {
            AdjustEvent e1 = null;

            // Pack events also carry a price in EUR and a fixed transaction ID per pack. For
            // example, "pack_hc_m_550" sends its token with 9.99 EUR and "antidoublon_pack_M". The
            // two welcome packs share the XXS and S prices but keep their own tokens.
            switch (purchaseID)
            {
                case "welcome_pack_tipi":
                    e1 = new AdjustEvent("8kvt6u");
                    // The revenue and transaction ID are set on the event object before it is
                    // passed to trackEvent.
                    e1.setRevenue(2.29, "EUR");
                    e1.setTransactionId("antidoublon_pack_specialEaster");
                    break;
                case "welcome_pack_questTower":
                    e1 = new AdjustEvent("uh46y5");
                    e1.setRevenue(5.49, "EUR");
                    e1.setTransactionId("antidoublon_pack_questTower");
                    break;

                case "pack_hc_xxs_50":
                    e1 = new AdjustEvent("e6bzxs");
                    e1.setRevenue(2.29, "EUR");
                    e1.setTransactionId("antidoublon_pack_XXS");
                    break;

                case "pack_hc_s_250":
                    e1 = new AdjustEvent("l05hl5");
                    e1.setRevenue(5.49, "EUR");
                    e1.setTransactionId("antidoublon_pack_S");
                    break;

                case "pack_hc_m_550":
                    e1 = new AdjustEvent("19oy1w");
                    e1.setRevenue(9.99, "EUR");
                    e1.setTransactionId("antidoublon_pack_M");
                    break;

                case "pack_hc_l_1500":
                    e1 = new AdjustEvent("yd4m3u");
                    e1.setRevenue(19.99, "EUR");
                    e1.setTransactionId("antidoublon_pack_L");
                    break;

                case "pack_hc_xl_5000":
                    e1 = new AdjustEvent("2jxdhv");
                    e1.setRevenue(49.99, "EUR");
                    e1.setTransactionId("antidoublon_pack_XL");
                    break;

                case "pack_hc_xxl_12500":
                    e1 = new AdjustEvent("89jnn5");
                    e1.setRevenue(99.99, "EUR");
                    e1.setTransactionId("antidoublon_pack_XXL");
                    break;

                default:
                    // An unknown pack ID is only reported as an error log. A new store pack is
                    // counted only once it has a case here.
                    Debug.LogError("!!! IAP PACK NAME NOT TRACKED (" + purchaseID + ") !!! (Adjust Manager)");
                    e1 = null; break;
            }
            if (e1 != null)
            {
                Adjust.trackEvent(e1);
            }
        }

        if (customEventType == MyAdjustEvents.HatPurchaseIAP)
        {
            AdjustEvent e1 = null;

            // Each hat ID maps to its own token, with no revenue attached. hat_21 has no case, so
            // it takes the error branch like any unknown ID.
            switch (purchaseID)
            {
                case "hat_02":
                    e1 = new AdjustEvent("czrsro"); break;
                case "hat_03":
                    e1 = new AdjustEvent("qnuydg"); break;
                case "hat_04":
                    e1 = new AdjustEvent("gmna0d"); break;
                case "hat_05":
                    e1 = new AdjustEvent("x86u20"); break;
                case "hat_06":
                    e1 = new AdjustEvent("c7crbu"); break;
                case "hat_07":
                    e1 = new AdjustEvent("oh4uu2"); break;
                case "hat_08":
                    e1 = new AdjustEvent("z961hj"); break;
                case "hat_09":
                    e1 = new AdjustEvent("ijzstc"); break;
                case "hat_10":
                    e1 = new AdjustEvent("pyefgg"); break;
                case "hat_11":
                    e1 = new AdjustEvent("1uyxbe"); break;
                case "hat_12":
                    e1 = new AdjustEvent("m84ik1"); break;
                case "hat_13":
                    e1 = new AdjustEvent("izjw3g"); break;
                case "hat_14":
                    e1 = new AdjustEvent("1dvnt7"); break;
                case "hat_15":
                    e1 = new AdjustEvent("47j2v5"); break;
                case "hat_16":
                    e1 = new AdjustEvent("906a78"); break;
                case "hat_17":
                    e1 = new AdjustEvent("xmk7bb"); break;
                case "hat_18":
                    e1 = new AdjustEvent("2it3xp"); break;
                case "hat_19":
                    e1 = new AdjustEvent("72eufm"); break;
                case "hat_20":
                    e1 = new AdjustEvent("9s2eb6"); break;
                case "hat_22":
                    e1 = new AdjustEvent("leccx2"); break;
                case "hat_23":
                    e1 = new AdjustEvent("ljwqv0"); break;
                case "hat_24":
                    e1 = new AdjustEvent("48393o"); break;
                case "hat_25":
                    e1 = new AdjustEvent("6s79bb"); break;
                case "hat_26":
                    e1 = new AdjustEvent("xqbupo"); break;
                case "hat_27":
                    e1 = new AdjustEvent("kalw8u"); break;
                case "hat_28":
                    e1 = new AdjustEvent("nnsipd"); break;
                case "hat_29":
                    e1 = new AdjustEvent("kfv60u"); break;

                default:
                    // The error message names the product family, so a missing hat can be told
                    // apart from a missing chest or tool in the log.
                    Debug.LogError("!!! IAP HAT NAME NOT TRACKED (" + purchaseID + ") !!! (Adjust Manager)");
                    e1 = null; break;
            }
            if (e1 != null)
            {
                Adjust.trackEvent(e1);
            }
        }

        if (customEventType == MyAdjustEvents.ChestPurchaseIAP)
        {
            AdjustEvent e1 = null;

            // Chests and tools use the same nine suffixes: 02, 04, 08, 11, 19, 22, 23, 24 and 29.
            // Each family still has its own tokens.
            switch (purchaseID)
            {
                case "chest_02":
                    e1 = new AdjustEvent("h6nnds"); break;
                case "chest_04":
                    e1 = new AdjustEvent("8j9ath"); break;
                case "chest_08":
                    e1 = new AdjustEvent("vdkb3z"); break;
                case "chest_11":
                    e1 = new AdjustEvent("4axvai"); break;
                case "chest_19":
                    e1 = new AdjustEvent("xevkbf"); break;
                case "chest_22":
                    e1 = new AdjustEvent("zdervi"); break;
                case "chest_23":
                    e1 = new AdjustEvent("ttml7x"); break;
                case "chest_24":
                    e1 = new AdjustEvent("gd0dyf"); break;
                case "chest_29":
                    e1 = new AdjustEvent("w5mej1"); break;

                default:
                    Debug.LogError("!!! IAP CHEST NAME NOT TRACKED (" + purchaseID + ") !!! (Adjust Manager)");
                    e1 = null; break;
            }
            if (e1 != null)
            {
                Adjust.trackEvent(e1);
            }
        }

        if (customEventType == MyAdjustEvents.ToolPurchaseIAP)
        {
            AdjustEvent e1 = null;

            // Same structure as the chest switch: one token per tool ID, no revenue, and an error
            // log for anything else.
            switch (purchaseID)
            {
                case "tool_02":
                    e1 = new AdjustEvent("2hqdoy"); break;
                case "tool_04":
                    e1 = new AdjustEvent("u0ly7a"); break;
                case "tool_08":
                    e1 = new AdjustEvent("kffsd6"); break;
                case "tool_11":
                    e1 = new AdjustEvent("wu40xd"); break;
                case "tool_19":
                    e1 = new AdjustEvent("amo2xb"); break;
                case "tool_22":
                    e1 = new AdjustEvent("ukfwx4"); break;
                case "tool_23":
                    e1 = new AdjustEvent("i8brck"); break;
                case "tool_24":
                    e1 = new AdjustEvent("i8bcjf"); break;
                case "tool_29":
                    e1 = new AdjustEvent("oqqywe"); break;

                default:
                    Debug.LogError("!!! IAP TOOL NAME NOT TRACKED (" + purchaseID + ") !!! (Adjust Manager)");
                    e1 = null; break;
            }
            if (e1 != null)
            {
                Adjust.trackEvent(e1);
            }
        }
    }

    /// <summary>
    /// Only the exact brackets 10, 20, 30, 40 and 50 send an event. Any other value, such as 15,
    /// does nothing and leaves PlayerPrefs untouched.
    /// </summary>
    public void RecordUniqueLevelEvent(MyAdjustEvents customEventType, int bracketLvl) //At level 10 / 20 / 30 / 40 / 50 for survey
    {
        if (customEventType == MyAdjustEvents.UniqueLevel)
        {
            AdjustEvent e1 = null;

            switch (bracketLvl)
            {
                case 10:
                    // Every matching bracket writes 1 to the same PlayerPrefs key. The flag
                    // therefore records that some bracket was reached, not which one, and nothing
                    // in this class reads it.
                    PlayerPrefs.SetInt("easterLevelSurveyA", 1);
                    e1 = new AdjustEvent("ic1you"); break;
                case 20:
                    PlayerPrefs.SetInt("easterLevelSurveyA", 1);
                    e1 = new AdjustEvent("m9edf4"); break;
                case 30:
                    PlayerPrefs.SetInt("easterLevelSurveyA", 1);
                    e1 = new AdjustEvent("nzm0ph"); break;
                case 40:
                    PlayerPrefs.SetInt("easterLevelSurveyA", 1);
                    e1 = new AdjustEvent("ldnvmn"); break;
                case 50:
                    PlayerPrefs.SetInt("easterLevelSurveyA", 1);
                    e1 = new AdjustEvent("9jvapq"); break;

                default:
                    e1 = null; break;
            }
            if (e1 != null)
            {
                Adjust.trackEvent(e1);
            }
        }
    }

    /// <summary>
    /// Unlike the other methods, this one switches on the event type itself. TutorialComplete and
    /// the three Lancement launch types each map to one token.
    /// </summary>
    public void RecordGameplayEvent(MyAdjustEvents customEventType) /** LAUNCH GAME / TUTORIAL COMPLETE **/
    {
        AdjustEvent e1 = null;

        // There is no default case, so every other enum value leaves e1 null and nothing is sent.
        switch (customEventType)
        {
            case MyAdjustEvents.TutorialComplete:
                e1 = new AdjustEvent("m2ilzy"); break;
            case MyAdjustEvents.LancementPetanque:
                e1 = new AdjustEvent("hhtivm"); break;
            case MyAdjustEvents.LancementRunner:
                e1 = new AdjustEvent("snkqru"); break;
            case MyAdjustEvents.LancementMiniGolf:
                e1 = new AdjustEvent("q3rojl"); break;
        }
        if (e1 != null)
        {
            Adjust.trackEvent(e1);
        }
    }
}
