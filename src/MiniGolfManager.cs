/*
 * Runs one mini-golf hole as a phase machine that LateUpdate steps each frame. After enabling, a
 * coroutine sets Wait, and the loading animation ending moves play to CameraInitialization. The
 * ball is then placed on the start floor, and play cycles through BallSelection, PowerPhase and
 * OnMovePhase for each shot. The input handlers (ClickOn, ClickBallSelection, HoldWithBall,
 * ClickUp) switch between selection and power, turn drag distance into shot strength and launch
 * the ball through BallPhysic. Each frame also checks whether the ball is over the end module,
 * halving power there. A win records the track and pays rewards, going past the shot limit shows
 * the loss screen, and Reset and the pause menu price restarts in energy by course.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MiniGolfManager : GameManager
{
    /// <summary>
    /// None makes the LateUpdate switch do nothing. The other values run roughly in declared order,
    /// and the last three repeat for every shot.
    /// </summary>
    public enum GamePhase
    {
        None = -1,
        Wait,
        CameraInitialization,
        BallPlacement,
        BallSelection,
        PowerPhase,
        OnMovePhase
    }

    /// <summary>
    /// Read by the LateUpdate switch and changed by the input handlers, Win, ShowResult paths and
    /// ReDoLastShot. Assigning None stops the phase loop until OnEnable restarts it.
    /// </summary>
    public GamePhase CurrentGamePhase;

    public MiniGolfProfileManager refProfileManager;
    public MiniGolfArrow mGA;
    public MiniGolfBallSelection mGBS;
    public MiniGolfDailyManager mGDM;
    public MiniGolfTutorialManager mGTM;
    public AudioManager AManager;
    public Text ShotText;
    public MiniGolfCamera CurrentCameraHolder;
    public MiniGolfHandler mGH;
    public Transform TrackParent;
    public GameObject Ball;
    public GameObject CupFullCompletion;
    public GameObject BallPositionArea;
    public Button PauseGameObject;
    /// <summary>
    /// Multiplies the planar drag distance from Vector2.Distance in CalcDataForPreview. It is
    /// halved while the ball sits over the end module and restored from the value captured in
    /// OnEnable.
    /// </summary>
    public float PowerPerUnitOfSquareDistance = 1f;
    /// <summary>
    /// Caps currentPower. CheckDistanceBallEndPoint halves it near the cup, and OnDisable restores
    /// it so the next OnEnable captures the full value.
    /// </summary>
    public float MaxPower;
    /// <summary>
    /// The loss check fires when nbShot &gt; maxNbShots - 1, so with 7 the hole is lost once the
    /// seventh shot comes to rest without a win. Because the type is unsigned, a value of 0 makes
    /// maxNbShots - 1 wrap to uint.MaxValue and the check never fires.
    /// </summary>
    public uint maxNbShots = 7;
    public GameObject resetInPauseMenu;
    public LoadMiniGolf loader;
    public GameObject WinCanvas;
    public Transform WinCanvasBtns;
    public GameObject LooseCanvas;
    public GameObject CanvasFixedSize;
    public GameObject InventoryPowerUp;
    public Text BestShotText;
    public List<Button> ButtonInteractable;
    public BallPhysic cST;
    public Button retryInLoose;
    /// <summary>
    /// True from the moment a click enters PowerPhase until a release cancels it, ReDoLastShot runs
    /// or the hole restarts.
    /// </summary>
    public bool BallIsSelected { get; set; }
    public bool ClickOnSelection { get; set; }
    /// <summary>
    /// Set by InitCamera when the track bounds are wider than 10 units, and copied to the camera's
    /// followOnX.
    /// </summary>
    public bool CanPanX { get; set; }

    /// <summary>
    /// Assigning stops the previous power-up and plays the new one, and assigning null just stops
    /// the current one. Re-assigning the same instance therefore stops it and plays it again.
    /// </summary>
    public PowerUpManager CurrentPowerUp
    {
        get { return currentPowerUp; }
        set
        {
            if(currentPowerUp != null)
            {
                currentPowerUp.StopPowerUp();
            }
            currentPowerUp = value;
            if(value != null)
            {
                currentPowerUp.PlayPowerUp();
            }
        }
    }
    /// <summary>
    /// Set true by Pause and false by Resume and OnEnable. While it is true,
    /// ManageUpdateBallSelection hides the selection ring.
    /// </summary>
    public bool PowerUpSelection { get; set; }
    /// <summary>
    /// Incremented once per launch in ClickUp and zeroed in OnEnable and OnDisable. ShowResult may
    /// raise it to the track's minimum shot count.
    /// </summary>
    public uint nbShot { get; set; }

    /// <summary>
    /// Suffix such as "/7" appended to the shot counter label in Update.
    /// </summary>
    string limitShotDQ = "";


    /// <summary>
    /// World-space corners of the selection image, filled only by ClickBallSelection. ClickUp and
    /// HoldWithBall read tab[0..2], so a ClickBallSelection call must come before them.
    /// </summary>
    private Vector3[] tab;
    private PowerUpManager currentPowerUp;
    private float originalMaxPower;
    private float originalPowerPerUnitOfSquareDistance;
    /// <summary>
    /// Captured at each launch so that ReDoLastShot can put the ball and camera back where they
    /// were before that shot.
    /// </summary>
    private Vector3 LastShotBallPosition;
    private Vector3 LastShotCameraPosition;
    /// <summary>
    /// Last clamped power from CalcDataForPreview. The arrow receives it as a fraction of both the
    /// current and the original MaxPower.
    /// </summary>
    private float currentPower;
    /// <summary>
    /// Set in OnMovePhase while the tutorial is at PowerUpUsing. It is consumed on the next
    /// BallSelection frame so that mGTM.PowerUpUsing is called once.
    /// </summary>
    bool canChangeStepToPowerUpRedo = false;

    private void Start()
    {
        AdjustManager.Instance.RecordGameplayEvent(AdjustManager.MyAdjustEvents.LancementMiniGolf);
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Quit game so that we don't start with black screen
            Application.Quit();
        }
    }

    /// <summary>
    /// Re-initialises per-hole state. Reset also calls it directly right after OnDisable, so every
    /// value it sets must be valid for a restart as well as a first start.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        if(PauseGameObject != null)
        {
            PauseGameObject.interactable = false;
        }
        canChangeStepToPowerUpRedo = false;
        PowerUpSelection = false;
        CanvasFixedSize.SetActive(true);
        // A shot-type daily quest with a non-empty Course shows the quest's own value as the
        // limit. This changes only the label, because the loss check in ManageUpdateBallSelection
        // still uses maxNbShots.
        if (mGDM != null && mGDM.currentDailyQuest != null && mGDM.currentDailyQuest.Obj == XMLStructure.MiniGolfDailyQuest.DailyQuest.TypeOfDaily.shot && mGDM.currentDailyQuest.Course.Length > 0)
        {
            limitShotDQ = string.Format("/{0}", mGDM.currentDailyQuest.Value);
        }
        else
        {
            limitShotDQ = string.Format("/{0}", maxNbShots);
        }
        // Parks the ball away from the track until BallPlacement moves it onto the start floor.
        Ball.transform.position = new Vector3(-5, 0, 0);
        ShotText.gameObject.SetActive(true);
        // Captured after OnDisable has restored the values, so a Reset never records the halved
        // near-cup power as the baseline.
        originalMaxPower = MaxPower;
        originalPowerPerUnitOfSquareDistance = PowerPerUnitOfSquareDistance;
        nbShot = 0;
        BallIsSelected = false;
        // The first loaded module must have a child named floor_start. FindChild returns null
        // otherwise, and reading .gameObject then throws.
        BallPositionArea = loader.module[0].transform.FindChild("floor_start").gameObject;
        cST = Ball.GetComponent<BallPhysic>();
        // Even a zero-second WaitForSeconds resumes on a later frame, so the phase becomes Wait no
        // earlier than the next frame.
        StartCoroutine(DelayForInitGamePhase(0.0f));
        Time.timeScale = 1;
    }

    /// <summary>
    /// Tears down hole state. Reset also calls it directly before OnEnable, so it must leave fields
    /// in a state that OnEnable can rebuild from.
    /// </summary>
    protected void OnDisable()
    {
        Time.timeScale = 1;
        nbShot = 0;
        limitShotDQ = string.Empty;
        if (CurrentCameraHolder != null)
        {
            CurrentCameraHolder.Reset();

        }
        CurrentGamePhase = GamePhase.None;
        if (cST != null)
        {
            cST.Reset();
        }
        if(mGBS.BallSelection != null)
        {
            mGBS.BallSelection.SetActive(false);
        }
        if(ShotText != null && ShotText.gameObject.activeSelf)
        {
            ShotText.gameObject.SetActive(false);
        }
        if(mGDM != null)
        {
            mGDM.Reset();
        }
        // Assigning null through the property calls StopPowerUp on the active power-up.
        if(CurrentPowerUp != null)
        {
            CurrentPowerUp = null;
        }

		if(ShotText!=null)
           ShotText.gameObject.SetActive(false);
        Ball.SetActive(false);
        BallIsSelected = false;
        // Cleared here and fetched again by OnEnable, which is why Reset can re-enable its
        // collider right after calling both methods.
        BallPositionArea = null;
        currentPower = 0;
        MaxPower = originalMaxPower;
        PowerPerUnitOfSquareDistance = originalPowerPerUnitOfSquareDistance;
    }

    /// <summary>
    /// Rebuilds the shot label every frame, for example the localized label, then 3, then "/7".
    /// </summary>
    protected void Update()
    {
        ShotText.text = string.Format("{0}{1}{2}", Localization.Instance.GetLabel("minigolf_ingame_shot"), nbShot, limitShotDQ);
        // Stops at Count - 2 so that i+1 stays in range, and with fewer than two targets the body
        // never runs. When target i has been deactivated and target i+1 is still active, the next
        // target's alpha is set to 1.
        for(int i = 0; i < loader.targets.Count - 1; i++)
        {
            if(!loader.targets[i].activeSelf && loader.targets[i+1].activeSelf)
            {
                //begin animation
                loader.targets[i+1].GetComponent<TargetBehaviour>().SetAlpha(1);
            }
        }

    }

    /// <summary>
    /// The end-point check and the win check run before the phase switch every frame. On the normal
    /// win path Win sets the phase to None, so the switch then does nothing.
    /// </summary>
    protected override void LateUpdate()
    {
        base.LateUpdate();
        CheckDistanceBallEndPoint();
        if (cST != null && cST.Win)
        {
            Win();
        }
        switch(CurrentGamePhase)
        {
            case GamePhase.None:
                break;
            case GamePhase.Wait:
                loader.AnimWhenLoad.gameObject.SetActive(true);
                // Waits until layer 0 of the loading animator is in the state named "end" and no
                // longer transitioning.
                if(loader.AnimWhenLoad.GetCurrentAnimatorStateInfo(0).IsName("end") && !loader.AnimWhenLoad.IsInTransition(0))
                {
                    loader.AnimWhenLoad.gameObject.SetActive(false);
                    CurrentGamePhase = GamePhase.CameraInitialization;
                }
                break;
            case GamePhase.CameraInitialization:
                if(mGTM != null)
                {
                    if(mGTM.IsTutorial)
                    {
                        // Before the tutorial reaches CameraPinch this returns from LateUpdate
                        // entirely, which also skips the PowerUpMenu check after the switch.
                        if(mGTM.CurrentStep < MiniGolfTutorialManager.TutorialStep.CameraPinch)
                        {
                            return;
                        }
                    }
                }
                // Moves on only once the camera has finished its lerp.
                if (CurrentCameraHolder.LerpTranslation == false)
                {
                    CurrentGamePhase = GamePhase.BallPlacement;
                }
                break;
            // Runs for exactly one frame. It disables the start floor collider, centres the ball
            // on the floor renderer's bounds at height 0.375, shows it and goes straight to
            // BallSelection.
            case GamePhase.BallPlacement:
                PauseGameObject.interactable = true;
                BallPositionArea.GetComponent<Collider>().enabled = false;
                Vector3 pos = BallPositionArea.GetComponent<Renderer>().bounds.center;
                pos.y = 0.375f;
                Ball.transform.position = pos;
                Ball.SetActive(true);
                CurrentGamePhase = GamePhase.BallSelection;
                break;
            case GamePhase.BallSelection:
                // While the tutorial is before PowerUpChoose and not yet on its BallSelection
                // step, BallPlaced is called on each such frame.
                if(mGTM.IsTutorial && mGTM.CurrentStep != MiniGolfTutorialManager.TutorialStep.BallSelection && mGTM.CurrentStep < MiniGolfTutorialManager.TutorialStep.PowerUpChoose)
                {
                    mGTM.BallPlaced();
                }
                else if (canChangeStepToPowerUpRedo)
                {
                    canChangeStepToPowerUpRedo = false;
                    mGTM.PowerUpUsing();
                }
                ManageUpdateBallSelection();
                break;
            case GamePhase.PowerPhase:
                if(mGTM.IsTutorial && mGTM.CurrentStep != MiniGolfTutorialManager.TutorialStep.PowerPhase && mGTM.CurrentStep < MiniGolfTutorialManager.TutorialStep.PowerUpChoose)
                {
                    mGTM.BallSelected();
                }
                ManageUpdatePowerPhase();
                break;
            case GamePhase.OnMovePhase:
                // Tutorial steps are advanced from the moving phase, and the PowerUpUsing step
                // arms canChangeStepToPowerUpRedo for the next selection.
                if (mGTM.IsTutorial)
                {
                    if (mGTM.CurrentStep != MiniGolfTutorialManager.TutorialStep.EndFirstPart && mGTM.CurrentStep < MiniGolfTutorialManager.TutorialStep.PowerUpChoose)
                    {
                        mGTM.PowerPhase();
                    }
                    else if(mGTM.CurrentStep == MiniGolfTutorialManager.TutorialStep.Finished)
                    {
                        mGTM.currentTutorial[(int)mGTM.CurrentStep].HideCartridge();
                    }
                    else if (mGTM.CurrentStep == MiniGolfTutorialManager.TutorialStep.PowerUpUsing)
                    {
                        canChangeStepToPowerUpRedo = true;
                    }
                }
                ManageUpdateOnMovePhase();
                break;
        }
        // Once a power-up has been chosen during the PowerUpMenu tutorial step, that step's world
        // object is hidden.
        if(mGTM.IsTutorial && mGTM.CurrentStep == MiniGolfTutorialManager.TutorialStep.PowerUpMenu)
        {
            if(CurrentPowerUp != null)
            {
                mGTM.currentTutorial[(int)mGTM.CurrentStep].HideWorldObject();
            }
        }
    }
    /// <summary>
    /// Prices the restart button in the pause menu. A daily-quest track costs 2 energy, and
    /// otherwise course 0 costs 1 and any other course costs 2. The button is enabled only when the
    /// player's energy covers that cost, the same rule Reset uses to debit.
    /// </summary>
    public void Pause()
    {
        loader.AManager.Pause();
        if (CurrentTrackIsDailyQuest())
        {
            if (ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == XMLStructure.Currencies.TypeOfCurrency.Energy).Amount >= 2)
            {
                resetInPauseMenu.GetComponent<Button>().interactable = true;
            }
            else
            {
                resetInPauseMenu.GetComponent<Button>().interactable = false;
            }
            resetInPauseMenu.transform.FindChild("Bubble").FindChild("Price").GetComponent<Text>().text = "-2";
        }
        else
        {
            if (ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == XMLStructure.Currencies.TypeOfCurrency.Energy).Amount >= (loader.course == 0 ? 1 : 2))
            {
                resetInPauseMenu.GetComponent<Button>().interactable = true;
            }
            else
            {
                resetInPauseMenu.GetComponent<Button>().interactable = false;
            }
            resetInPauseMenu.transform.FindChild("Bubble").FindChild("Price").GetComponent<Text>().text = "-" + (loader.course == 0 ? 1 : 2);
        }
        AManager.Play("pause", true);
        if (mGTM.IsTutorial)
        {
            mGTM.Pause();
        }
        else
        {
            InventoryPowerUp.SetActive(false);
        }
        // A time scale of 0 freezes physics and scaled timers. PowerUpSelection being true keeps
        // the selection ring hidden.
        Time.timeScale = 0;
        PowerUpSelection = true;
    }

    public void Resume()
    {
        AManager.Stop();
        loader.AManager.Resume();
        if (mGTM.IsTutorial)
        {
            mGTM.Resume();
        }
        PowerUpSelection = false;
        Time.timeScale = 1;
    }

    /// <summary>
    /// Debits energy by the same rule Pause displays: 2 on a daily-quest track, otherwise 1 on
    /// course 0 and 2 elsewhere. For example, course 1 outside a quest costs 2. If DebitCurrency
    /// returns false, nothing changes.
    /// </summary>
    public void Reset()
    {
        int nrj = 0;
        if (CurrentTrackIsDailyQuest())
        {
            nrj = 2;
        }
        else
        {
            if (loader.course == 0)
                nrj = 1;
            else
                nrj = 2;
        }
        if (ProfileManager.DebitCurrency(XMLStructure.Currencies.TypeOfCurrency.Energy, nrj))
        {
            canChangeStepToPowerUpRedo = false;
            // Calls OnDisable then OnEnable directly, restarting the hole without deactivating the
            // object. This refetches BallPositionArea and zeroes nbShot.
            OnDisable();
            OnEnable();
            // Undoes the collider disable from BallPlacement on the freshly fetched start floor.
            BallPositionArea.GetComponent<Collider>().enabled = true;
            loader.PowerUpCanvas.SetActive(true);
            loader.InitTabInGame();
            loader.InitWinScreen();
            if(mGDM != null)
            {
                if(mGDM.currentDailyQuest != null && mGDM.currentDailyQuest.Course != null)
                {
                    mGDM.checkDQ = true;
                }
            }
            WinCanvas.SetActive(false);
            // Closes the pause menu, which is the reset button's grandparent, and shows the pause
            // button's container again.
            resetInPauseMenu.transform.parent.parent.gameObject.SetActive(false);
            PauseGameObject.transform.parent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Blocked once the ball has won. Otherwise the ball and camera return to the positions saved
    /// at the last launch, physics is reset and play returns to BallSelection. nbShot is not
    /// decremented, so the replayed shot still counts.
    /// </summary>
    public void ReDoLastShot()
    {
        if (cST != null)
        {
            if (cST.Win)
                return;
        }
        cST.DoKinematic(false);
        CurrentCameraHolder.InterruptFocus();
        CurrentCameraHolder.Move(LastShotCameraPosition);
        Ball.transform.position = LastShotBallPosition;
        mGH.LaunchDelayHandler(0.25f);
        if (cST != null)
        {
            cST.Reset();
        }
        CurrentGamePhase = GamePhase.BallSelection;
        if (CurrentPowerUp != null)
        {
            CurrentPowerUp = null;
        }
        BallIsSelected = false;
        currentPower = 0;
    }

    /// <summary>
    /// Enters PowerPhase when the ray hit an object named like the ball, or when the hit's x and z
    /// fall inside the selection image's rect. Both cases apply only during BallSelection.
    /// </summary>
    public void ClickOn(RaycastHit obj)
    {
        if (obj.transform.name == Ball.name && CurrentGamePhase == GamePhase.BallSelection)
        {
            BallIsSelected = true;
            CurrentGamePhase = GamePhase.PowerPhase;
            Ball.transform.forward = Vector3.forward;
        }
        else
        {
            Rect r = mGBS.BallSelection.GetComponent<Image>().rectTransform.rect;
            if (r.Contains(new Vector2(obj.point.x, obj.point.z))
                 && CurrentGamePhase == GamePhase.BallSelection)
            {
                BallIsSelected = true;
                CurrentGamePhase = GamePhase.PowerPhase;
                Ball.transform.forward = Vector3.forward;
            }
        }
    }

    /// <summary>
    /// The corners are refreshed on every call, even outside BallSelection. GetWorldCorners gives
    /// bottom-left, top-left, top-right, bottom-right, and each corner then passes through
    /// ScreenToWorldPoint.
    /// </summary>
    public void ClickBallSelection()
    {
        Vector3[] v = new Vector3[4];
        mGBS.BallSelection.GetComponent<Image>().rectTransform.GetWorldCorners(v);
        tab = new Vector3[4];
        for (int i = 0; i < v.Length; i++)
        {
            tab[i] = Camera.main.ScreenToWorldPoint(v[i]);
        }
        if (CurrentGamePhase == GamePhase.BallSelection)
        {
            // A two-finger touch is treated as a camera gesture and does not select the ball.
            if (Application.isMobilePlatform && Input.touchCount >= 2)
                return;
            BallIsSelected = true;
            cST.PlaySound("selected", true);
            CurrentGamePhase = GamePhase.PowerPhase;
            Ball.transform.forward = Vector3.forward;
        }
    }

    /// <summary>
    /// Returns true only when a shot is launched. In PowerPhase, releasing on the ball or inside
    /// the selection area cancels back to BallSelection. Otherwise a non-zero Coefficient from a
    /// previous HoldWithBall launches the ball, while a zero one leaves play in PowerPhase.
    /// </summary>
    public bool ClickUp(RaycastHit obj)
    {
        if (CurrentGamePhase == GamePhase.BallSelection || CurrentGamePhase == GamePhase.OnMovePhase)
            return false;
        if (CurrentGamePhase == GamePhase.PowerPhase)
        {
            if (obj.transform.name == Ball.name)
            {
                BallIsSelected = false;
                Ball.transform.forward = Vector3.forward;
                CurrentGamePhase = GamePhase.BallSelection;
            }
            else if (obj.point.x < tab[0].x && obj.point.x > tab[1].x
                     && obj.point.z > tab[1].z && obj.point.z < tab[2].z)
            {
                BallIsSelected = false;
                Ball.transform.forward = Vector3.forward;
                CurrentGamePhase = GamePhase.BallSelection;
            }
            else if (cST != null)
            {
                if (cST.Coefficient != Vector3.zero)
                {
                    if (cST.IsKinematic())
                    {
                        // The ball is held kinematic while waiting in BallSelection, so it must be
                        // made dynamic before launching.
                        cST.DoKinematic(false);
                    }

                    cST.Launch = true;
                    cST.Drawer.SetActive(false);
                    mGA.Reset();
                    ++nbShot;
                    // Saved in the same call that sets Launch, before physics has moved the ball,
                    // so these are the pre-shot positions.
                    LastShotBallPosition = Ball.transform.position;
                    LastShotCameraPosition = CurrentCameraHolder.transform.position;

                    CurrentGamePhase = GamePhase.OnMovePhase;
                    if (CurrentPowerUp != null)
                    {
                        CurrentPowerUp.Used();
                    }
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Called while dragging, and ignored during two-finger touches or while the ball moves.
    /// Dragging inside the selection area shows the ring and clears the arrow instead of aiming.
    /// </summary>
    public void HoldWithBall(RaycastHit obj)
    {
        if (Application.isMobilePlatform && Input.touchCount >= 2 || cST.OnMove == true)
            return;
        if (CurrentGamePhase == GamePhase.PowerPhase)
        {
            if (obj.point.x < tab[0].x && obj.point.x > tab[1].x
                && obj.point.z > tab[1].z && obj.point.z < tab[2].z)
            {
                mGBS.DrawSelection(Ball.transform);
                mGBS.BallSelection.SetActive(true);
                mGA.Reset();
                return;
            }
        }
        mGBS.BallSelection.SetActive(false);
        mGA.ArrowImage.SetActive(true);
        if (CurrentGamePhase == GamePhase.PowerPhase)
        {
            // Planar distance between the finger and the ball. For a ball at (0,0) and a hit at
            // (0,-3) it is 3, and the direction ball minus hit is +z, so pulling back aims the
            // shot forward.
            Vector2 tmp = new Vector2(obj.point.x, obj.point.z);
            Vector2 dist2 = new Vector2(Ball.transform.position.x, Ball.transform.position.z);
            float dist = Vector2.Distance(tmp, dist2);
            // The arrow is drawn with currentPower from the previous call, because
            // CalcDataForPreview updates it afterwards.
            mGA.DrawArrow(Ball.transform, obj, currentPower / MaxPower, currentPower / originalMaxPower, true);
            if (CurrentPowerUp != null && CurrentPowerUp is PowerUpAim)
            {
                PowerUpAim aim = (PowerUpAim)CurrentPowerUp;
                if (aim.drawAim)
                {
                    aim.DrawAim(Ball.transform, Ball.transform.position - obj.point);
                }
            }
            CalcDataForPreview(dist, Ball.transform.position - obj.point);
        }
    }

    /// <summary>
    /// Advances the tutorial, then fills the win or loss screen. Reward rows are indexed by shots
    /// over the track's minShot, and nothing is paid beyond minShot + 5.
    /// </summary>
    public override void ShowResult(bool result)
    {
        if(mGTM.IsTutorial)
        {
            if(mGTM.CurrentStep > MiniGolfTutorialManager.TutorialStep.EndFirstPart)
            {
                mGTM.Finished();
            }
            else
            {
                mGTM.BallPlacementSecondPart();
            }
        }
        base.ShowResult(result);
        if (result)
        {
            int sc = 0;
            if (nbShot <= loader.currentReward.minShot + 5)
            {
                // A result better than the minimum is counted as the minimum, so the row index
                // nbShot - minShot is never negative here.
                if (nbShot < loader.currentReward.minShot)
                {
                    nbShot = (uint)loader.currentReward.minShot;
                }
                // With a stored record, goal is the index of the first already-validated reward,
                // so only rows worse than that are paid. If none is validated, FindIndex gives -1
                // and the loop adds nothing.
                int goal = loader.currentReward.value.Count;
                if (loader.rew != null)
                {
                    goal = loader.rew.FindIndex(x => x.validate == true);
                }
                // With minShot 2, five values, no record and nbShot 3, i runs from 1 to 4. Rows 1
                // to 4 get the "best" mark, row 1 also gets the rays, and sc is value[1] plus
                // value[2], value[3] and value[4].
                for (int i = (int)(nbShot - loader.currentReward.minShot); i < goal; i++)
                {
                    if (i == nbShot - loader.currentReward.minShot)
                    {
                        loader.RowWinScreen[i].transform.FindChild("best").FindChild("fx_rays").gameObject.SetActive(true);
                    }
                    loader.RowWinScreen[i].transform.FindChild("best").gameObject.SetActive(true);
                    sc += loader.currentReward.value[i];
                }

                Vector3 vel = loader.NewBestScore.rectTransform.localPosition;
                // Shifts the new-best marker left by one row width per extra shot. For example, 2
                // extra shots with 100-unit rows gives x = -200.
                vel.x = -((int)nbShot - loader.currentReward.minShot) * loader.NewBestScore.rectTransform.rect.width;
                loader.NewBestScore.rectTransform.localPosition = vel;

                // Shown when this beat the stored best count, or when no best is stored (0).
                if (nbShot < loader.bShot || loader.bShot == 0)
                {
                    loader.NewBestScore.gameObject.SetActive(true);
                }
                // Indexes rew at nbShot - minShot, so the record must hold more entries than that
                // offset. Gold is credited only if that row was not already earned.
                if (loader.rew == null || !loader.rew[(int)nbShot - loader.currentReward.minShot].validate)
                {
                    // GetBestShot returns a reward index or 10, and it is compared with a shot
                    // count here. With no record it is 10, so any nbShot under 10 plays the
                    // highscore sound.
                    int best = GetBestShot();
                    if (nbShot < best)
                    {
                        AManager.Play("highscore", true);
                    }
                    else
                        AManager.Play("reward", true);
                    loader.GoldWinScreen.text = sc.ToString();
                    ProfileManager.CreditCurrency(XMLStructure.Currencies.TypeOfCurrency.Soft, sc);
                    GPGSCenter.RequestAutoSave(0.2f);
                }
                else
                {
                    AManager.Play("victory", true);
					loader.GoldWinScreen.text = "0";
                }
            }
            else
            {
                AManager.Play("victory", true);

            }
            if (WinCanvasBtns == null)
            {
                WinCanvasBtns = WinCanvas.transform.FindChild("buttons");
            }
            // Price labels on the win screen: next costs 3 on course 0 and 4 elsewhere, retry
            // costs 1 or 2.
            WinCanvasBtns.FindChild("bubble_next").FindChild("Text").GetComponent<Text>().text = "- " + (loader.course == 0 ? 3 : 4);
            WinCanvasBtns.FindChild("bubble_retry").FindChild("Text").GetComponent<Text>().text = "- " + (loader.course == 0 ? 1 : 2);
            WinCanvas.SetActive(true);
            CanvasFixedSize.SetActive(false);
            GPGSCenter.RequestAutoSave(0.2f);
        }
        else
        {
            // On a loss the track audio pauses, the defeat sound plays and the retry button is
            // priced with the same energy rule as Pause.
            loader.AManager.Pause();
            AManager.Play("defeat", true);
            LooseCanvas.SetActive(true);
            #region checkCurrency
            if (retryInLoose != null)
            {
                if (CurrentTrackIsDailyQuest())
                {
                    if (ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == XMLStructure.Currencies.TypeOfCurrency.Energy).Amount >= 2)
                    {
                        retryInLoose.interactable = true;
                    }
                    else
                    {
                        retryInLoose.interactable = false;
                    }
                    retryInLoose.transform.FindChild("Bubble").FindChild("Price").GetComponent<Text>().text = "-2";
                }
                else
                {
                    if (ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == XMLStructure.Currencies.TypeOfCurrency.Energy).Amount >= (loader.course == 0 ? 1 : 2))
                    {
                        retryInLoose.interactable = true;
                    }
                    else
                    {
                        retryInLoose.interactable = false;
                    }
                    retryInLoose.transform.FindChild("Bubble").FindChild("Price").GetComponent<Text>().text = "-" + (loader.course == 0 ? 1 : 2);
                }
            }

            #endregion
            CanvasFixedSize.SetActive(false);
        }
    }

    private void Unlock()
    {
        if (loader.index == LoadMiniGolf.MaxTrackPerCourse - 1)
        {
            if (loader.course < refProfileManager.CourseThemeLock.Count)
            {
                var NewC = refProfileManager.CourseThemeLock[loader.course].transform.FindChild("Button");
                if (NewC != null)
                {
                    NewC.GetComponent<Button>().interactable = true;
                }
            }
        }
        else if (MiniGolfProfileManager.GetBestShot(loader.course, loader.index + 1) == 0 && loader.course < refProfileManager.TrackSelectionParent.Count)
        {
            var NBloc = refProfileManager.TrackSelectionParent[loader.course].transform.FindChild("tracks").FindChild((loader.index + 2).ToString());
            if (NBloc != null)
            {
                NBloc.GetComponent<Button>().interactable = true;
            }
        }
    }


    private void CheckBallInGameArea()
    {
        MeshCollider Area = loader.Track.GetComponent<MeshCollider>();
        if (Area == null || CurrentGamePhase != GamePhase.BallSelection)
        {
            return;
        }
        if (Ball.transform.position.x < Area.bounds.min.x || Ball.transform.position.x > Area.bounds.max.x || Ball.transform.position.z < Area.bounds.min.z || Ball.transform.position.z > Area.bounds.max.z)
        {
            ReDoLastShot();
        }
    }

    /// <summary>
    /// Finds the first module whose name contains "end" and tests whether the lowest corner of the
    /// ball's renderer bounds lies inside any of its child renderers' bounds. Detection counts in
    /// any phase, but halving happens only during BallSelection.
    /// </summary>
    private void CheckDistanceBallEndPoint()
    {
        GameObject endModule = loader.module.Find(x => x.name.Contains("end"));
        if(endModule != null)
        {
            Renderer[] r = endModule.GetComponentsInChildren<Renderer>();
            bool detect = false;
            foreach(Renderer rr in r)
            {
                Bounds bounds = rr.bounds;
                if (bounds.Contains(Ball.GetComponent<Renderer>().bounds.min))
                {
                    detect = true;
                    if (CurrentGamePhase == GamePhase.BallSelection)
                    {
                        // This guard makes the halving happen once. Later frames see MaxPower
                        // already halved until the ball leaves and the values are restored.
                        if (MaxPower == originalMaxPower)
                        {
                            MaxPower = originalMaxPower * 0.5f;
                            PowerPerUnitOfSquareDistance = originalPowerPerUnitOfSquareDistance * 0.5f;
                            if (!CurrentCameraHolder.OnFocus && !CurrentCameraHolder.LerpTranslation)
                            {
                                // The camera pans to height 20 and keeps its z. Its x is the end
                                // module's x plus 6 when the module's local y rotation is strictly
                                // between 0 and 270, and plus 10 otherwise.
                                if (endModule.transform.localEulerAngles.y > 0 && endModule.transform.localEulerAngles.y < 270)
                                    CurrentCameraHolder.Move(new Vector3(endModule.transform.position.x + 6, 20, CurrentCameraHolder.transform.position.z));
                                else
                                    CurrentCameraHolder.Move(new Vector3(endModule.transform.position.x + 10, 20, CurrentCameraHolder.transform.position.z));
                                CurrentCameraHolder.ignoreBorder = true;
                                mGH.LaunchDelayHandler(0.25f);
                            }
                        }
                    }
                }
            }
            if(!detect)
            {
                if(MaxPower != originalMaxPower)
                {
                    MaxPower = originalMaxPower;
                    PowerPerUnitOfSquareDistance = originalPowerPerUnitOfSquareDistance;
                }
            }
        }
    }
    /// <summary>
    /// Does nothing while the ball moves. Otherwise it hides the aim, checks for a loss, clears a
    /// leftover arrow, freezes the ball and shows the selection ring unless the game is paused.
    /// </summary>
    private void ManageUpdateBallSelection()
    {
        if (this.cST.OnMove == true)
            return;
        if (CurrentPowerUp != null && CurrentPowerUp is PowerUpAim)
        {
            ((PowerUpAim)CurrentPowerUp).AimImage.SetActive(false);
        }
        // Because nbShot is unsigned, with maxNbShots 7 this fires at nbShot 7. Setting the phase
        // to None stops this from repeating each frame.
        if (this.nbShot > maxNbShots - 1 && cST != null)
        {
            if (!this.cST.Win)
            {
                this.ShowResult(false);
                loader.PowerUpCanvas.SetActive(false);
                CurrentGamePhase = GamePhase.None;
                return;
            }
        }
        if (cST != null && cST.Coefficient != Vector3.zero)
        {
            cST.Drawer.SetActive(false);
            mGA.Reset();
        }
        // The ball is held kinematic while waiting, unless a launch is already flagged.
        if (!cST.IsKinematic() && !cST.Launch)
        {
            cST.DoKinematic(true);
        }
        if (PowerUpSelection == false)
        {
            if (mGTM.IsTutorial)
            {
                // On the tutorial's own track during the power-up steps, this returns before the
                // ring is drawn.
                if (mGTM.CurrentStep == MiniGolfTutorialManager.TutorialStep.PowerUpChoose || mGTM.CurrentStep == MiniGolfTutorialManager.TutorialStep.PowerUpMenu)
                {
                    if (((MiniGolfTutorial)mGTM.currentTutorial[(int)MiniGolfTutorialManager.TutorialStep.PowerUpMenu]).index == loader.index)
                    {
                        return;
                    }
                }
            }
            mGBS.BallSelection.SetActive(true);
            this.mGBS.DrawSelection(Ball.transform);
        }
        else
        {
            mGBS.BallSelection.SetActive(false);
        }
    }
    /// <summary>
    /// Shows the aim image for an aim power-up that has drawing enabled.
    /// </summary>
    private void ManageUpdatePowerPhase()
    {
        if (CurrentPowerUp != null && CurrentPowerUp is PowerUpAim)
        {
            PowerUpAim aim = (PowerUpAim)CurrentPowerUp;
            if (aim.drawAim)
            {
                aim.AimImage.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Hides the ring and stops any aim power-up while the ball rolls. When physics reports
    /// MoveCanBeStop and the ball is no longer moving, the flag is cleared so this runs once, and
    /// play returns to BallSelection.
    /// </summary>
    private void ManageUpdateOnMovePhase()
    {
        if (mGBS.BallSelection.activeSelf)
        {
            mGBS.BallSelection.SetActive(false);
        }
        if (CurrentPowerUp != null && CurrentPowerUp is PowerUpAim)
        {
            PowerUpAim aim = (PowerUpAim)CurrentPowerUp;
            if (aim.drawAim)
            {
                aim.StopPowerUp();
            }

        }
        if (cST != null)
        {
            if (cST.MoveCanBeStop && !cST.OnMove)
            {
                cST.MoveCanBeStop = false;
                CurrentGamePhase = GamePhase.BallSelection;
                CurrentCameraHolder.GetComponent<MiniGolfCamera>().InterruptFocus();
                if (CurrentPowerUp != null)
                {
                    if (CurrentPowerUp is PowerUpMagnet)
                    {
                        PowerUpMagnet mag = (PowerUpMagnet)(CurrentPowerUp);
                        if (mag.addForce)
                        {
                            mag.StopPowerUp();
                        }
                    }
                    // Clearing through the property also calls StopPowerUp on the power-up,
                    // including a magnet stopped just above.
                    CurrentPowerUp = null;
                }
            }
        }
    }
    /// <summary>
    /// Power grows with drag distance and shrinks as the camera rises above its lowest allowed
    /// height. For example, distance 4, multiplier 1, CameraLimitMin.y 2 and camera height 8 give
    /// 1, which is then clamped to MaxPower.
    /// </summary>
    private void CalcDataForPreview(float dist, Vector3 forward)
    {
        float power = dist * PowerPerUnitOfSquareDistance * CurrentCameraHolder.CameraLimitMin.y / CurrentCameraHolder.transform.position.y;
        currentPower = power > MaxPower ? MaxPower : power;
        // The aim direction is flattened so the ball faces along the ground plane.
        forward.y = 0;
        Ball.transform.forward = forward;
        if (cST != null)
        {
            cST.Drawer.SetActive(true);
            mGA.ArrowImage.SetActive(true);
            // This non-zero Coefficient is what ClickUp checks before launching.
            cST.Coefficient = new Vector3(0, 0, currentPower);
        }
    }
    private IEnumerator DelayForInitGamePhase(float t)
    {
        yield return new WaitForSeconds(t);
        CurrentGamePhase = GamePhase.Wait;
    }

    /// <summary>
    /// True only when mGDM exists, the daily quest system is running, a quest is set and the
    /// quest's 1-based Track equals loader.index + 1. For example, Track 3 matches index 2.
    /// </summary>
    private bool CurrentTrackIsDailyQuest()
    {
        if(mGDM != null)
        {
            if (CityBuilderDailyQuest.Instance.DailyQuestUpAndRunning())
            {
                if (mGDM.currentDailyQuest != null)
                {
                    int track = System.Convert.ToInt32(mGDM.currentDailyQuest.Track);
                    if (track - 1 == loader.index)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Returns the index of the first validated reward, or 10 when there is no record or none is
    /// validated.
    /// </summary>
    private int GetBestShot()
    {
        if (loader.rew == null)
        {
            return 10;
        }
        for (int i = 0; i < loader.rew.Count; i++)
        {
            if (loader.rew[i].validate)
            {
                return i;
            }
        }
        return 10;
    }

    /// <summary>
    /// Builds camera limits from the combined bounds of the track renderers, skipping names that
    /// contain "props" or "target". A default Bounds starts as a zero-size box at the origin, so
    /// the origin is always included.
    /// </summary>
    protected override void InitCamera()
    {
        Bounds bounds = new Bounds();
        foreach (Renderer r in TrackParent.GetComponentsInChildren<Renderer>())
        {
            if (!r.name.Contains("props") && !r.name.Contains("target"))
            {
                bounds.Encapsulate(r.bounds);
            }
        }
        CurrentCameraHolder.CameraLimitMin = new Vector3(bounds.min.x + 5f, 2 * CurrentCameraHolder.PinchSpeed, bounds.min.z);
        // Max x is 20 when the track ends before x 7.5, and otherwise the track's max x plus 12.
        // Max height is 6 PinchSpeed steps for tracks up to z 25, and 7 beyond that.
        CurrentCameraHolder.CameraLimitMax = new Vector3(bounds.max.x < 7.5f ? 20f : bounds.max.x + 12f, bounds.max.z <= 25f ? 6 * CurrentCameraHolder.PinchSpeed : 7 * CurrentCameraHolder.PinchSpeed, bounds.max.z);
        CurrentCameraHolder.yBlockPan = CurrentCameraHolder.CameraLimitMax.y + 1f;
        CurrentCameraHolder.transform.position = loader.CameraInitialPos;

        //bools
        CanPanX = bounds.size.x > 10;
        CurrentCameraHolder.followOnX = CanPanX;
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        float aspectWidth = screenWidth / screenHeight;
        // Vertical field of view is 50 divided by the aspect ratio. For 1920x1080 the aspect is
        // about 1.78, giving about 28.1 degrees, so wider screens get a narrower vertical view.
        float aspectHeight = 50f / aspectWidth;

        Camera.main.fieldOfView = aspectHeight;
    }

    /// <summary>
    /// For a daily quest with a Course, it only reports the quest result and returns early, with no
    /// record, no rewards and no phase change except for target quests. Otherwise it records the
    /// track, shows the win screen, updates the profile and stops the phase loop.
    /// </summary>
    protected void Win()
    {
        cST.Reset();
        if (mGDM != null)
        {
            if (mGDM.currentDailyQuest != null)
            {
                if (mGDM.currentDailyQuest.Course != string.Empty)
                {
                    // Daily Quest
                    switch (mGDM.currentDailyQuest.Obj)
                    {
                        case XMLStructure.MiniGolfDailyQuest.DailyQuest.TypeOfDaily.shot:
                            if (mGDM.currentDailyQuestCompleted)
                            {
                                mGDM.DisplayResultDQ(true);
                            }
                            else
                            {
                                mGDM.DisplayResultDQ(false);
                            }
                            break;
                        case XMLStructure.MiniGolfDailyQuest.DailyQuest.TypeOfDaily.timer:
                            // Parsed with the current culture, so the quest's Value must use that
                            // culture's decimal format.
                            if (mGDM.timer <= float.Parse(mGDM.currentDailyQuest.Value))
                            {
                                mGDM.DisplayResultDQ(true);
                            }
                            else
                            {
                                mGDM.DisplayResultDQ(false);
                            }
                            break;
                        case XMLStructure.MiniGolfDailyQuest.DailyQuest.TypeOfDaily.target:
                            CurrentGamePhase = GamePhase.BallSelection;
                            break;
                    }
                    return;
                }
            }
        }
        // Index is stored modulo MaxTrackPerCourse, and each reward i is validated when nbShot <=
        // minShot + i. For example, minShot 3, four rewards and nbShot 4 give false, true, true,
        // true.
        XMLStructure.MiniGolfProfile.TrackRecord tr = new XMLStructure.MiniGolfProfile.TrackRecord();
        tr.Course = loader.course.ToString();
        tr.Index = (loader.index % LoadMiniGolf.MaxTrackPerCourse).ToString();
        tr.BestNbShots = (int)nbShot;
        tr.Rewards = new List<XMLStructure.MiniGolfProfile.Reward>();
        for (int i = 0; i < loader.currentReward.value.Count; i++)
        {
            XMLStructure.MiniGolfProfile.Reward r = new XMLStructure.MiniGolfProfile.Reward();
            if (nbShot <= loader.currentReward.minShot + i)
            {
                r.validate = true;
            }
            tr.Rewards.Add(r);
        }
        // Runs before UpdateMiniGolfProfile, and it may raise nbShot to minShot, which the cup
        // check below relies on.
        ShowResult(true);

        refProfileManager.UpdateMiniGolfProfile(tr, null, mGTM.CurrentStep);
        if (mGDM != null)
        {
            // Only a quest button that is currently disabled is touched. It is enabled once the
            // daily quest system runs and the stored tutorial step is Ended.
            if (!mGDM.questButton.interactable)
            {
                if (CityBuilderDailyQuest.Instance.DailyQuestUpAndRunning())
                {
                    if (CityBuilderProfileManager.miniGolfProfile.MiniGolfTutorialStep != MiniGolfTutorialManager.TutorialStep.Ended)
                    {
                        mGDM.questButton.interactable = false;
                    }
                    else
                    {
                        mGDM.questButton.interactable = true;
                    }
                }
            }
        }

        if (loader.rew == null)
        {
            // With no stored record, the full cup shows at exactly minShot. Because ShowResult
            // already raised lower counts to minShot, fewer shots also match.
            if (nbShot == loader.currentReward.minShot)
            {
                CupFullCompletion.SetActive(true);
                AManager.Play("reward", true);
            }
            else
            {
                CupFullCompletion.SetActive(false);
            }
        }
        else
        {
            // With a record, the full cup shows only when no reward is left unvalidated.
            if (loader.rew.Find(x => x.validate == false) == null)
            {
                CupFullCompletion.SetActive(true);
				AManager.Play("reward",true);
            }
            else
            {
                CupFullCompletion.SetActive(false);
            }
        }

        refProfileManager.Unlock(loader.course, loader.index);
        loader.PowerUpCanvas.SetActive(false);
        CurrentGamePhase = GamePhase.None;
    }

    #region UNET
    void UNetVersion()
    {

    }

    /// <summary>
    /// Writes nothing of its own and returns the base result unchanged, since retVal starts false.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool retVal;

        retVal = false;

        retVal = base.OnSerialize(writer, forceAll) || retVal;

        return retVal;
    }

    /// <summary>
    /// Reads nothing beyond what the base class deserializes.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);


    }
    #endregion
}
