/*
 * Runs a two-player petanque match as a phase machine driven from LateUpdate. OnEnable loads the
 * shot presets and theme, picks who starts and hands that player the jack. Each phase then leads
 * to the next: None plays the round interlude, Wait sets up a turn (or schedules the AI's release
 * through DelayIAAnim), BallSelection and PowerPhase pass input to the current player, and
 * OnMovePhase waits for the balls to stop before routing to ManageJackShot or ManageBallShot.
 * Every Update, WhoWin finds the ball nearest the jack and the markers are drawn from it. When
 * both players run out of balls, calcScore adds points and either ShowResult ends the match or
 * NextGame starts another round.
 */
using System.Collections;
using System.Collections.Generic;
using static NetworkLowAPI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static XMLStructure.Currencies;
using static XMLStructure.Petanque;

public class PetanqueManager : GameManager
{
    /// <summary>
    /// The numeric order matters: Update compares phases with &gt; None and &lt;= BallSelection, so
    /// the turn indication is shown only during Wait and BallSelection.
    /// </summary>
    public enum GamePhase
    {
        None = -1,
        Wait = 0,
        BallSelection = 1,
        PowerPhase = 2,
        OnMovePhase = 3
    }

    /// <summary>
    /// Tutorial driver; many input handlers below read its CurrentStep and advance or rewind it.
    /// </summary>
    public PetanqueTutorialManager PTM;

    /// <summary>
    /// Read by the LateUpdate switch and written by the input handlers and by ManageWait,
    /// ManageInterlude, ManageJackShot, ManageBallShot and ChangePlayer.
    /// </summary>
    public GamePhase CurrentGamePhase;

    /// <summary>
    /// Indexed as a pair: Players[1] is always cast to PetanqueIAManager, and the opponent of any
    /// index is reached with (id + 1) % 2.
    /// </summary>
    public PetanquePlayerBehaviour[] Players;

    public PetanqueHandler PH;

    /// <summary>
    /// Reference point for every distance in WhoWin, calcScore, DrawSprite and DrawWinCircle; when
    /// its tag becomes "Out", Update starts a penalty round.
    /// </summary>
    public BallPhysic Jack;

    public GameObject JackArrow;

    public GameObject JackCircle;

    public GameObject PrecisionCircle;

    public GameObject BallLead;

    public SpriteRenderer BallWinCircle;

    /// <summary>
    /// calcScore marks a player as winner once their total reaches this value or more.
    /// </summary>
    public int LimitMaxScore = 6;

    public GameObject EndScreen;

    public GameObject ParentAngleAnim;

    public Animator Interlude;

    public RuntimeAnimatorController[] InterludeAnim;

    public Text WhoWinText;

    public Text IndicationText;

    public Text ScoreText;

    /// <summary>
    /// Passed with MaxPower and PrecisionCircle to the current player's InitTurn in ManageWait.
    /// </summary>
    public float PowerPerUnitOfSquareDistance;

    public float MaxPower;

    public Transform ParentTheme;

    public GameObject btnResetPause;

    public GameObject fxRays;

    public GameObject OrthoCam;
    /// <summary>
    /// Shot presets loaded in OnEnable. CurrentAngleID indexes into this list, and index 3 is
    /// selected whenever the starter is set up to throw the jack.
    /// </summary>
    private List<ShotTweak> ShotTweak;
    private int currentTheme;
    /// <summary>
    /// Index of the current player's preset in ShotTweak; ChangeAngle() wraps it back to 0 after
    /// the last entry.
    /// </summary>
    private int CurrentAngleID;

    /// <summary>
    /// Player and ball index of the ball nearest the jack, recomputed every Update by WhoWin; both
    /// stay -1 while no ball is tagged "InGame".
    /// </summary>
    private int aheadPlayerID = -1;

    private int aheadBallID = -1;

    /// <summary>
    /// Player on turn when the jack went out; NextGame(true) consumes it and sets it back to -1.
    /// </summary>
    private int playerIDPenality = -1;
    /// <summary>
    /// Player who starts the next round; NextGame and OnEnable copy it into CurrentPlayerID.
    /// </summary>
    private int WhoStart;

    /// <summary>
    /// Rounds already finished: 0 means the first round, and the texts display nbGame + 1.
    /// </summary>
    private int nbGame;

    /// <summary>
    /// Set by ManageBallShot once a thrown ball ends up "InGame", and cleared at every round or
    /// match reset, so the win circle only appears after the first scoring ball.
    /// </summary>
    private bool canDrawWinCircle;
    public int CurrentPlayerID
    {
        get;
        set;
    }

    /// <summary>
    /// Set when the tutorial's second part ends in ChangePlayer; ShowResult then sends a tutorial
    /// analytics request.
    /// </summary>
    private bool firstGame;

