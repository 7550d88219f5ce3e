/*
 * Runs a gacha screen in which a lever spends a free ticket or hard currency for one or several
 * random rewards, then reveals them one by one on an animated wheel. Init loads the gambling
 * settings from XML and builds the pool of eligible shop items. PlayGambling then either starts a
 * scripted tutorial or restores the last shot type. LaunchGambling rolls every reward up front
 * through SetRewards, which credits currency or adds inventory items at once; it queues the
 * results for the ShowFastRewards coroutine, which only displays them. The price grows with a
 * "degressive" step from 1 to 4 that is stored in the player save; UpdateGamblingPrice reads that
 * saved value rather than the field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static XMLStructure;
using static XMLStructure.Currencies;
using static XMLStructure.ShopItems;
using static XMLStructure.ShopItems.CityBuilderShop;
using static XMLStructure.TutoCityData;
using static XMLStructure.GamblingSettings;

public class GamblingManager : MonoBehaviour
{
    [Header("AnimatorSettings")]
    public Animator animatorWheel;
    /// <summary>
    /// Animator state names below are passed straight to Animator.Play, so they must match states
    /// in the assigned controllers.
    /// </summary>
    public string wheelActivatorStateName;
    public GamblingRewards rewardOnWheel;

    public Animator animatorNeonLeft;
    public Animator animatorNeonRight;
    public string neonStateName;

    public Animator animatorArrow;
    public string arrowStateName;

    public Animator showCaseAnimator;
    public string showCaseInStateName;
    public string showCaseOutStateName;

    public Animator animatorPrice;
    public Text textPrice;

    public Animator titleAnimator;
    public string titleInStateName;
    public string titleOutStateName;

    public Animator titleWinPanelAnimator;
    public string titleWinPanelInStateName;
    public string titleWinPanelOutStateName;

    [Header("Reference")]
    public List<GamblingRewards> gambleRewards;
    public Text textNbLaunch;
    public GameObject winnerPanel;
    public GameObject[] topNeons;
    public Button[] buttonsToLock;
    public GameObject leftButton;
    public GameObject rightButton;

    /// <summary>
    /// Seconds the reveal coroutine waits between two wheel spins, so a 10-shot launch lasts about
    /// 40 seconds at the default.
    /// </summary>
    public float delayNextWheel = 4.0f;
    public Button lever;
    public LaunchFunctionAfterAnim launchAfterAnimOut;
    public LaunchFunctionAfterAnim launchAfterAnimIn;
    public GameObject popupGacha;
    public Button leftBet;
    public Button rightBet;
    public GameObject freeTicketFeedback;

    private CityBuilderProfileManager _CBPM;
    private GamblingSettings gamblingSettings;
    private string sGamblingSettings;
    private bool hasTicket = false;
    private int _cost = 0;
    /// <summary>
    /// Price tier of the next paid launch, from 1 to 4. It is mirrored into
    /// gambleProgress.degressiveStep after each launch and wraps back to 1 once it passes 4.
    /// </summary>
    private int degressiveLaunch = 1;
    private bool activateTuto = false;
    private int currentTutoStep = 0;

    /// <summary>
    /// Rewards already rolled and paid out by LaunchGambling, waiting to be shown by
    /// ShowFastRewards in roll order.
    /// </summary>
    private Queue<Item> _rewards;
    private bool isLaunch = false;
    private int popupGambleNumber = 0;
    /// <summary>
    /// Set by CancelSwitch so the next ShowGachaPopUp call skips ResetDegressiveCost once.
    /// </summary>
    private bool fromPopUp = false;
    private Animator gachaEnterScreenAnim;

    /// <summary>
    /// Number of shots chosen by the bet buttons. 0 and 1 mean a small shot and 10 a big shot; the
    /// value is also cast straight to ShotType.
    /// </summary>
    public int gambleNumber { get; set; }
    public List<Item> availableItems { get; private set; }

    private void Awake()
    {
        gachaEnterScreenAnim = GetComponent<Animator>();
    }
    /// <summary>
    /// While the tutorial is pending, this waits until the screen's own animator reaches the
    /// "GachaScreen" state. It then resumes at the step after the saved one and clears
    /// activateTuto, so the step runs only once.
    /// </summary>
    void Update()
    {
        if (activateTuto)
        {
            if (!CityBuilderProfileManager.playerSave.player.gambleProgress.tutoDone)
            {
                if (gachaEnterScreenAnim.GetCurrentAnimatorStateInfo(0).IsName("GachaScreen"))
                {
                    Debug.LogError("Launch Gambling tuto");
                    
                    FreezeInteractiveElements(false);
                    if (currentTutoStep > gamblingSettings.steps.tutoSteps.Count)
                    {
                        activateTuto = false;
                        GamblingTutorialDone();
                        return;
                    }

                    if(_CBPM.tutoManager.CM.CurrentGamePhase >= 0)
                    {
                        currentTutoStep = CityBuilderProfileManager.playerSave.player.gambleProgress.currentTutoStep + 1;

                        // When currentTutoStep equals Count this fails, so tutoSteps is never
                        // indexed at Count. The branch only holds for indices strictly below
                        // Count.
                        if (currentTutoStep < gamblingSettings.steps.tutoSteps.Count)
                        {
                            activateTuto = false;
                            NextStep(gamblingSettings.steps.tutoSteps[currentTutoStep].stepTarget);
                        }
                        else
                        {
                            GamblingTutorialDone();
                        }
                    }
                }
            }
        }

        // ShowFastRewards clears isLaunch when it finishes.
        if (isLaunch)
        {
            StartCoroutine(ShowFastRewards());
        }
    }

    /// <summary>
    /// Runs on deactivation, including the SetActive(false) in QuitGambling. It puts back the city
    /// UI hidden by PlayGambling and re-arms launchAfterAnimIn.
    /// </summary>
    void OnDisable()
    {
        ShowUI(true);
        launchAfterAnimIn.enabled = true;
        if(_CBPM != null)
        {
            _CBPM.CBMI.cm.Context.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Handles a lever pull. Each reward is rolled before anything is charged, and the ticket or
    /// hard currency is debited afterwards. Only paid launches advance the price tier; a free
    /// ticket does not.
    /// </summary>
    public void LaunchGambling()
    {
        // During the tutorial the lever is the last step's target, and it is not wired by
        // AddTutorialListeners, so the step is advanced here. NextStep ignores the call unless
        // currentTutoStep points at that step.
        if (CityBuilderProfileManager.playerSave.player.gambleProgress.tutoDone == false)
        {
            NextStep(gamblingSettings.steps.tutoSteps[gamblingSettings.steps.tutoSteps.Count - 1].stepTarget);
        }

        if (degressiveLaunch > 4)
        {
            degressiveLaunch = 1;
        }

        CityBuilderManager.AudioInput.Play("gamble_lever_activate");
        _rewards = new Queue<Item>();

        // A gambleNumber of 0 or 1 uses the configured small shot count and anything else the big
        // one. The count must not exceed gambleRewards.Count, because each roll fills one slot.
        int nbShot = gambleNumber == 1 || gambleNumber == 0 ? gamblingSettings.smallShot : gamblingSettings.bigShot;


        // A tryCost entry is found when its launchType, cast to int, equals the shot count and its
        // nbTry equals the current tier. An entry must exist for every shot count and tier from 1
        // to 4.
        _cost = gamblingSettings.tryCost.Find(x => (int)x.launchType == nbShot && x.nbTry == degressiveLaunch).cost;
        hasTicket = CityBuilderProfileManager.CanBuy(new LocalCurrency(TypeOfCurrency.FreeTicket, 1), true);

        if (lever.interactable)
        {
            // A free ticket only pays for a single-shot launch; otherwise the full hard-currency
            // cost has to be affordable.
            if ((hasTicket && nbShot == 1) || CityBuilderProfileManager.CanBuy(new LocalCurrency(TypeOfCurrency.Hard, _cost), false))
            {
                showCaseAnimator.Play(showCaseOutStateName);
                FreezeInteractiveElements(true);

                for (int i = 0; i < nbShot; i++)
                {
                    Item vResult = SetRewards(1, i);
                    _rewards.Enqueue(vResult);

                    // The pool is rebuilt after each roll, so a unique item won earlier in the
                    // same launch is already in the inventory and cannot be drawn again.
                    RefreshAvailableRewards();

                    gambleRewards[i].Init(vResult, i);
                }

                if (hasTicket && nbShot == 1)
                {
                    ProfileManager.DebitCurrency(TypeOfCurrency.FreeTicket, 1);
                    _CBPM.CBMI.cm.relic_reception.GetComponent<GambleManager>().SilentStartCallBack(0);
                }
                else
                {
                    ProfileManager.DebitCurrency(TypeOfCurrency.Hard, _cost);
                    // Example: a paid pull at tier 4 raises degressiveLaunch to 5. The save below
                    // then stores 1, and the next launch resets the field to 1 as well.
                    degressiveLaunch++;
                }


                StartCoroutine(ShowFastRewards());
            }
        }

        // Runs whether or not the launch went through, and persists the tier that
        // UpdateGamblingPrice reads.
        CityBuilderProfileManager.PlayerSave.player.gambleProgress.degressiveStep = degressiveLaunch > 4 ? 1 : degressiveLaunch;
        UpdateGamblingPrice((ShotType)nbShot);
    }
    /// <summary>
    /// Advances the tutorial when targetClick matches the current step's target, and ignores any
    /// other value. It applies the step's dialogue and mask, then increments and saves
    /// currentTutoStep. Reaching the step count ends the tutorial.
    /// </summary>
    public void NextStep(string targetClick)
    {
        if (currentTutoStep == gamblingSettings.steps.tutoSteps.Count)
        {
            GamblingTutorialDone();
        }

        if (currentTutoStep == 0 || currentTutoStep < gamblingSettings.steps.tutoSteps.Count)
        {

            if (targetClick == gamblingSettings.steps.tutoSteps[currentTutoStep].stepTarget)
            {
                Debug.Log("TARGET CLICKED TUTO GAMBLING > STEP " + currentTutoStep + " > " + targetClick);

                //Setup Tutorial Step
                //Dialogue
                if (gamblingSettings.steps.tutoSteps[currentTutoStep].hasDialogue)
                {
                    SetCurrentDial();
                }
                else
                {
                    _CBPM.tutoManager.dial.SetActive(false);
                }

                //Mask
                if (gamblingSettings.steps.tutoSteps[currentTutoStep].hasMask > 0)
                {
                    if (gamblingSettings.steps.tutoSteps[currentTutoStep].hasMask == 1)
                    {

                        _CBPM.tutoManager.activeMask(true);

                        _CBPM.CBMI.dialogue.ActiveMask(true);
                        _CBPM.CBMI.dialogue.activeBtnOk(true);
                        _CBPM.tutoManager.tutoMask.anchoredPosition = gamblingSettings.steps.tutoSteps[currentTutoStep].maskInfo.posMask;
                        _CBPM.tutoManager.tutoMask.sizeDelta = gamblingSettings.steps.tutoSteps[currentTutoStep].maskInfo.sizeMask;
                        _CBPM.tutoManager.tutoMask.anchorMax = new Vector2(gamblingSettings.steps.tutoSteps[currentTutoStep].maskInfo.Anchors.x, gamblingSettings.steps.tutoSteps[currentTutoStep].maskInfo.Anchors.y);
                        _CBPM.tutoManager.tutoMask.anchorMin = new Vector2(gamblingSettings.steps.tutoSteps[currentTutoStep].maskInfo.Anchors.x, gamblingSettings.steps.tutoSteps[currentTutoStep].maskInfo.Anchors.y);
                        _CBPM.tutoManager.tutoMask.GetComponent<GraphicRaycaster>().enabled = false;
                    }
                    else
                    {
                        _CBPM.tutoManager.activeMask(true);

                        _CBPM.tutoManager.tutoMask.anchoredPosition = gamblingSettings.steps.tutoSteps[currentTutoStep].maskInfo.posMask;
                        _CBPM.tutoManager.tutoMask.sizeDelta = gamblingSettings.steps.tutoSteps[currentTutoStep].maskInfo.sizeMask;
                        _CBPM.tutoManager.tutoMask.anchorMax = new Vector2(gamblingSettings.steps.tutoSteps[currentTutoStep].maskInfo.Anchors.x, gamblingSettings.steps.tutoSteps[currentTutoStep].maskInfo.Anchors.y);
                        _CBPM.tutoManager.tutoMask.anchorMin = new Vector2(gamblingSettings.steps.tutoSteps[currentTutoStep].maskInfo.Anchors.x, gamblingSettings.steps.tutoSteps[currentTutoStep].maskInfo.Anchors.y);
                        _CBPM.tutoManager.tutoMask.GetComponent<GraphicRaycaster>().enabled = true;
                    }
                }
                else
                {
                    _CBPM.tutoManager.activeMask(false);

                    _CBPM.CBMI.dialogue.ActiveMask(true);
                    _CBPM.CBMI.dialogue.activeBtnOk(true);

                    if(!_CBPM.tutoManager.tutoMask.GetComponent<GraphicRaycaster>().isActiveAndEnabled)
                    {
                        _CBPM.tutoManager.tutoMask.GetComponent<GraphicRaycaster>().enabled = true;
                    }
                }

                currentTutoStep++;
                if (currentTutoStep == gamblingSettings.steps.tutoSteps.Count)
                {
                    GamblingTutorialDone();
                }

                if (CityBuilderProfileManager.playerSave != null)
                {
                    CityBuilderProfileManager.playerSave.player.gambleProgress.currentTutoStep = currentTutoStep;
                }
            }
        }
    }
    /// <summary>
    /// Enters the screen. It must follow Init, because it needs the loaded settings, and it stores
    /// CBPM before ShowUI and FreezeInteractiveElements use it. Elements are frozen only while the
    /// tutorial is pending.
    /// </summary>
    public void PlayGambling(bool gamblingTutoDone, CityBuilderProfileManager CBPM)
    {
        _CBPM = CBPM;

        ShowUI(false);
        FreezeInteractiveElements(!gamblingTutoDone);
        CityBuilderManager.AudioMusic.Play("music_ingame_gamble");

        if (gamblingTutoDone)
        {
            if (CityBuilderProfileManager.playerSave != null)
            {
                ShotType _lastShotType = CityBuilderProfileManager.playerSave.player.gambleProgress.lastShotType;

                // Maps the saved shot type to gambleNumber: SMALLSHOT gives 1, BIGSHOOT gives 10,
                // and any other value gives 0, which LaunchGambling also treats as a small shot.
                if(_lastShotType == ShotType.SMALLSHOT)
                {
                    gambleNumber = 1;
                }
                else if (_lastShotType == ShotType.BIGSHOOT)
                {
                    gambleNumber = 10;
                }
                else
                {
                    gambleNumber = 0;
                }

                UpdateGamblingPrice(_lastShotType);
            }
            else
            {
                UpdateGamblingPrice(ShotType.SMALLSHOT);
            }
        }
        else
        {
            // Tutorial path: wires the buttons, lets Update start the first step, and grants one
            // free ticket so the tutorial pull costs nothing.
            AddTutorialListeners(true);
            activateTuto = true;

            ProfileManager.CreditCurrency(new LocalCurrency() { Id = TypeOfCurrency.FreeTicket, Amount = 1 });
            UpdateGamblingPrice(ShotType.SMALLSHOT);
        }
    }
    /// <summary>
    /// Shows the city UI again, hides every child and then this object itself, and switches back to
    /// the city music. Init reactivates the children on the next visit.
    /// </summary>
    public void QuitGambling()
    {
        ShowUI(true);
        rewardOnWheel.gameObject.SetActive(true);
        winnerPanel.SetActive(false);
        launchAfterAnimIn.enabled = true;

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        gameObject.SetActive(false);
        if (_CBPM != null)
        {
            _CBPM.CBMI.cm.Context.gameObject.SetActive(false);
        }
        CityBuilderManager.AudioMusic.Play("music_ingame_city");
    }

    /// <summary>
    /// Marks the tutorial done and stores the step count as the current step, so the tutorial is
    /// not resumed. It removes the tutorial overlays and listeners, re-enters the screen in normal
    /// mode through PlayGambling(true), and requests an autosave.
    /// </summary>
    public void GamblingTutorialDone()
    {
        CityBuilderProfileManager.PlayerSave.player.gambleProgress.tutoDone = true;
        CityBuilderProfileManager.PlayerSave.player.gambleProgress.currentTutoStep = gamblingSettings.steps.tutoSteps.Count;
        activateTuto = false;
        _CBPM.CBMI.dialogue.SetActive(false);
        _CBPM.CBMI.dialogue.ActiveMask(false);
        _CBPM.tutoManager.activeMask(false);
        if (!_CBPM.tutoManager.tutoMask.GetComponent<GraphicRaycaster>().isActiveAndEnabled)
        {
            _CBPM.tutoManager.tutoMask.GetComponent<GraphicRaycaster>().enabled = true;
        }
        AddTutorialListeners(false);
        PlayGambling(true, _CBPM);
        SaveDataInXml();
    }

    /// <summary>
    /// Returns true when no save is loaded, which treats a missing profile as having no tutorial to
    /// run.
    /// </summary>
    public bool IsTutoDone()
    {
        if (CityBuilderProfileManager.playerSave != null)
        {
            return CityBuilderProfileManager.playerSave.player.gambleProgress.tutoDone;
        }

        return true;
    }


    public void RefreshAvailableRewards()
    {
        // The old list is emptied before being replaced with a freshly built one.
        availableItems.Clear();
        availableItems = PrepareAvailableItems();
    }
    public bool SettingsPrepped()
    {
        return (gamblingSettings != null);
    }
    /// <summary>
    /// Returns to tier 1 and refreshes the price. gambleNumber is cast straight to ShotType, so 1
    /// and 10 have to match the enum values. The last shot type is recorded only for 1 or 10.
    /// </summary>
    public void ResetDegressiveCost()
    {
        degressiveLaunch = 1;
        CityBuilderProfileManager.PlayerSave.player.gambleProgress.degressiveStep = degressiveLaunch;
        UpdateGamblingPrice((ShotType)gambleNumber);

        if (CityBuilderProfileManager.playerSave.player != null)
        {
            if (gambleNumber == 1)
            {
                CityBuilderProfileManager.playerSave.player.gambleProgress.lastShotType = ShotType.SMALLSHOT;
            }
            if (gambleNumber == 10)
            {
                CityBuilderProfileManager.playerSave.player.gambleProgress.lastShotType = ShotType.BIGSHOOT;
            }
        }
    }
    public void ResetRewards()
    {
        for (int i = 0; i < gambleRewards.Count; i++)
        {
            gambleRewards[i].gameObject.SetActive(false);
        }
    }
    public void ResetWheelReward()
    {
        rewardOnWheel.GetComponent<GamblingRewards>().ResetWheel();
    }

    /// <summary>
    /// Bet button handler. The first time the player switches bet while a paid tier above 1 is
    /// active, the choice is held in popupGambleNumber and a warning is shown. The PlayerPrefs flag
    /// makes this warning appear only once per device. Every other call applies the bet and resets
    /// the price tier.
    /// </summary>
    public void ShowGachaPopUp(int nbShots)
    {
        CityBuilderManager.AudioSFX.Play("gamble_btn_push");

        if (PlayerPrefs.GetInt("Gacha_Warning", 0) == 0 && degressiveLaunch > 1)
        {
            popupGambleNumber = nbShots;
            PlayerPrefs.SetInt("Gacha_Warning", 1);
            popupGacha.SetActive(true);
        }
        else
        {
            gambleNumber = nbShots;

            if (!fromPopUp)
            {
                ResetDegressiveCost();
            }
            fromPopUp = false;
        }

    }
    /// <summary>
    /// Confirming the warning applies the held bet and drops the tier back to 1.
    /// </summary>
    public void ConfirmSwitch()
    {
        gambleNumber = popupGambleNumber;
        popupGacha.SetActive(false);
        ResetDegressiveCost();
    }
    /// <summary>
    /// Cancelling invokes leftBet when the refused choice was 10 and rightBet otherwise. If that
    /// button's handler comes back through ShowGachaPopUp, fromPopUp makes it keep the current tier
    /// instead of resetting it.
    /// </summary>
    public void CancelSwitch()
    {
        popupGacha.SetActive(false);
        fromPopUp = true;
        if (popupGambleNumber == 10)
        {
            leftBet.onClick.Invoke();
        }
        else
        {
            rightBet.onClick.Invoke();
        }
    }

    /// <summary>
    /// Prepares the screen and must run before PlayGambling and LaunchGambling. _CBPM is set before
    /// PrepareAvailableItems and FreezeInteractiveElements, both of which read it.
    /// </summary>
    public void Init(CityBuilderProfileManager CBPM)
    {
        launchAfterAnimOut.enabled = false;

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }

        winnerPanel.SetActive(false);

        sGamblingSettings = string.Format("Gambling/XML/Gamble");
        
        _CBPM = CBPM;
        gamblingSettings = new GamblingSettings();
        // The resource path "Gambling/XML/Gamble" is loaded through XMLManager. SettingsPrepped
        // reports whether this has happened.
        gamblingSettings = XMLManager.OpenXml<GamblingSettings>(sGamblingSettings);

        // Restores the price tier saved by an earlier session.
        degressiveLaunch = CityBuilderProfileManager.PlayerSave.player.gambleProgress.degressiveStep;

        availableItems = PrepareAvailableItems();
        rewardOnWheel.gameObject.SetActive(true);
        showCaseAnimator.Play(showCaseInStateName);
        titleAnimator.Play(titleInStateName);

        FreezeInteractiveElements(false);
        ResetRewards();
    }

    /// <summary>
    /// Builds the draw pool from shop items whose Gambling info is present and flagged gambleable.
    /// Unique items are kept only if they are neither in the inventory nor placed on the map; all
    /// other types are always kept.
    /// </summary>
    private List<Item> PrepareAvailableItems ()
    {
        List<Item> availableItems = new List<Item>();
        List<Item> shop = ProfileManager.CurrentShopStatic.CityBuilderShopItem.Items;

        for (int i = 0; i < shop.Count; i++)
        {
            if (shop[i].Gambling != null && shop[i].Gambling.gambleable)
            {
                if (shop[i].Type == TypeOfItem.Unique)
                {
                    if (CityBuilderProfileManager.CurrentInventory.InventoryItem.Find(x => x.Name == shop[i].Id) == null && !_CBPM.tutoManager.CM.IsBuildingPresentOnMap(shop[i]))
                    {
                        availableItems.Add(shop[i]);
                    }
                }
                else
                {
                    availableItems.Add(shop[i]);
                }
            }
        }

        return availableItems;
    }
    /// <summary>
    /// Rolls one reward. Before the player's first reward, the odds are fixed: a 70% chance splits
    /// evenly between decoration and soft currency, about 35% each, and the remaining 30% gives
    /// hard currency. Both reward builders set alreadyPlayed on their first call, so in a
    /// multi-shot first launch only the first roll uses these odds.
    /// </summary>
    private Item SetRewards (float pMultiplicator, int pIdx)
    {
        Item vResult = new Item();

        float randomValue = UnityEngine.Random.Range(0.0f, 1.0f);

        float cumulated = 0.0f;

        if (!CityBuilderProfileManager.playerSave.player.gambleProgress.alreadyPlayed)
        {
            if (UnityEngine.Random.value < .7f)
            {
                if (UnityEngine.Random.value > .5f)
                {
                    //Decoration
                    vResult = GetItemInCategory("cat_decos");
                }
                else
                {
                    //Soft
                    vResult = GenerateCurrencyReward(TypeOfCurrency.Soft);
                }
            }
            else
            {
                //Hard
                vResult = GenerateCurrencyReward(TypeOfCurrency.Hard);
            }
        }
        else
        {
            //Accessories
            if (randomValue <= (cumulated += gamblingSettings.categories.categoriesValue[0].percent))
            {
                vResult = GetItemInCategory("cat_accessories");
            }
            //Houses
            else if (randomValue <= (cumulated += gamblingSettings.categories.categoriesValue[1].percent))
            {
                vResult = GetItemInCategory("cat_houses");
            }
            //Decoration
            else if (randomValue <= (cumulated += gamblingSettings.categories.categoriesValue[2].percent))
            {
                vResult = GetItemInCategory("cat_decos");
            }
            //Hard
            else if (randomValue <= (cumulated += gamblingSettings.categories.categoriesValue[3].percent))
            {
                vResult = GenerateCurrencyReward(TypeOfCurrency.Hard);
            }
            //Soft
            else if (randomValue <= (cumulated += gamblingSettings.categories.categoriesValue[4].percent))
            {
                vResult = GenerateCurrencyReward(TypeOfCurrency.Soft);
            }
            else
            {
                vResult = GenerateCurrencyReward(TypeOfCurrency.Smiley);
            }
        }

        return vResult;
    }
    /// <summary>
    /// Builds a synthetic currency Item, rolls its star rating, works out the amount and credits
    /// the player immediately. The wheel shown later only displays this result.
    /// </summary>
    Item GenerateCurrencyReward (TypeOfCurrency currencyType)
    {
        Item vResult = new Item();

        vResult.Categories = new List<Item.Category>();//ne sera jamais récup, mais au moins pas de nullref
        Item.Category currencyCategory = new Item.Category();
        currencyCategory.Id = "currencyReward";
        vResult.Categories.Add(currencyCategory);

        vResult.Type = TypeOfItem.Currency;
        vResult.Currency = new LocalCurrency();
        vResult.Currency.Id = currencyType;

        vResult.Gambling = new Item.GamblingInfo();

        float randomValue = UnityEngine.Random.Range(0.0f, 1.0f);

        float cumulated = 0.0f;

        // Ratings use four cumulative weights, from 5 stars down to 2, and whatever is left gives
        // 1 star. Example with weights 0.05, 0.15, 0.3 and 0.3: a roll of 0.6 passes 0.2 and stops
        // at 0.5, giving 3 stars.
        if (randomValue <= (cumulated += gamblingSettings.ratings.ratingsValue[0].percent))
        {
            vResult.Gambling.rating = 5;
        }
        else if (randomValue <= (cumulated += gamblingSettings.ratings.ratingsValue[1].percent))
        {
            vResult.Gambling.rating = 4;
        }
        else if (randomValue <= (cumulated += gamblingSettings.ratings.ratingsValue[2].percent))
        {
            vResult.Gambling.rating = 3;
        }
        else if (randomValue <= (cumulated += gamblingSettings.ratings.ratingsValue[3].percent))
        {
            vResult.Gambling.rating = 2;
        }
        else
        {
            vResult.Gambling.rating = 1;
        }

        // The very first reward is forced to 4 stars. alreadyPlayed is then saved so this happens
        // only once.
        if (!CityBuilderProfileManager.playerSave.player.gambleProgress.alreadyPlayed)
        {
            vResult.Gambling.rating = 4;
            CityBuilderProfileManager.playerSave.player.gambleProgress.alreadyPlayed = true;
            SaveDataInXml();
        }

        if (currencyType == TypeOfCurrency.Hard)
        {
            // baseCurrencyReward needs one Hard entry and one Soft entry for every rating from 1
            // to 5.
            vResult.Currency.Amount = gamblingSettings.baseCurrencyReward.Find(x => x.rating == vResult.Gambling.rating && x.typeCurrency == TypeOfCurrency.Hard).amount;
        }
        else
        {
            // Smiley rewards start from the Soft base amount. Both are scaled by the camping
            // level. Example: a base of 100 at level 3 gives 300 soft, or (int)(300 × 0.05) = 15
            // smileys.
            vResult.Currency.Amount = gamblingSettings.baseCurrencyReward.Find(x => x.rating == vResult.Gambling.rating && x.typeCurrency == TypeOfCurrency.Soft).amount * CityBuilderProfileManager.GetLevelCamping();

            //divise reward smiley * 20
            if (currencyType == TypeOfCurrency.Smiley)
            {

                vResult.Currency.Amount = (int)(vResult.Currency.Amount * 0.05f);
            }
        }

        ProfileManager.CreditCurrency(currencyType, vResult.Currency.Amount);

        return vResult;
    }
    /// <summary>
    /// Picks an item with a freshly rolled rating from the pool, adds it to the inventory and
    /// returns it. Category matching is a substring test on the category Id, or on its filter when
    /// isSubCat is true, and the rating has to match exactly.
    /// </summary>
    private Item GetItemInCategory(string category, bool isSubCat = false)
    {
        List<Item> availableItemsInCategory = new List<Item>();

#region New Probabilities
        float randomValue = UnityEngine.Random.Range(0.0f, 1.0f);
        float _rating = 0.0f;

        float cumulated = 0.0f;

        if (randomValue <= (cumulated += gamblingSettings.ratings.ratingsValue[0].percent))
        {
            _rating = 5;
        }
        else if (randomValue <= (cumulated += gamblingSettings.ratings.ratingsValue[1].percent))
        {
            _rating = 4;
        }
        else if (randomValue <= (cumulated += gamblingSettings.ratings.ratingsValue[2].percent))
        {
            _rating = 3;
        }
        else if (randomValue <= (cumulated += gamblingSettings.ratings.ratingsValue[3].percent))
        {
            _rating = 2;
        }
        else
        {
            _rating = 1;
        }
#endregion

        if (!CityBuilderProfileManager.playerSave.player.gambleProgress.alreadyPlayed)
        {
            _rating = 4;
            CityBuilderProfileManager.playerSave.player.gambleProgress.alreadyPlayed = true;
            SaveDataInXml();
        }

        availableItemsInCategory = availableItems.FindAll(tmpItem =>
        {
            if (isSubCat)
            {
                return (tmpItem.Categories.Find(x => x.filter.Contains(category)) != null && tmpItem.Gambling.rating == _rating);
            }
            else
            {
                return (tmpItem.Categories.Find(x => x.Id.Contains(category)) != null && tmpItem.Gambling.rating == _rating);
            }

        });


        // If no item in the category has the rolled rating, the pick falls back to decorations of
        // that same rating. When that pool is empty too, a soft currency reward is given instead.
        if (availableItemsInCategory.Count == 0)
        {
            availableItemsInCategory = availableItems.FindAll(tmpItem =>
            {
                if (isSubCat)
                {
                    return (tmpItem.Categories.Find(x => x.filter.Contains("cat_decos")) != null && tmpItem.Gambling.rating == _rating);
                }
                else
                {
                    return (tmpItem.Categories.Find(x => x.Id.Contains("cat_decos")) != null && tmpItem.Gambling.rating == _rating);
                }
            });
        }

        // Random.Range with int bounds excludes the upper bound, so the index stays within the
        // list.
        if (availableItemsInCategory.Count > 0)
        {
            Item vResult = new Item();
            vResult = availableItemsInCategory[UnityEngine.Random.Range(0, availableItemsInCategory.Count)];

            if (vResult != null)
            {
                // The won item is flagged FromGambling and the archiBubble is shown, but only if
                // the inventory lookup by Id finds it after the add.
                CityBuilderProfileManager.AddInventoryItem(vResult.Id, 1);
                var _item = CityBuilderProfileManager.currentInventory.InventoryItem.Find(x => x.Name == vResult.Id);

                if (_item != null)
                {
                    _item.FromGambling = true;
                    _CBPM.tutoManager.CM.archiBubble.SetActive(true);
                }
            }

            return vResult;
        }

        return GenerateCurrencyReward(TypeOfCurrency.Soft);
    }

    /// <summary>
    /// Saving here is only a request for an automatic cloud save.
    /// </summary>
    void SaveDataInXml()
    {
        GPGSCenter.RequestAutoSave();
    }

    /// <summary>
    /// Reveals the queued rewards one at a time. It tracks the best rating for the final jingle,
    /// then unfreezes the controls and opens the winner panel.
    /// </summary>
    IEnumerator ShowFastRewards()
    {

        animatorWheel.gameObject.SetActive(true);

        bool threePlusStars = false;
        bool fiveStars = false;

        // Ten rewards do not fit centred, so the winner row is anchored and pivoted on its left
        // edge with its x position set to 0. Other counts are centred.
        if(gambleNumber == 10)
        {
            winnerPanel.transform.GetComponentInChildren<HorizontalLayoutGroup>(true).GetComponent<RectTransform>().pivot = new Vector2(0, 0.5f);
            winnerPanel.transform.GetComponentInChildren<HorizontalLayoutGroup>(true).GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.5f);
            winnerPanel.transform.GetComponentInChildren<HorizontalLayoutGroup>(true).GetComponent<RectTransform>().anchorMax = new Vector2(0, 0.5f);
            winnerPanel.transform.GetComponentInChildren<HorizontalLayoutGroup>(true).GetComponent<RectTransform>().position = new Vector3(
                0,
                winnerPanel.transform.GetComponentInChildren<HorizontalLayoutGroup>(true).GetComponent<RectTransform>().position.y,
                winnerPanel.transform.GetComponentInChildren<HorizontalLayoutGroup>(true).GetComponent<RectTransform>().position.z
                );
        }
        else
        {
            winnerPanel.transform.GetComponentInChildren<HorizontalLayoutGroup>(true).GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            winnerPanel.transform.GetComponentInChildren<HorizontalLayoutGroup>(true).GetComponent<RectTransform>().anchorMin = new Vector2(.5f, .5f);
            winnerPanel.transform.GetComponentInChildren<HorizontalLayoutGroup>(true).GetComponent<RectTransform>().anchorMax = new Vector2(.5f, .5f);
        }

        while (_rewards.Count > 0)
        {
            rewardOnWheel.gameObject.SetActive(true);

            animatorWheel.Play(wheelActivatorStateName);
            CityBuilderManager.AudioSFX.Play("gamble_wheel_rolling");

            animatorNeonLeft.Play(neonStateName);
            animatorNeonRight.Play(neonStateName);
            animatorArrow.Play(arrowStateName);

            Item vResult = _rewards.Dequeue();
            rewardOnWheel.Init(vResult);

            // The final jingle is chosen by the best rating seen: 5 stars gives jingle 3, at least
            // 3 stars gives jingle 2, anything lower gives jingle 1.
            if(vResult.Gambling.rating >= 3)
            {
                threePlusStars = true;
            }
            if (vResult.Gambling.rating == 5)
            {
                fiveStars = true;
            }

            yield return new WaitForSeconds(delayNextWheel);
        }
        
        if(fiveStars)
        {
            CityBuilderManager.AudioSFX.Play("gamble_jingle_3");
        }
        else if (threePlusStars)
        {
            CityBuilderManager.AudioSFX.Play("gamble_jingle_2");
        }
        else
        {
            CityBuilderManager.AudioSFX.Play("gamble_jingle_1");
        }

        titleAnimator.Play(titleOutStateName);
        FreezeInteractiveElements(false);
        winnerPanel.SetActive(true);
        titleWinPanelAnimator.Play(titleWinPanelInStateName);
        rewardOnWheel.ResetThumbnail();

        isLaunch = false;
        
    }

    /// <summary>
    /// Toggles the city HUD. The Context object is only touched when CBMI and cm exist, but the
    /// other objects assume _CBPM and its tutoManager are set.
    /// </summary>
    void ShowUI(bool show)
    {
        if(_CBPM.CBMI != null && _CBPM.CBMI.cm != null)
        {
            _CBPM.CBMI.cm.Context.gameObject.SetActive(show);
        }
        _CBPM.tutoManager.SC.SetActive(show);
        _CBPM.tutoManager.XP.SetActive(show);
        _CBPM.tutoManager.Menu.SetActive(show);
        _CBPM.tutoManager.Shop.SetActive(show);
        _CBPM.tutoManager.Smiley.SetActive(show);
        _CBPM.tutoManager.Pop.SetActive(show);
        _CBPM.tutoManager.Mission.SetActive(show);
        _CBPM.tutoManager.Staff.SetActive(show);
        _CBPM.tutoManager.Energy.SetActive(show);
        _CBPM.tutoManager.Stars.SetActive(show);
        _CBPM.tutoManager.btnPub.SetActive(show);
    }
    /// <summary>
    /// Shows the dialogue box with text, character and position only, and every other widget
    /// hidden. A position not listed in the switch leaves the box where it is.
    /// </summary>
    void SetCurrentDial()
    {
        _CBPM.CBMI.dialogue.SetActive(true);
        _CBPM.CBMI.dialogue.ActiveMask(false);
        _CBPM.CBMI.dialogue.ActiveButton(false);
        _CBPM.CBMI.dialogue.ActiveIcon(false);
        _CBPM.CBMI.dialogue.ActiveCollect(false);
        _CBPM.CBMI.dialogue.ActiveObjectifCounter(false);
        _CBPM.CBMI.dialogue.ActiveReward(false);
        _CBPM.CBMI.dialogue.activeBtnOk(false);

        _CBPM.CBMI.dialogue.SetText(gamblingSettings.steps.tutoSteps[currentTutoStep].dialInfo.dialogue, string.Empty, string.Empty);
        _CBPM.CBMI.dialogue.SetDialogueCharacter(gamblingSettings.steps.tutoSteps[currentTutoStep].dialInfo.character);

        switch (gamblingSettings.steps.tutoSteps[currentTutoStep].dialInfo.position)
        {
            case DialogueInfoTuto.PositionDial.middle:
                _CBPM.CBMI.dialogue.SetPositionDial(CityBuilderDial.PosDial.mid);
                break;
            case DialogueInfoTuto.PositionDial.top:
                _CBPM.CBMI.dialogue.SetPositionDial(CityBuilderDial.PosDial.up);
                break;
            case DialogueInfoTuto.PositionDial.bottom:
                _CBPM.CBMI.dialogue.SetPositionDial(CityBuilderDial.PosDial.down);
                break;
            case DialogueInfoTuto.PositionDial.topGambling:
                _CBPM.CBMI.dialogue.SetPositionDial(CityBuilderDial.PosDial.upGambling);
                break;
            default:
                break;
        }

        _CBPM.CBMI.dialogue.questGo.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// Changes the visibility of the lockable buttons, whereas FreezeInteractiveElements only
    /// changes whether they can be clicked.
    /// </summary>
    void ShowGamblingMainPanel(bool show)
    {
        for (int i = 0; i < buttonsToLock.Length; i++)
        {
            buttonsToLock[i].gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// Freezing makes the lockable buttons non-interactable and hides the HC object; unfreezing
    /// does the reverse.
    /// </summary>
    public void FreezeInteractiveElements(bool freeze)
    {
        for (int i = 0; i < buttonsToLock.Length; i++)
        {
            buttonsToLock[i].interactable = !freeze;
        }

        _CBPM.tutoManager.HC.SetActive(!freeze);
    }



    /// <summary>
    /// Adding gives every lockable button a listener that passes its own object name to NextStep.
    /// The lever, named as the last step's target, is left out because LaunchGambling advances that
    /// step. buttonName is declared inside the loop, so each delegate keeps its own button's name.
    /// Removing clears all runtime listeners on these buttons.
    /// </summary>
    void AddTutorialListeners(bool add = true)
    {
        if (add)
        {
            for (int i = 0; i < buttonsToLock.Length; i++)
            {
                string buttonName = buttonsToLock[i].transform.name;
                
                if (!string.Equals(gamblingSettings.steps.tutoSteps[gamblingSettings.steps.tutoSteps.Count - 1].stepTarget, buttonName))
                {
                    buttonsToLock[i].onClick.AddListener(delegate { NextStep(buttonName); });
                }
            }
        }
        else
        {
            for (int i = 0; i < buttonsToLock.Length; i++)
            {
                buttonsToLock[i].onClick.RemoveAllListeners();
            }
        }
    }

    /// <summary>
    /// Refreshes the price display from the saved tier, not from degressiveLaunch, so that value
    /// has to be saved before this is called.
    /// </summary>
    void UpdateGamblingPrice (ShotType shotType)
    {
        int currentStep = CityBuilderProfileManager.playerSave.player.gambleProgress.degressiveStep;

        if (currentStep > 1)
        {
            // Tier 2 plays the controller's clip at index 0, tier 3 the clip at index 1, and so
            // on. The clip order in the controller therefore decides which animation matches each
            // tier.
            animatorPrice.Play(animatorPrice.runtimeAnimatorController.animationClips[currentStep - 2].name);
        }
        else
        {
            animatorPrice.Play("gacha_price_3to0");
        }

        // A free ticket only applies to a small shot. Any ticket count above 1 is clamped back to
        // 1 here, and the price shows 0.
        if (ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == TypeOfCurrency.FreeTicket).Amount >= 1 && shotType == ShotType.SMALLSHOT)
        {
            ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == TypeOfCurrency.FreeTicket).Amount = 1;
            freeTicketFeedback.SetActive(true);
            textPrice.text = "0";
        }
        else
        {
            int _Cost = gamblingSettings.tryCost.Find(x => x.launchType == shotType && x.nbTry == currentStep).cost;
            freeTicketFeedback.SetActive(false);
            textPrice.text = _Cost.ToString();
        }

        // The first currentStep neons are lit. Example: tier 3 lights neons 0, 1 and 2.
        for (int i = 0; i < topNeons.Length; i++)
        {
            if (i < currentStep)
            {
                topNeons[i].SetActive(true);
            }
            else
            {
                topNeons[i].SetActive(false);
            }
        }


        // Children 1 and 2 of each bet button are swapped as selection visuals. A small shot turns
        // on child 2 of the left button and child 1 of the right button, and a big shot does the
        // opposite.
        if (shotType == ShotType.SMALLSHOT)
        {
            leftButton.transform.GetChild(1).gameObject.SetActive(false);
            leftButton.transform.GetChild(2).gameObject.SetActive(true);

            rightButton.transform.GetChild(1).gameObject.SetActive(true);
            rightButton.transform.GetChild(2).gameObject.SetActive(false);
        }
        else
        {
            leftButton.transform.GetChild(1).gameObject.SetActive(true);
            leftButton.transform.GetChild(2).gameObject.SetActive(false);

            rightButton.transform.GetChild(1).gameObject.SetActive(false);
            rightButton.transform.GetChild(2).gameObject.SetActive(true);
        }

    }
}
