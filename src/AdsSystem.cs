/*
 * Runs rewarded video ads and an energy top-up popup. For the city builder, openAdsSelection
 * derives reward ceilings from the camping level and shows two of three reward buttons by step.
 * ShowAd then plays a video whose Finished callback calls DetermineRewardAds to roll an amount and
 * advance the saved step, writes that amount into rewardPrice, and has GiveRewardAds parse the
 * text back and credit the currency. For the runner, mini golf and petanque profiles,
 * Init_MG_Popup prices the top-up and gates the ad button, and the R, M and P callbacks grant 4
 * energy and bump that profile's counter. openAdsSelection must run before a city-builder reward
 * is rolled, since it sets currentStep, resultSoft and resultSmiley.
 */
using static XMLStructure.Currencies;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System;
using UnityEngine.Advertisements;

public class AdsSystem : MonoBehaviour
{

    /// <summary>
    /// Step index copied from the saved CurrentStepAds in openAdsSelection. DetermineRewardAds
    /// advances the save but not this field, so the sprite choice and GiveRewardAds that follow
    /// still use the step the reward was rolled for.
    /// </summary>
    public int currentStep;
    public GameObject rewardPopUp;
    public Text rewardPrice;

    public GameObject selectAdsPoPup;
    public Text rewardMaxGold;
    public Text rewardMaxSmiley;
    public Text rewardMaxHard;

    public GameObject adsSC;
    public GameObject adsSmiley;
    public GameObject adsHC;
    /// <summary>
    /// Becomes true once Update has seen a processed save in the city scene; until then Update
    /// retries every frame.
    /// </summary>
    public bool init = false;
    public Text compteur;
    public SetCurrencyScrollBar energyCount;
    /// <summary>
    /// Half of the soft and smiley ceilings shown to the player, set in openAdsSelection and used
    /// as the lower bounds of the rolls; resultHard holds the last hard roll.
    /// </summary>
    private int resultSoft;
    private int resultSmiley;
    private int resultHard;

    public Text MG_HC;
    public Button Ads_Btn_MG;

    public string iosGameId = "YOUR_IOS_GAME_ID";
    public string androidGameId = "YOUR_ANDROID_GAME_ID";
    /// <summary>
    /// Passed to Advertisement.Initialize in Start.
    /// </summary>
    public bool enableTestMode = true;