    private void Update()
    {
        // The label is rebuilt only when empty, so it is formatted once for each stretch of
        // Wait/BallSelection and cleared in every other phase.
        if (IndicationText.text != null && CurrentGamePhase > GamePhase.None && CurrentGamePhase <= GamePhase.BallSelection)
        {
            if (IndicationText.text == string.Empty)
            {
                IndicationText.text = string.Format("{0}{1}", Localization.Instance.GetLabel("petanque_ingame_player_turn"), CurrentPlayerID + 1);
                // Short-circuit evaluation means the cast runs only for player 1; the indication
                // is hidden while the AI plays.
                if (CurrentPlayerID == 1 && ((PetanqueIAManager)Players[CurrentPlayerID]).isIA)
                {
                    IndicationText.transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    IndicationText.transform.parent.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            IndicationText.text = string.Empty;
            IndicationText.transform.parent.gameObject.SetActive(false);
        }
        // The player on turn is recorded before Reset and NextGame(true), so the penalty goes to
        // them and the opponent starts. The tag is restored afterwards so this branch does not
        // fire again on the next frame.
        if (Jack.tag == "Out")
        {
            playerIDPenality = CurrentPlayerID;
            Reset();
            NextGame(true);
            Jack.tag = "CanBeHit";
        }
        // Besides finding the leader, WhoWin also stops and hides every ball tagged "Out".
        WhoWin(out aheadPlayerID, out aheadBallID);
        if (aheadPlayerID != -1 && aheadBallID != -1)
        {
            // The lead sprite follows any leading ball, but the win circle waits for
            // canDrawWinCircle.
            if (canDrawWinCircle)
            {
                DrawWinCircle();
            }
            DrawSprite();
        }
        else
        {
            BallWinCircle.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys the instantiated theme and resets the interlude (no controller, hidden, "go" scaled
    /// to zero), so the next OnEnable builds a fresh theme and the interlude starts from scratch.
    /// </summary>
    private void OnDisable()
    {
        if (ParentTheme != null)
        {
            for (int i = 0; i < ParentTheme.childCount; i++)
            {
                DestroyImmediate(ParentTheme.GetChild(i).gameObject);
            }
        }

        if (Interlude != null)
        {
            Interlude.runtimeAnimatorController = null;
            Interlude.gameObject.SetActive(false);
            Interlude.transform.FindChild("go").localScale = Vector3.zero;
        }
    }

    protected override void OnEnable()
    {
        ShotTweak = PetanqueProfileManager.GetShotTweak();
        fxRays.SetActive(false);
        InstantiateTheme();
        // Against the AI, player 0 always starts and the AI's energy cost is debited up front; in
        // a two-player game a coin toss picks the starter.
        if (((PetanqueIAManager)Players[1]).isIA)
        {
            WhoStart = 0;
            ProfileManager.DebitCurrency(TypeOfCurrency.Energy, ((PetanqueIAManager)Players[1]).cost);
        }
        else if (Random.Range(0f, 1f) > .5f)
        {
            WhoStart = 1;
        }
        else
        {
            WhoStart = 0;
        }
        ScoreText.text = string.Format("Score : 0 - 0");
        base.OnEnable();

        // CurrentPlayerID is set only after base.OnEnable, then used at once to give the starter
        // the jack.
        CurrentPlayerID = WhoStart;

        nbGame = 0;

        // The starter's current ball becomes the entry named "Jack", while the other player gets
        // InitBallID and preset 0. ChangeAngle(3) applies preset 3 to the starter's jack, and
        // phase None makes LateUpdate play the opening interlude.
        Players[CurrentPlayerID].CurrentBallID = Players[CurrentPlayerID].Balls.FindIndex(x => x.name == "Jack");
        Players[(CurrentPlayerID + 1) % 2].InitBallID();
        Players[(CurrentPlayerID + 1) % 2].ChangeAngle(ShotTweak[0], 0);

        ChangeAngle(3);
        CurrentGamePhase = GamePhase.None;
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        // The jack arrow shows only while the jack is at rest with z > 0, and its animation
        // restarts whenever it isn't playing.
        if (!Jack.OnMove)
        {
            if (Jack.transform.position.z > 0f)
            {
                JackArrow.transform.position = new Vector3(Jack.transform.position.x, JackArrow.transform.position.y, Jack.transform.position.z);
                JackArrow.SetActive(true);
                if (!JackArrow.GetComponent<BasicAnim>().IsPlaying())
                {
                    JackArrow.GetComponent<SetupAnim>().play = true;
                }
            }
            else
            {
                JackArrow.SetActive(false);
            }
        }
        else
        {
            JackArrow.SetActive(false);
        }
        switch (CurrentGamePhase)
        {
            case GamePhase.None:
                // Once nbGame > 0 and a player has Win set, None stays idle, so no interlude plays
                // behind the end screen.
                if (nbGame > 0 && (Players[0].Win || Players[1].Win))
                {
                    break;
                }
                else
                {
                    if (Interlude != null)
                    {
                        ManageInterlude();
                    }
                }
                break;
            case GamePhase.Wait:
                ManageWait();
                break;
            case GamePhase.BallSelection:
                // During the tutorial, selection before SelectJack forces the step back to
                // Initialisation.
                if (PTM.IsTutorial && PTM.CurrentStep < PetanqueTutorialManager.TutorialStep.SelectJack)
                {
                    PTM.CurrentStep = PetanqueTutorialManager.TutorialStep.Initialisation;
                }
                Players[CurrentPlayerID].ManageUpdateBallSelection();
                Players[CurrentPlayerID].ChangeStatusAngleAnim(true);
                break;
            case GamePhase.PowerPhase:
                // The tutorial leaves the SelectJack step once the charged power exceeds the
                // shot's PowerMin by more than 10.
                if (PTM.IsTutorial && PTM.CurrentStep == PetanqueTutorialManager.TutorialStep.SelectJack && Players[CurrentPlayerID].CurrentPower > Players[CurrentPlayerID].CurrentPetanqueShotTweak.PowerMin + 10)
                {
                    PTM.JackSelected();
                }
                Players[CurrentPlayerID].ChangeStatusAngleAnim(false);
                break;
            case GamePhase.OnMovePhase:
                BallLead.gameObject.SetActive(false);
                // Control is handed on only after the current ball is out or may stop and no
                // "InGame" ball still has velocity. The name "Jack" then decides between jack
                // handling and ball handling.
                if (Players[CurrentPlayerID].GetCurrentBall().BallOut || Players[CurrentPlayerID].GetCurrentBall().MoveCanBeStop)
                {
                    if (!BallMoving())
                    {
                        if (Players[CurrentPlayerID].GetCurrentBall().name == "Jack")
                        {
                            ManageJackShot();
                        }
                        else
                        {
                            Players[CurrentPlayerID].RestoreCoatingBall();
                            ManageBallShot();
                        }
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// For an AI match, result is the player's outcome; ManageBallShot passes false only when the
    /// AI is ahead. In a two-player match it is always true, and the winner text is chosen from
    /// aheadPlayerID.
    /// </summary>
    public override void ShowResult(bool result)
    {
        ((PetanqueIAManager)Players[1]).InitContestScreen(result);
        base.ShowResult(result);
        ScoreText.transform.parent.GetComponent<Animator>().Play("grow_in");
        PetanqueProfileManager.musicManager.Pause();
        // The defeat sound plays only when the AI is ahead; every other outcome gets the victory
        // sound and the ray effect.
        if (((PetanqueIAManager)Players[1]).isIA && aheadPlayerID == 1)
        {
            if (PetanqueProfileManager.soundManager != null)
                PetanqueProfileManager.soundManager.Play("defeat", true);
        }
        else
        {
            if (PetanqueProfileManager.soundManager != null)
                PetanqueProfileManager.soundManager.Play("victory", true);
            fxRays.SetActive(true);
        }
        if (((PetanqueIAManager)Players[1]).isIA)
        {
            Debug.Log(((PetanqueIAManager)Players[1]).GetCurrentIA().Name);
            int index = 0;
            // The retry cost in energy comes from the AI's position in the tweak list: 1→1, 2→2,
            // 3→4, and any other index (including not found, -1) → 0.
            int currentIAIndex = PetanqueProfileManager.GetIATweak().FindIndex(x => x.Name == ((PetanqueIAManager)Players[1]).GetCurrentIA().Name);
            if (currentIAIndex == 1)
            {
                index = 1;
            }
            if (currentIAIndex == 2)
            {
                index = 2;
            }
            if (currentIAIndex == 3)
            {
                index = 4;
            }

            EndScreen.transform.FindChild("bot_holder").FindChild("bubble_retry").FindChild("Text").GetComponent<Text>().text = "- " + index.ToString();
            // A cost of 0 hides the retry bubble. The button is enabled only when the Energy
            // balance covers the cost, so a cost of 4 with 3 energy disables it.
            if (index == 0)
            {
                EndScreen.transform.FindChild("bot_holder").FindChild("bubble_retry").gameObject.SetActive(false);
            }
            else
            {
                EndScreen.transform.FindChild("bot_holder").FindChild("bubble_retry").gameObject.SetActive(true);
            }
            if (ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == TypeOfCurrency.Energy).Amount >= index)
            {
                EndScreen.transform.FindChild("bot_holder").FindChild("btn_retry").GetComponent<Button>().interactable = true;
            }
            else
            {
                EndScreen.transform.FindChild("bot_holder").FindChild("btn_retry").GetComponent<Button>().interactable = false;
            }
            if (!ProfileManager.offline)
            {
                ((Client)NetManager.Instance).SendRequestOfType(Request.TypeOfRequest.PetanqueResult, currentIAIndex + "@" + result);
            }
        }
        else
        {
            EndScreen.transform.FindChild("bot_holder").FindChild("bubble_retry").gameObject.SetActive(false);
        }
        EndScreen.SetActive(true);
        // Phase None together with the Win flag keeps LateUpdate idle behind the end screen.
        CurrentGamePhase = GamePhase.None;
        if (firstGame && !ProfileManager.offline)
        {
            ((Client)NetManager.Instance).SendRequestOfType(Request.TypeOfRequest.Analytics, "PetanqueTuto@" + result);
        }
        string txt = string.Empty;

        // Each message embeds nbGame + 1 between two labels, so a match won in the third round
        // formats with 3.
        if (((PetanqueIAManager)Players[1]).isIA)
        {
            if (result)
            {
                txt = string.Format("{0}{1}{2}", Localization.Instance.GetLabel("petanque_end_win_solo"), nbGame + 1, Localization.Instance.GetLabel("petanque_end_part_2"));
            }
            else
            {
                txt = string.Format("{0}{1}{2}", Localization.Instance.GetLabel("petanque_end_lost"), nbGame + 1, Localization.Instance.GetLabel("petanque_end_part_2"));
            }
        }
        else if (aheadPlayerID == 0)
        {
            txt = string.Format("{0}{1}{2}", Localization.Instance.GetLabel("petanque_end_win_vs_p1"), nbGame + 1, Localization.Instance.GetLabel("petanque_end_part_2"));
        }
        else
        {
            txt = string.Format("{0}{1}{2}", Localization.Instance.GetLabel("petanque_end_win_vs_p2"), nbGame + 1, Localization.Instance.GetLabel("petanque_end_part_2"));
        }
        WhoWinText.text = txt;
        // Only a win against the AI credits the AI's Reward, when positive, and updates the daily
        // quest if this AI is the current petanque target.
        if (result)
        {
            PetanqueIAManager p = (PetanqueIAManager)Players[1];
            if (p.isIA)
            {
                if (p.GetCurrentIA().Reward.Amount > 0)
                {

                    ProfileManager.CreditCurrency(p.GetCurrentIA().Reward);
                    ProfileManager.ExportCurrencies();
                }
                if (CityBuilderDailyQuest.Instance.DailyQuestUpAndRunning() && CityBuilderDailyQuest.Instance.IsCurrentPetanqueTarget(p.GetCurrentIA().Name))
                {
                    CityBuilderDailyQuest.Instance.UpdateDailyQuestProgress(CityBuilderDailyQuest.DailyQuestType.PetanqueTask, true);
                    PetanqueProfileManager.DeactivateDailyTargetImage();
                }
            }
        }
        OrthoCam.SetActive(false);
    }

    /// <summary>
    /// Only stores the id; it takes effect at the next InstantiateTheme, which runs in OnEnable.
    /// </summary>
    public void UseTheme(int id)
    {
        currentTheme = id;
    }

    /// <summary>
    /// Shows the retry cost on the pause button with the same index mapping as ShowResult; the
    /// bubble is hidden when the cost is 0, which includes two-player games.
    /// </summary>
    public void Pause()
    {
        int index = 0;
        if (((PetanqueIAManager)Players[1]).isIA)
        {
            int currentIAIndex = PetanqueProfileManager.GetIATweak().FindIndex(x => x.Name == ((PetanqueIAManager)Players[1]).GetCurrentIA().Name);
            if (currentIAIndex == 1)
            {
                index = 1;
            }
            if (currentIAIndex == 2)
            {
                index = 2;
            }
            if (currentIAIndex == 3)
            {
                index = 4;
            }
            btnResetPause.transform.FindChild("bubble").gameObject.SetActive(true);
            btnResetPause.transform.FindChild("bubble").FindChild("bubble").FindChild("Text").GetComponent<Text>().text = "- " + index.ToString();
        }
        if (index == 0)
        {
            btnResetPause.transform.FindChild("bubble").gameObject.SetActive(false);
        }
        if (ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == TypeOfCurrency.Energy).Amount >= index)
        {
            btnResetPause.GetComponent<Button>().interactable = true;
        }
        else
        {
            btnResetPause.GetComponent<Button>().interactable = false;
        }
        // A zero timeScale also stalls DelayIAAnim, since WaitForSeconds runs on scaled time.
        Time.timeScale = 0f;
    }

    public void Resume()
    {
        Time.timeScale = 1f;
    }

    /// <summary>
    /// During the tutorial, the click is accepted only at Initialisation, DescribeShot and
    /// EndSecondPart, and is ignored at any other step. An accepted click moves to PowerPhase.
    /// </summary>
    public void ClickBallSelection()
    {
        if (PTM.IsTutorial)
        {
            if (PTM.CurrentStep == PetanqueTutorialManager.TutorialStep.Initialisation)
            {
                PTM.InitDone();
            }
            else if (PTM.CurrentStep == PetanqueTutorialManager.TutorialStep.DescribeShot)
            {
                PTM.ShotDescribed();
            }
            else if (PTM.CurrentStep != PetanqueTutorialManager.TutorialStep.EndSecondPart)
            {
                return;
            }
        }
        if (PetanqueProfileManager.soundManager != null)
            PetanqueProfileManager.soundManager.Play("selected", true);

        CurrentGamePhase = GamePhase.PowerPhase;
        Players[CurrentPlayerID].BallSelected = true;
    }

    /// <summary>
    /// Toggles between players 0 and 1 and resets the angle index. Setting Wait makes the next
    /// LateUpdate run ManageWait for the new player.
    /// </summary>
    public void ChangePlayer()
    {
        if (PetanqueProfileManager.soundManager != null)
            PetanqueProfileManager.soundManager.Play("player", true);

        Players[CurrentPlayerID].BallSelected = false;
        Players[CurrentPlayerID].PlayTurnAnim("select_rev");
        if (CurrentPlayerID == 0)
        {
            if (PTM.IsTutorial && PTM.CurrentStep == PetanqueTutorialManager.TutorialStep.Goal)
            {
                PTM.GoalDescribed();
            }
            CurrentPlayerID = 1;
        }
        else
        {
            if (PTM.IsTutorial && PTM.CurrentStep == PetanqueTutorialManager.TutorialStep.EndSecondPart)
            {
                PTM.EndSecondPart();
                firstGame = true;
            }
            CurrentPlayerID = 0;
        }
        CurrentAngleID = 0;
        CurrentGamePhase = GamePhase.Wait;
    }

    /// <summary>
    /// Forwards the press. The tutorial's SetPower step completes only when the press hits the
    /// current ball itself or lands behind its drawer on z.
    /// </summary>
    public void HoldWithBall(RaycastHit obj)
    {
        Players[CurrentPlayerID].HoldWithBall(obj);
        PetanqueBallPhysic ball = Players[CurrentPlayerID].GetCurrentBall();

        if ((obj.transform.name == ball.name && obj.transform.tag == ball.tag) || obj.point.z < ball.Drawer.transform.position.z)
        {
            if (PTM.IsTutorial && PTM.CurrentStep == PetanqueTutorialManager.TutorialStep.SetPower)
            {
                PTM.InitDone();
            }
        }
    }

    /// <summary>
    /// Cycles through the presets; with four presets, 3 wraps to 0. A player without a ball keeps
    /// the index but not the preset.
    /// </summary>
    public void ChangeAngle()
    {
        if (CurrentAngleID == ShotTweak.Count - 1)
        {
            CurrentAngleID = 0;
        }
        else
        {
            CurrentAngleID++;
        }
        if (Players[CurrentPlayerID].HasBall)
        {
            Players[CurrentPlayerID].ChangeAngle(ShotTweak[CurrentAngleID], CurrentAngleID);
        }
    }

    /// <summary>
    /// id is used unchecked as a ShotTweak index. In the DescribeShot step, the tutorial label key
    /// is offset by 6, so id 2 shows "petanque_tuto_step_8".
    /// </summary>
    public void ChangeAngle(int id)
    {
        CurrentAngleID = id;
        if (Players[CurrentPlayerID].HasBall)
        {
            Players[CurrentPlayerID].ChangeAngle(ShotTweak[CurrentAngleID], CurrentAngleID);
        }

        if (PTM.IsTutorial)
        {
            if (PTM.CurrentStep == PetanqueTutorialManager.TutorialStep.SelectTypeShot)
            {
                PTM.TypeShotSelected(id);
            }
            else if (PTM.CurrentStep == PetanqueTutorialManager.TutorialStep.DescribeShot)
            {
                PTM.currentTutorial[(int)PTM.CurrentStep].ChangeLabel(string.Format("petanque_tuto_step_{0}", 6 + id));
            }
        }
    }

    /// <summary>
    /// Acts only in PowerPhase. Releasing on the ball, or behind its drawer on z, cancels back to
    /// BallSelection; releasing anywhere else launches the ball into OnMovePhase.
    /// </summary>
    public void ClickUp(RaycastHit obj)
    {
        if (CurrentGamePhase != GamePhase.PowerPhase)
        {
            return;
        }

        Players[CurrentPlayerID].ClickUp(obj);
        if (obj.transform.gameObject == Players[CurrentPlayerID].GetCurrentBall().gameObject || obj.point.z < Players[CurrentPlayerID].GetCurrentBall().Drawer.transform.position.z)
        {
            CurrentGamePhase = GamePhase.BallSelection;
            if (PetanqueProfileManager.soundManager != null)
                PetanqueProfileManager.soundManager.Play("cancelled", true);
            if (PTM.IsTutorial && PTM.CurrentStep == PetanqueTutorialManager.TutorialStep.Goal)
            {
                PTM.TypeShotSelected(CurrentAngleID);
            }
        }
        else
        {
            if (PTM.IsTutorial)
            {
                if (PTM.CurrentStep == PetanqueTutorialManager.TutorialStep.SetPower)
                {
                    PTM.PowerSetted();
                }
                else if (PTM.CurrentStep == PetanqueTutorialManager.TutorialStep.DescribeShot)
                {
                    PTM.ShotDescribed();
                }
            }
            if (PetanqueProfileManager.soundManager != null)
                PetanqueProfileManager.soundManager.Play("launched", true);
            CurrentGamePhase = GamePhase.OnMovePhase;
        }
    }

    /// <summary>
    /// Restarts the whole match with scores and Win flags cleared. With resetIA true the AI is
    /// reset and nothing is charged; otherwise an AI rematch debits the same retry cost as shown in
    /// ShowResult and Pause.
    /// </summary>
    public void ResetGame(bool resetIA)
    {
        Reset();
        foreach (var player in Players)
        {
            player.Score = 0;
            player.Win = false;
        }
        if (PTM.IsTutorial)
        {
            PTM.Reset();
        }
        if (resetIA)
        {
            ((PetanqueIAManager)Players[1]).ResetIA();
        }
        else if (((PetanqueIAManager)Players[1]).isIA)
        {
            int index = 0;
            int currentIAIndex = PetanqueProfileManager.GetIATweak().FindIndex(x => x.Name == ((PetanqueIAManager)Players[1]).GetCurrentIA().Name);
            if (currentIAIndex == 1)
            {
                index = 1;
            }
            if (currentIAIndex == 2)
            {
                index = 2;
            }
            if (currentIAIndex == 3)
            {
                index = 4;
            }
            ProfileManager.DebitCurrency(TypeOfCurrency.Energy, index);
        }
        // The score panel is hidden, set to half scale, re-enabled and reset to "0 - 0".
        ScoreText.transform.parent.gameObject.SetActive(false);
        ScoreText.transform.parent.localScale = new Vector3(.5f, .5f, 1f);
        ScoreText.text = string.Format("Score : 0 - 0");
        ScoreText.transform.parent.gameObject.SetActive(true);
        // The reverse turn animation plays on the outgoing player before player 0 takes the jack.
        Players[CurrentPlayerID].PlayTurnAnim("select_rev");
        CurrentPlayerID = 0;

        nbGame = 0;

        WhoStart = Random.Range(0, 1);

        aheadPlayerID = -1;
        aheadBallID = -1;
        canDrawWinCircle = false;
        CurrentAngleID = 0;

        Players[CurrentPlayerID].CurrentBallID = Players[CurrentPlayerID].Balls.FindIndex(x => x.name == "Jack");
        Players[(CurrentPlayerID + 1) % 2].InitBallID();
        Players[(CurrentPlayerID + 1) % 2].ChangeAngle(ShotTweak[0], 0);

        ChangeAngle(3);
        ParentAngleAnim.SetActive(false);
        CurrentGamePhase = GamePhase.None;
        // Restores normal time in case the reset came from a paused state.
        Time.timeScale = 1f;
        OrthoCam.SetActive(true);
    }


    /// <summary>
    /// Resets each player and hides the round markers; scores stay as they are, which lets NextGame
    /// keep the running totals.
    /// </summary>
    public void Reset()
    {
        foreach (PetanquePlayerBehaviour p in Players)
        {
            p.Reset();
        }
        fxRays.SetActive(false);
        BallLead.SetActive(false);
        BallWinCircle.gameObject.SetActive(false);
    }

    #region animation petanque

    /// <summary>
    /// After the delay, the AI's shot is released with a default RaycastHit. The phase check drops
    /// the release if a reset or end of match has changed the phase meanwhile.
    /// </summary>
    IEnumerator DelayIAAnim(float t)
    {
        yield return new WaitForSeconds(t);
        if (CurrentGamePhase == GamePhase.PowerPhase)
        {
            ((PetanqueIAManager)Players[CurrentPlayerID]).ClickUp(new RaycastHit());
            CurrentGamePhase = GamePhase.OnMovePhase;
        }
    }
    #endregion

    /// <summary>
    /// Starter order: after a penalty, the opponent of the penalised player starts and that
    /// player's Balls[0] is marked out; otherwise the current leader starts; with no leader, a coin
    /// toss decides.
    /// </summary>
    private void NextGame(bool penality = false)
    {
        if (PetanqueProfileManager.soundManager != null)
            PetanqueProfileManager.soundManager.Play("round", true);

        if (penality && playerIDPenality != -1)
        {
            Players[playerIDPenality].Balls[0].tag = "Out";
            Players[playerIDPenality].Balls[0].BallOut = true;
            WhoStart = (playerIDPenality + 1) % 2;
            playerIDPenality = -1;
        }
        else if (aheadPlayerID != -1)
        {
            WhoStart = aheadPlayerID;
        }
        else if (Random.Range(0f, 1f) > .5f)
        {
            WhoStart = 1;
        }
        else
        {
            WhoStart = 0;
        }
        // The rest repeats the OnEnable setup, with the new starter holding the jack and preset 3,
        // then refreshes every player's ball UI.
        nbGame++;
        ScoreText.transform.parent.gameObject.SetActive(false);
        ScoreText.transform.parent.localScale = new Vector3(.5f, .5f, 1f);
        ScoreText.transform.parent.gameObject.SetActive(true);
        Players[CurrentPlayerID].PlayTurnAnim("select_rev");
        CurrentPlayerID = WhoStart;

        canDrawWinCircle = false;
        aheadPlayerID = -1;
        aheadBallID = -1;
        CurrentAngleID = 0;

        Players[CurrentPlayerID].CurrentBallID = Players[CurrentPlayerID].Balls.FindIndex(x => x.name == "Jack");
        Players[(CurrentPlayerID + 1) % 2].InitBallID();
        Players[(CurrentPlayerID + 1) % 2].ChangeAngle(ShotTweak[0], 0);
        ChangeAngle(3);

        ParentAngleAnim.SetActive(false);
        CurrentGamePhase = GamePhase.None;
        foreach (PetanquePlayerBehaviour p in Players)
        {
            p.UpdateBallUI();
        }
    }

    /// <summary>
    /// Linear scan over each player's balls, skipping the last entry of Balls, that keeps the
    /// nearest "InGame" ball by 3D distance. A distance of 0 marks that nothing is found yet. For
    /// example, with player 0 at 1.2 and player 1 at 0.8, the result is pID 1.
    /// </summary>
    private void WhoWin(out int pID, out int bID)
    {
        float distance = 0f;
        pID = -1;
        bID = -1;
        for (int i = 0; i < Players.Length; i++)
        {
            for (int j = 0; j < Players[i].Balls.Count - 1; j++)
            {
                if (Players[i].Balls[j].tag == "InGame")
                {
                    if (distance == 0f)
                    {
                        distance = Vector3.Distance(Jack.transform.position, Players[i].Balls[j].transform.position);
                        pID = i;
                        bID = j;
                    }
                    else
                    {
                        float dT2 = Vector3.Distance(Jack.transform.position, Players[i].Balls[j].transform.position);
                        if (dT2 < distance)
                        {
                            pID = i;
                            bID = j;
                            distance = dT2;
                        }
                    }
                }
                else if (Players[i].Balls[j].tag == "Out")
                {
                    // Out balls are stopped before being hidden, so they cannot keep moving if
                    // reactivated.
                    if (Players[i].Balls[j].GetCurrentRigidbody() != null)
                    {
                        Players[i].Balls[j].GetCurrentRigidbody().velocity = Vector3.zero;
                    }
                    Players[i].Balls[j].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Places BallLead over the leading ball at its own height and scales JackCircle to the 3D
    /// distance; a distance of 0.8 gives a scale of (0.8, 0.8, 1).
    /// </summary>
    private void DrawSprite()
    {
        if (aheadPlayerID == -1)
        {
            return;
        }
        BallLead.transform.position = new Vector3(Players[aheadPlayerID].Balls[aheadBallID].transform.position.x, BallLead.transform.position.y, Players[aheadPlayerID].Balls[aheadBallID].transform.position.z);
        BallLead.gameObject.SetActive(true);
        float dT = Vector3.Distance(Players[aheadPlayerID].Balls[aheadBallID].transform.position, Jack.transform.position);

        JackCircle.transform.localScale = new Vector3(dT, dT, 1f);
    }

    /// <summary>
    /// The colour follows the leader: bluish for player 0, orange for player 1. The circle is
    /// centred on the jack, and its scale is the horizontal distance (y flattened) times 1.55, so a
    /// distance of 2 gives 3.1.
    /// </summary>
    private void DrawWinCircle()
    {
        if (aheadPlayerID == -1)
        {
            return;
        }
        BallWinCircle.color = aheadPlayerID == 0 ? new Color(0f, .5f, 1f, 0.75f) : new Color(1f, .5f, 0f, 0.75f);
        BallWinCircle.transform.position = new Vector3(Jack.transform.position.x, BallWinCircle.transform.position.y, Jack.transform.transform.position.z);
        BallWinCircle.gameObject.SetActive(true);
        Vector3 posRef = Players[aheadPlayerID].Balls[aheadBallID].transform.position;
        posRef.y = 0f;
        Vector3 posJack = Jack.transform.position;
        posJack.y = 0f;
        float dT = Vector3.Distance(posRef, posJack);
        BallWinCircle.transform.localScale = new Vector3(dT * 1.55f, dT * 1.55f, 1f);
    }

    /// <summary>
    /// Unlike WhoWin, this checks every entry of Balls. Any nonzero velocity on an "InGame" ball
    /// counts as moving, so play waits until rigidbodies report an exact stop.
    /// </summary>
    private bool BallMoving()
    {
        foreach (var p in Players)
        {
            foreach (var b in p.Balls)
            {

                if (b.gameObject.tag == "InGame")
                {
                    Vector3 velocity = b.GetCurrentRigidbody().velocity;
                    if (velocity.sqrMagnitude > 0)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// For each "InGame" ball of the leader (skipping the last entry), it counts the opponent's
    /// balls (also skipping the last entry) that are farther from the jack or tagged "Out". The
    /// score is incremented on each inner iteration where the running count equals 3.
    /// </summary>
    private void calcScore()
    {
        if (aheadPlayerID == -1)
        {
            return;
        }

        int score = 0;
        for (int i = 0; i < Players[aheadPlayerID].Balls.Count - 1; i++)
        {
            int checkWin = 0;
            if (Players[aheadPlayerID].Balls[i].tag == "InGame")
            {
                float dT = Vector3.Distance(Players[aheadPlayerID].Balls[i].transform.position, Jack.transform.position);

                for (int j = 0; j < Players[(aheadPlayerID + 1) % 2].Balls.Count - 1; j++)
                {
                    if (dT < Vector3.Distance(Players[(aheadPlayerID + 1) % 2].Balls[j].transform.position, Jack.transform.position) || Players[(aheadPlayerID + 1) % 2].Balls[j].tag == "Out")
                    {
                        checkWin++;
                    }

                    if (checkWin == 3)
                    {
                        score++;
                    }
                }
            }
        }
        // Points go only to the leader. Any player reaching LimitMaxScore gets Win set and becomes
        // WhoStart, and the displayed score is refreshed.
        Players[aheadPlayerID].Score += score;
        for (int i = 0; i < 2; i++)
        {
            if (Players[i].Score >= LimitMaxScore)
            {
                WhoStart = i;
                Players[i].Win = true;
            }
        }
        ScoreText.text = string.Format("Score : {0} - {1}", Players[0].Score, Players[1].Score);
    }

    private void InstantiateTheme()
    {
        string path;
        string theme;
        // The theme id is padded to two digits: id 4 loads "Petanque/Prefabs/theme04", names the
        // instance "theme04" and reports "theme_04" when online.
        theme = string.Format("theme{0:00}", currentTheme);
        path = string.Format("Petanque/Prefabs/{0}", theme);

        GameObject themes = (GameObject)Instantiate(Resources.Load<GameObject>(path));
        themes.name = theme;
        themes.transform.parent = ParentTheme;

        if (!ProfileManager.offline)
        {
            string themeName = string.Format("theme_{0:00}", currentTheme);
            ((Client)NetManager.Instance).SendRequestOfType(Request.TypeOfRequest.Analytics, "PetanqueTheme@" + themeName);
        }
        // Frees assets left unreferenced after loading the prefab.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Sets up the current turn: InitTurn, the select animation, and the preset whose Angle matches
    /// the player's current one, falling back to 0 when none matches.
    /// </summary>
    protected void ManageWait()
    {
        Players[CurrentPlayerID].InitTurn(MaxPower, PowerPerUnitOfSquareDistance, PrecisionCircle);
        Players[CurrentPlayerID].PlayTurnAnim("select");
        if (Players[CurrentPlayerID].CurrentPetanqueShotTweak != null)
        {
            CurrentAngleID = ShotTweak.FindIndex(x => x.Angle == Players[CurrentPlayerID].CurrentPetanqueShotTweak.Angle);
        }
        if (CurrentAngleID == -1)
        {
            CurrentAngleID = 0;
        }
        Players[CurrentPlayerID].ChangeAngle(ShotTweak[CurrentAngleID], CurrentAngleID);

        // The AI branch proceeds only once PrecisionCircle is active; until then the phase stays
        // Wait, and the whole setup repeats on every LateUpdate.
        if (CurrentPlayerID == Players.Length - 1 && ((PetanqueIAManager)Players[CurrentPlayerID]).isIA)
        {
            if (PrecisionCircle.activeSelf)
            {
                PH.HandlerActivate = false;
                PetanqueIAManager pm = (PetanqueIAManager)Players[CurrentPlayerID];
                pm.CalcContext(Players[0].Balls);
                pm.CalcShot(aheadPlayerID, aheadBallID, Players[0].Balls, ShotTweak);
                CurrentAngleID = pm.GetAngleID();
                float t;
                // Presets 3 and above time the circle animation as preset 0. The delay is
                // stretched by a random factor: t = 2 with DurationAnimAccuracy 0.5 gives between
                // 2 and 3 seconds.
                if (CurrentAngleID < 3)
                {
                    t = pm.Balls[pm.CurrentBallID].GetCircleAnimTime(PrecisionCircle, CurrentAngleID);
                }
                else
                {
                    t = pm.Balls[pm.CurrentBallID].GetCircleAnimTime(PrecisionCircle, 0);
                }

                float ft = t * (1 + Random.Range(0f, pm.GetCurrentIA().DurationAnimAccuracy));
                StartCoroutine(DelayIAAnim(ft));
                CurrentGamePhase = GamePhase.PowerPhase;
            }
        }
        else
        {
            CurrentGamePhase = GamePhase.BallSelection;
            if (!PTM.IsTutorial)
            {
                // Human input through PH is switched on only outside the tutorial.
                PH.HandlerActivate = true;
            }
        }
    }

    /// <summary>
    /// Works in two passes. The first call fills the texts, picks the controller and shows the
    /// interlude; later calls wait for AnimIsEnded, then hide it and switch to Wait. The tutorial
    /// cartridge stays hidden in between.
    /// </summary>
    protected void ManageInterlude()
    {
        if (!Interlude.gameObject.activeSelf)
        {
            if (PTM.IsTutorial && PTM.CurrentStep > PetanqueTutorialManager.TutorialStep.None)
            {
                PTM.currentTutorial[(int)PTM.CurrentStep].Cartridge.transform.parent.gameObject.SetActive(false);
            }
            string str = string.Format("{0}{1}", Localization.Instance.GetLabel("petanque_ingame_round"), nbGame + 1);
            Transform go;
            if (nbGame == 0)
            {
                Interlude.runtimeAnimatorController = InterludeAnim[0];
                Interlude.transform.FindChild("track").FindChild("Text").GetComponent<Text>().text = Localization.Instance.GetLabel("petanque_ingame_start");
                go = Interlude.transform.FindChild("go");
                if (go != null)
                {
                    go.GetComponent<Text>().text = str;
                    go.FindChild("anim").GetComponent<Text>().text = str;
                }
            }
            else
            {
                // Round one uses InterludeAnim[0] with the start label; later rounds switch to
                // InterludeAnim[1] once and keep it.
                if (Interlude.runtimeAnimatorController == InterludeAnim[0])
                {
                    Interlude.runtimeAnimatorController = InterludeAnim[1];
                }
                go = Interlude.transform.FindChild("go");
                if (go != null)
                {
                    go.GetComponent<Text>().text = str;
                    go.FindChild("anim").GetComponent<Text>().text = str;
                }
            }
            Interlude.gameObject.SetActive(true);
        }
        else if (Interlude.GetComponent<AnimIsEnded>().IsEnded)
        {
            Interlude.gameObject.SetActive(false);
            CurrentGamePhase = GamePhase.Wait;
            if (PTM.IsTutorial && PTM.CurrentStep > PetanqueTutorialManager.TutorialStep.None)
            {
                PTM.currentTutorial[(int)PTM.CurrentStep].Cartridge.transform.parent.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Once the jack rests, the thrower's current ball becomes the first one tagged "CanBeHit" with
    /// preset 0, and the same player stays on turn through Wait, so the jack thrower also throws
    /// the first ball.
    /// </summary>
    protected void ManageJackShot()
    {
        Players[CurrentPlayerID].CurrentBallID = Players[CurrentPlayerID].Balls.FindIndex(x => x.tag == "CanBeHit");
        Players[CurrentPlayerID].BallSelected = false;
        ParentAngleAnim.SetActive(true);
        ChangeAngle(0);
        CurrentGamePhase = GamePhase.Wait;
        if (PTM.IsTutorial && PTM.CurrentStep > PetanqueTutorialManager.TutorialStep.Initialisation)
        {
            PTM.CurrentStep = PetanqueTutorialManager.TutorialStep.SelectTypeShot;
        }
    }

    /// <summary>
    /// Settles whose turn follows a thrown ball. The player who is not leading keeps throwing while
    /// they have balls; when nobody leads yet, or the thrower leads, play passes to the opponent if
    /// they still have balls.
    /// </summary>
    protected  void ManageBallShot()
    {
        if (!canDrawWinCircle && Players[CurrentPlayerID].GetCurrentBall().tag == "InGame")
        {
            canDrawWinCircle = true;
        }
        if (PTM.IsTutorial && PTM.CurrentStep == PetanqueTutorialManager.TutorialStep.SelectTypeShot)
        {
            PTM.CurrentStep = PetanqueTutorialManager.TutorialStep.EndSecondPart;
        }

        Players[CurrentPlayerID].CurrentBallID++;

        if (Players[CurrentPlayerID].HasBall)
        {
            // With no leader, ChangePlayer switches sides, and the following check then applies to
            // the new player (aheadPlayerID -1 differs from them), leaving the phase at Wait.
            if (aheadPlayerID == -1 && Players[(CurrentPlayerID + 1) % 2].HasBall)
            {
                ChangePlayer();
            }
            if (aheadPlayerID != CurrentPlayerID)
            {
                Players[CurrentPlayerID].BallSelected = false;
                CurrentGamePhase = GamePhase.Wait;
            }
            else
            {
                if (Players[(CurrentPlayerID + 1) % 2].HasBall)
                {
                    ChangePlayer();
                }
                else
                {
                    Players[CurrentPlayerID].BallSelected = false;
                    CurrentGamePhase = GamePhase.Wait;
                }
            }
        }
        else
        {
            if (Players[(CurrentPlayerID + 1) % 2].HasBall)
            {
                ChangePlayer();
            }
            else
            {
                // Both players are out of balls: the round is scored, and a leader with Win ends
                // the match (false when that leader is the AI); otherwise the table is cleared and
                // the next round begins.
                calcScore();
                if (aheadPlayerID != -1 && Players[aheadPlayerID].Win)
                {
                    if (aheadPlayerID == 1 && ((PetanqueIAManager)Players[1]).isIA)
                    {
                        ShowResult(false);
                    }
                    else
                    {
                        ShowResult(true);
                    }
                }
                else
                {
                    Reset();
                    NextGame();

                }
            }
        }
    }

    protected override void InitCamera()
    {
        base.InitCamera();
    }

    #region NETWORK
    void UNetVersion()
    {
    }

    /// <summary>
    /// Writes only what the base class writes and returns its dirty flag.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool isDirty = false;

        isDirty |= base.OnSerialize(writer, forceAll);

        return isDirty;
    }

    /// <summary>
    /// Reads only what the base class reads.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);


    }
    #endregion
}