    /// <summary>
    /// Prices the top-up as the energy still missing to reach 30, then enables the buy and ad
    /// buttons. BuyErnergy reads the price back from MG_HC.text, so this must run first.
    /// </summary>
    public void Init_MG_Popup()
    {
        // Example: 22 energy gives a price of 8; at 30 or more energy the price is 0 or negative.
        MG_HC.text = (30 - ProfileManager.GetCurrencyAmount(XMLStructure.Currencies.TypeOfCurrency.Energy)
            .Value).ToString();

        // Disabled when the player cannot afford the price or already has 30 or more energy (price 0 or below).
        if (ProfileManager.GetCurrencyAmount(XMLStructure.Currencies.TypeOfCurrency.Hard).Value < Int32.Parse(MG_HC.text) || Int32.Parse(MG_HC.text) <= 0)
        {
            MG_HC.transform.parent.GetComponent<Button>().interactable = false;
        }
        else
        {
            MG_HC.transform.parent.GetComponent<Button>().interactable = true;
        }
        // Only the first non-null profile among runner, mini golf and petanque is checked; when
        // none is set, Ads_Btn_MG keeps its previous state.
        if (RunnerProfileManager.currentRunnerProfile != null)
        {
            // The R, M and P callbacks raise this count after a finished ad, so any count above
            // zero disables the ad button.
            if (RunnerProfileManager.currentRunnerProfile.CurrentStepAdsRunner > 0)
            {
                Ads_Btn_MG.interactable = false;
            }
            else
            {
                // The ad grants 4 energy, so it is offered only when at least 4 are missing; 27
                // energy gives a price of 3 and disables it.
                if (Int32.Parse(MG_HC.text) < 4)
                {
                    Ads_Btn_MG.interactable = false;

                }
                else
                {
                    Ads_Btn_MG.interactable = true;
                }
            }
        }
        else if (MiniGolfProfileManager.currentMiniGolfProfile != null)
        {
            if(MiniGolfProfileManager.currentMiniGolfProfile.CurrentStepAdsGolf > 0)
            {
                Ads_Btn_MG.interactable = false;
            }
            else
            {
                if (Int32.Parse(MG_HC.text) < 4)
                {
                    Ads_Btn_MG.interactable = false;

                }
                else
                {
                    Ads_Btn_MG.interactable = true;
                }
            }
        }
        else if (PetanqueProfileManager.currentPetanqueProfile != null)
        {
            if (PetanqueProfileManager.currentPetanqueProfile.CurrentStepAdsPetanque > 0)
            {
                Ads_Btn_MG.interactable = false;
            }
            else
            {
                if (Int32.Parse(MG_HC.text) < 4)
                {
                    Ads_Btn_MG.interactable = false;

                }
                else
                {
                    Ads_Btn_MG.interactable = true;
                }
            }
        }

    }
    /// <summary>
    /// Credits the missing energy and debits the same amount of hard currency, both parsed from
    /// MG_HC.text, then exports currencies and closes the popup. With 22 energy and a price of 8,
    /// energy becomes 30 and hard drops by 8.
    /// </summary>
    public void BuyErnergy()
    {
        ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Energy, Int32.Parse(MG_HC.text));
        ProfileManager.DebitCurrency(XMLStructure.Currencies.TypeOfCurrency.Hard, Int32.Parse(MG_HC.text));
        ProfileManager.ExportCurrencies();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Computes the soft and smiley reward ranges from the camping level, refreshes the labels and
    /// counter, and picks which reward buttons to show for the current step.
    /// </summary>
    public void openAdsSelection()
    {

        // calcul reward max soft
        float baseCurrency = (CityBuilderProfileManager.playerSave.player.levelCamping + 1) * (CityBuilderProfileManager.playerSave.player.levelCamping + 1);
        resultSoft = Mathf.CeilToInt(baseCurrency / 10.0f);
        resultSoft *= 10;
        resultSoft /= 2;

        // calcul reward max smiley
        float baseCurrencysmiley = CityBuilderProfileManager.playerSave.player.levelCamping * CityBuilderProfileManager.playerSave.player.levelCamping + CityBuilderProfileManager.playerSave.player.levelCamping;
        resultSmiley = Mathf.CeilToInt(baseCurrencysmiley / 10.0f);
        resultSmiley *= 10;
        resultSmiley /= 2;

        // Doubling restores the multiple of 10, because the halved value is always a multiple of
        // 5; level 4 therefore shows 30 and 20.
        rewardMaxGold.text = Localization.Instance.GetLabel("ads_best_reward") + (resultSoft * 2).ToString();
        rewardMaxSmiley.text = Localization.Instance.GetLabel("ads_best_reward") + (resultSmiley * 2).ToString();
        currentStep = CityBuilderProfileManager.playerSave.player.CurrentStepAds;

        // A step of 0 shows 0/9, and any other step shows one more than itself, so step 3 shows
        // 4/9.
        compteur.text = (CityBuilderProfileManager.playerSave.player.CurrentStepAds + ((CityBuilderProfileManager.playerSave.player.CurrentStepAds == 0) ? 0 : 1)).ToString() + "/9";
        // Hides the popup at 9 or more steps; the rest of this method still runs.
        if (CityBuilderProfileManager.playerSave.player.CurrentStepAds >= 9)
        {
            gameObject.SetActive(false);
        }
        /* reward hard */
        rewardMaxHard.text = Localization.Instance.GetLabel("ads_best_reward") + "5";

        // Each step hides one button in a repeating pattern of three: soft at 0, 3 and 6, smiley
        // at 1, 4 and 7, hard at 2, 5 and 8. Any other value shows all three.
        switch (currentStep)
        {
            case 0:
                adsSC.SetActive(false);
                adsSmiley.SetActive(true);
                adsHC.SetActive(true);
                break;
            case 1:
                adsSC.SetActive(true);
                adsSmiley.SetActive(false);
                adsHC.SetActive(true);
                break;
            case 2:
                adsSC.SetActive(true);
                adsSmiley.SetActive(true);
                adsHC.SetActive(false);
                break;
            case 3:
                adsSC.SetActive(false);
                adsSmiley.SetActive(true);
                adsHC.SetActive(true);
                break;
            case 4:
                adsSC.SetActive(true);
                adsSmiley.SetActive(false);
                adsHC.SetActive(true);
                break;
            case 5:
                adsSC.SetActive(true);
                adsSmiley.SetActive(true);
                adsHC.SetActive(false);
                break;
            case 6:
                adsSC.SetActive(false);
                adsSmiley.SetActive(true);
                adsHC.SetActive(true);
                break;
            case 7:
                adsSC.SetActive(true);
                adsSmiley.SetActive(false);
                adsHC.SetActive(true);
                break;
            case 8:
                adsSC.SetActive(true);
                adsSmiley.SetActive(true);
                adsHC.SetActive(false);
                break;

            default:
                adsSC.SetActive(true);
                adsSmiley.SetActive(true);
                adsHC.SetActive(true);
                break;
        }

    }
    /// <summary>
    /// Credits the amount shown in rewardPrice, so it must follow DetermineRewardAds writing that
    /// text. The currency follows currentStep in groups of three: soft at 0, 3 and 6, smiley at 1,
    /// 4 and 7, hard at 2, 5 and 8.
    /// </summary>
    public void GiveRewardAds()
    {
        // Int32.Parse throws on non-numeric text, and it runs before the null check, so the label
        // must hold an integer even when no save is loaded.
        int nb = Int32.Parse(rewardPrice.text);

        if (CityBuilderProfileManager.playerSave == null)
        {
            Debug.LogError("GiveRewardAds error: playerSave == null");
            return;
        }
        // A step outside 0 to 8 credits nothing, but currencies are still exported.
        switch (currentStep)
        {
            case 0:
                ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Soft, nb);
                break;
            case 1:
                ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Smiley, nb);
                break;
            case 2:
                ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Hard, nb);
                break;

            case 3:

                ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Soft, nb);

                break;
            case 4:
    
                ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Smiley, nb);
                break;
            case 5:
           
                ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Hard, nb);
                
                break;
            case 6:

                ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Soft, nb);

                break;
            case 7:

                ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Smiley, nb);
                break;
            case 8:

                ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Hard, nb);

                break;

        }
        ProfileManager.ExportCurrencies();
    }
    /// <summary>
    /// Rolls the reward for currentStep, advances the saved step, syncs it and refreshes the
    /// counter. Returns -1 without advancing when no save is loaded.
    /// </summary>
    public int DetermineRewardAds()
    {


        int resultFinal = 0;
        if (CityBuilderProfileManager.playerSave == null)
        {
            return -1;
        }
        // For steps outside 0 to 8, resultFinal stays 0 but the step still advances.
        switch (currentStep)
        {
            case 0:
                // Integer Random.Range excludes its upper bound, so the +1 makes the ceiling
                // reachable; a resultSoft of 15 yields 15 to 30.
                resultFinal = UnityEngine.Random.Range(resultSoft, resultSoft * 2 + 1);
                break;
            case 1:
                resultFinal = UnityEngine.Random.Range(resultSmiley, resultSmiley * 2 + 1);
                break;
            case 2:
                
                // A roll from 1 to 100 maps to 1 hard for 1 to 35, 2 for 36 to 80, 3 for 81 to 90,
                // 4 for 91 to 95 and 5 for 96 to 100, which is 35, 45, 10, 5 and 5 percent.
                int rateur = UnityEngine.Random.Range(1, 101);
                resultFinal = 0;
                if (rateur <= 35)
                {
                    resultHard = 1;
                }
                else if (rateur <= 80)
                {
                    resultHard = 2;
                }
                else if (rateur <= 90)
                {
                    resultHard = 3;
                }
                else if (rateur <= 95)
                {
                    resultHard = 4;
                }
                else if (rateur <= 100)
                {
                    resultHard = 5;
                }
                resultFinal = resultHard;
                break;

            case 3:
                resultFinal = UnityEngine.Random.Range(resultSoft, resultSoft * 2 + 1);
                break;
            case 4:
                resultFinal = UnityEngine.Random.Range(resultSmiley, resultSmiley * 2 + 1);
                break;
            case 5:

                // Same table as step 2; rateur reuses the variable declared in that case, because
                // all sections of a C# switch share one scope.
                rateur = UnityEngine.Random.Range(1, 101);
                resultFinal = 0;
                if (rateur <= 35)
                {
                    resultHard = 1;
                }
                else if (rateur <= 80)
                {
                    resultHard = 2;
                }
                else if (rateur <= 90)
                {
                    resultHard = 3;
                }
                else if (rateur <= 95)
                {
                    resultHard = 4;
                }
                else if (rateur <= 100)
                {
                    resultHard = 5;
                }
                resultFinal = resultHard;
                break;
            case 6:
                resultFinal = UnityEngine.Random.Range(resultSoft, resultSoft * 2 + 1);
                break;
            case 7:
                resultFinal = UnityEngine.Random.Range(resultSmiley, resultSmiley * 2 + 1);
                break;
            case 8:

                rateur = UnityEngine.Random.Range(1, 101);
                resultFinal = 0;
                if (rateur <= 35)
                {
                    resultHard = 1;
                }
                else if (rateur <= 80)
                {
                    resultHard = 2;
                }
                else if (rateur <= 90)
                {
                    resultHard = 3;
                }
                else if (rateur <= 95)
                {
                    resultHard = 4;
                }
                else if (rateur <= 100)
                {
                    resultHard = 5;
                }
                resultFinal = resultHard;
                break;

        }
        // Incremented after the roll, while currentStep is left unchanged.
        CityBuilderProfileManager.playerSave.player.CurrentStepAds += 1;
        if (!ProfileManager.offline)
        {
            // Online, the server receives the new step with the @c suffix; the R, M and P
            // callbacks send their own counters with @r, @m and @p.
            NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.StepAds, CityBuilderProfileManager.playerSave.player.CurrentStepAds.ToString() + "@c");
        }
        else
        {
            // Offline, only today's date is written to the save's DailyAds here.
            CityBuilderProfileManager.playerSave.player.DailyAds = DateTime.Today;
        }

        // Unlike openAdsSelection, the raw step is shown here, so after the first ad the label
        // reads 1/9.
        compteur.text = CityBuilderProfileManager.playerSave.player.CurrentStepAds + "/9";

        // The ninth ad hides the popup right after its reward is rolled.
        if (CityBuilderProfileManager.playerSave.player.CurrentStepAds >= 9)
        {
            gameObject.SetActive(false);
        }

        return resultFinal;


    }

    /// <summary>
    /// Waits for a loaded and processed save in the city scene, then sets the counter and hides the
    /// popup at 9 or more steps. init only turns true in that scene, so elsewhere the check repeats
    /// every frame.
    /// </summary>
    public void Update()
    {
        if (!init) {
            if (CityBuilderProfileManager.playerSave != null && CityBuilderProfileManager.playerSave.player != null && CityBuilderProfileManager.SaveHasBeenProcessed)
            {
                if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "city")
                {
                    if(compteur != null)
                        compteur.text = CityBuilderProfileManager.playerSave.player.CurrentStepAds + "/9";
                    init = true;
                    if (CityBuilderProfileManager.playerSave.player.CurrentStepAds >= 9)
                    {
                        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "city")
                        {
                            gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }
        /// <summary>
        /// Initializes Unity Ads with androidGameId and enableTestMode. An empty id only logs an
        /// error and an unsupported platform only logs a warning, and in both cases ads stay
        /// uninitialized.
        /// </summary>
        void Start()
    {

        string gameId = null;

        gameId = androidGameId;


        if (string.IsNullOrEmpty(gameId))
        {
            Debug.LogError("Failed to initialize Unity Game ID is null or empty.");
        }
        else if (!Advertisement.isSupported)
        {
            Debug.LogWarning("Unable to initialize Unity Ads. Platform not supported.");
        }
        else
        {
            Advertisement.Initialize(gameId, enableTestMode);
        }

    }

    /// <summary>
    /// Plays the "video" placement with the mini golf callback; when no ad is ready, nothing is
    /// shown and no callback runs. ShowAdR, ShowAdP and ShowAd differ only in the callback they
    /// pass.
    /// </summary>
    public void ShowAdM(string zone)
    {
        if (Advertisement.IsReady())
        {
            ShowOptions options = new ShowOptions { resultCallback = AdCallbackhandlerM };
            Advertisement.Show("video", options);
        }

        Debug.Log(" id du tel ///////// : " + SystemInfo.deviceUniqueIdentifier);

    }
    public void ShowAdR(string zone)
    {
        if (Advertisement.IsReady())
        {
            ShowOptions options = new ShowOptions { resultCallback = AdCallbackhandlerR };
            Advertisement.Show("video", options);
        }

        Debug.Log(" id du tel ///////// : " + SystemInfo.deviceUniqueIdentifier);


    }
    public void ShowAdP(string zone)
    {
        if (Advertisement.IsReady())
        {
            ShowOptions options = new ShowOptions { resultCallback = AdCallbackhandlerP };
            Advertisement.Show("video", options);
        }

        Debug.Log(" id du tel ///////// : " + SystemInfo.deviceUniqueIdentifier);


    }
    public void ShowAd(string zone)
    {
        if (Advertisement.IsReady())
        {
            ShowOptions options = new ShowOptions { resultCallback = AdCallbackhandler };
            Advertisement.Show("video", options);
        }

        Debug.Log(" id du tel ///////// : " + SystemInfo.deviceUniqueIdentifier);

    }

    /// <summary>
    /// On Finished, swaps the selection popup for the reward popup, rolls the reward into
    /// rewardPrice, sets its icon and credits it. Skipped or failed ads only log, so no reward is
    /// given and the step does not advance.
    /// </summary>
    private void AdCallbackhandler(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                selectAdsPoPup.SetActive(false);
                rewardPopUp.SetActive(true);
                rewardPrice.text = DetermineRewardAds().ToString();
                // Uses currentStep from before the roll, so the icon matches the currency
                // GiveRewardAds credits: sprite 0 for soft steps, 3 for smiley, 1 for hard.
                switch (currentStep)
                {
                    case 0:
                        rewardPrice.transform.GetChild(0).GetComponent<Image>().sprite = ProfileManager.GetCoinSprite(0);
                        break;
                    case 1:
                        rewardPrice.transform.GetChild(0).GetComponent<Image>().sprite = ProfileManager.GetCoinSprite(3);
                        break;
                    case 2:

                        rewardPrice.transform.GetChild(0).GetComponent<Image>().sprite = ProfileManager.GetCoinSprite(1);

                        break;
                    case 3:
                        rewardPrice.transform.GetChild(0).GetComponent<Image>().sprite = ProfileManager.GetCoinSprite(0);
                        break;
                    case 4:
                        rewardPrice.transform.GetChild(0).GetComponent<Image>().sprite = ProfileManager.GetCoinSprite(3);
                        break;
                    case 5:

                        rewardPrice.transform.GetChild(0).GetComponent<Image>().sprite = ProfileManager.GetCoinSprite(1);


                        break;
                    case 6:
                        rewardPrice.transform.GetChild(0).GetComponent<Image>().sprite = ProfileManager.GetCoinSprite(0);
                        break;
                    case 7:
                        rewardPrice.transform.GetChild(0).GetComponent<Image>().sprite = ProfileManager.GetCoinSprite(3);
                        break;
                    case 8:

                        rewardPrice.transform.GetChild(0).GetComponent<Image>().sprite = ProfileManager.GetCoinSprite(1);

                        break;
                }
                rewardPrice.gameObject.SetActive(true);
                // Must come after rewardPrice.text is set, since it parses that label.
                GiveRewardAds();
                Debug.Log("terminé");
                break;
            case ShowResult.Skipped:
                Debug.Log("sauté");
                break;
            case ShowResult.Failed:
                Debug.Log("putain");
                break;

        }
    }
    /// <summary>
    /// For the runner profile, a finished ad raises CurrentStepAdsRunner, stamps today's date,
    /// saves the profile XML and grants 4 energy. currentRunnerProfile must be non-null when an ad
    /// finishes.
    /// </summary>
    private void AdCallbackhandlerR(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                RunnerProfileManager.currentRunnerProfile.CurrentStepAdsRunner = RunnerProfileManager.currentRunnerProfile.CurrentStepAdsRunner + 1;
                RunnerProfileManager.currentRunnerProfile.AdsTimestamp = DateTime.Today;
                XMLManager.SaveXml<XMLStructure.RunnerProfile>(StorageDataPath.GetInternalDataPath(), "RunnerProfile", RunnerProfileManager.currentRunnerProfile);
                ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Energy, 4);
                // Online, the step goes to the server and currencies are not exported here;
                // offline, they are exported locally.
                if (!ProfileManager.offline)
                {
                    NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.StepAds, RunnerProfileManager.currentRunnerProfile.CurrentStepAdsRunner.ToString() + "@r");
                }
                else
                {
                    ProfileManager.ExportCurrencies();
                }
                // Closes the popup, then refreshes the energy label if one is linked.
                gameObject.SetActive(false);
                if (energyCount != null)
                {
                    energyCount.RefreshLabel();
                }

                Debug.Log("terminé");
                break;
            case ShowResult.Skipped:
                Debug.Log("sauté");
                break;
            case ShowResult.Failed:
                Debug.Log("putain");
                break;

        }

    }
    /// <summary>
    /// Same flow as the runner callback, applied to the petanque profile and its counter.
    /// </summary>
    private void AdCallbackhandlerP(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                PetanqueProfileManager.currentPetanqueProfile.CurrentStepAdsPetanque = PetanqueProfileManager.currentPetanqueProfile.CurrentStepAdsPetanque + 1;
                PetanqueProfileManager.currentPetanqueProfile.AdsTimestamp = DateTime.Today;
                XMLManager.SaveXml<XMLStructure.PetanqueProfile>(StorageDataPath.GetInternalDataPath(), "PetanqueProfile", PetanqueProfileManager.currentPetanqueProfile);
                ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Energy, 4);
                if (!ProfileManager.offline)
                {
                    NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.StepAds, PetanqueProfileManager.currentPetanqueProfile.CurrentStepAdsPetanque.ToString() + "@p");
                }
                else
                {
                    ProfileManager.ExportCurrencies();
                }
                gameObject.SetActive(false);
                if (energyCount != null)
                {
                    energyCount.RefreshLabel();
                }

                Debug.Log("terminé");
                break;
            case ShowResult.Skipped:
                Debug.Log("sauté");
                break;
            case ShowResult.Failed:
                Debug.Log("putain");
                break;

        }

    }
    /// <summary>
    /// Same flow as the runner callback, applied to the mini golf profile and its counter.
    /// </summary>
    private void AdCallbackhandlerM(ShowResult result)
    {

        switch (result)
        {
            case ShowResult.Finished:
                MiniGolfProfileManager.currentMiniGolfProfile.CurrentStepAdsGolf = MiniGolfProfileManager.currentMiniGolfProfile.CurrentStepAdsGolf + 1;
                MiniGolfProfileManager.currentMiniGolfProfile.AdsTimestamp = DateTime.Today;
                XMLManager.SaveXml<XMLStructure.MiniGolfProfile>(StorageDataPath.GetInternalDataPath(), "MiniGolfProfile", MiniGolfProfileManager.currentMiniGolfProfile);
                ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Energy, 4);
                if (!ProfileManager.offline)
                {
                    NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.StepAds, MiniGolfProfileManager.currentMiniGolfProfile.CurrentStepAdsGolf.ToString() + "@m");
                }
                else
                {
                    ProfileManager.ExportCurrencies();
                }
                gameObject.SetActive(false);
                if (energyCount != null)
                {
                    energyCount.RefreshLabel();
                }

                Debug.Log("terminé");
                break;
            case ShowResult.Skipped:
                Debug.Log("sauté");
                break;
            case ShowResult.Failed:
                Debug.Log("putain");
                break;

        }

    }



}
