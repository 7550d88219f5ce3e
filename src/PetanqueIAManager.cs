/*
 * Drives a computer-controlled petanque opponent on top of the player behaviour. A turn runs
 * CalcContext, which classifies where both sides' balls lie around the jack. CalcShot then picks a
 * shot type (AngleID 0 roll, 1 bell, 2 aim, 3 jack), turns the ball toward its target with a
 * random offset and sets currentPower, and Launch follows. currentIAPhase records the step
 * reached. SetupIA must supply the opponent list before OnEnable or SetIA read it; the chosen
 * entry also sets the energy cost and the contest reward shown at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure.Petanque;

public class PetanqueIAManager : PetanquePlayerBehaviour
{
    public enum IACONTEXT
    {
        None = -1,
        Jack = 0,
        Base = 1,
        SameCriticArea = 2,
        SameSuperCriticArea = 3
    }

    public enum IAPHASE
    {
        None = -1,
        DetermineContext = 0,
        DetermineShot = 1,
        DeterminePower = 2,
        Launch = 3
    }

    /// <summary>
    /// Both radii are compared with squared XZ distances, so 5 and 2 act as thresholds of 25 and 4.
    /// </summary>
    public float CriticAreaRadius = 5f;
    public float SuperCriticAreaRadius = 2f;
    /// <summary>
    /// Half-width in degrees of the random yaw added to a jack throw, giving a spread of ±7.5.
    /// </summary>
    public float JackRandomAngle = 7.5f;
    private float OffsetFactorRoll = 0.4f;
    private float OffsetFactorBell = 1.42f;
    public float OffsetFactorAimShot;

    private List<IATweak> IATweak;

    public PetanqueMenuBallSelection PMBS;
    public Text IATypeText;
    public List<GameObject> EnergyBubble;
    public Image Thumbnail;
    public int cost;
    public GameObject RewardContestMode;
    private IACONTEXT currentContext;
    private IAPHASE currentIAPhase;
    private IATweak currentIA;

    //Public Methods
    public bool isIA { get; set; }
    public IACONTEXT CurrentContext
    {
        get { return currentContext; }
    }

    public IAPHASE CurrentIAPhase
    {
        get { return currentIAPhase; }
    }

    protected override void Update()
    {
        base.Update();
        if (!isIA)
        {
            return;
        }

        if (!HasBall)
        {
            return;
        }
        // The precision circle is drawn only after CalcShot has set AngleID, and only while the
        // current ball is active and tagged CanBeHit.
        if (AngleID != -1 && Balls[CurrentBallID].gameObject.activeSelf && Balls[CurrentBallID].tag == "CanBeHit")
        {
            Balls[CurrentBallID].DrawPrecisionCircle(precisionCircle, AngleID, AngleAnim.Length);
        }
    }

    protected void OnDisable()
    {
        foreach (GameObject b in EnergyBubble)
        {
            if (b != null && b.activeSelf)
            {
                b.SetActive(false);
            }
        }
    }

    protected override void OnEnable()
    {
        if (isIA)
        {
            // With no opponent chosen, or one without a Name, entry 0 becomes a training opponent
            // and its reward is zeroed, so InitContestScreen hides the reward panel.
            if (currentIA == null || currentIA.Name == null)
            {
                currentIA = IATweak[0];
                currentIA.Reward.Amount = 0;
                IATypeText.text = Localization.Instance.GetLabel("btn_play_training");
                Thumbnail.gameObject.SetActive(false);
            }
            else
            {
                BallMaterial = PMBS.GetIABallMaterial();
                string thumbnailPath = string.Empty;
                thumbnailPath = string.Format("City Builder/Thumb/Heros/{0}", currentIA.Thumbnail);
                Thumbnail.sprite = Resources.Load<Sprite>(thumbnailPath);
                Thumbnail.gameObject.SetActive(true);
            }
        }
        else
        {
            Thumbnail.gameObject.SetActive(false);
            IATypeText.text = Localization.Instance.GetLabel("btn_play_vs");
        }
        base.OnEnable();
        // Set after the base enable so no precision circle is drawn until CalcShot picks a shot.
        AngleID = -1;
    }

    public void SetIA(int id)
    {
        // An id past the end of the list logs an error and leaves the current opponent unchanged.
        if (id >= IATweak.Count)
        {
            Debug.LogError("Error On Setup IA");
            return;
        }
        currentIA = IATweak[id];
        if (IATypeText != null)
        {
            IATypeText.text = string.Format("{0} : {1}", Localization.Instance.GetLabel("btn_play_contest"), Localization.Instance.GetLabel(currentIA.Name));
        }

        // Energy cost by id: 1 costs 1, 2 costs 2, 3 costs 4, and any other id costs 0. isIA is
        // not changed here.
        cost = 0;

        if (id == 1)
        {
            cost = 1;
        }
        if (id == 2)
        {
            cost = 2;
        }
        if (id == 3)
        {
            cost = 4;
        }

        foreach (GameObject g in EnergyBubble)
        {
            if (g != null)
            {
                g.SetActive(true);
            }
        }
    }

    public void CalcContext(List<PetanqueBallPhysic> player1Balls)
    {
        currentIAPhase = IAPHASE.DetermineContext;
        // Détermine le contexte:
        bool playerInCriticArea;
        bool playerInSuperCriticArea;
        PlayerInArea(player1Balls, out playerInCriticArea, out playerInSuperCriticArea);
        bool iaInCriticArea;
        bool iaInSuperCriticArea;
        PlayerInArea(Balls, out iaInCriticArea, out iaInSuperCriticArea);

        // Order sets precedence: both sides inside the super-critical radius beats both inside the
        // critical radius. Failing both, a last ball (the jack) still tagged CanBeHit selects
        // Jack, and otherwise Base.
        if (playerInSuperCriticArea && iaInSuperCriticArea)
        {
            currentContext = IACONTEXT.SameSuperCriticArea;
        }
        else if (playerInCriticArea && iaInCriticArea)
        {
            currentContext = IACONTEXT.SameCriticArea;
        }
        else if (Balls[Balls.Count - 1].tag == "CanBeHit")
        {
            currentContext = IACONTEXT.Jack;
        }
        else
        {
            currentContext = IACONTEXT.Base;
        }
    }

    public void CalcShot(int aheadPID, int aheadBID, List<PetanqueBallPhysic> player1Balls, List<ShotTweak> lPST)
    {
        currentIAPhase = IAPHASE.DetermineShot;
        RaycastHit hit;
        Vector3 origin = Balls[CurrentBallID].transform.position;
        // The ray starts at height 0.75 and aims at the jack. A first hit named Jack means nothing
        // stands in between, which picks a roll (0) over a bell shot (1).
        origin.y = 0.75f;
        Physics.Raycast(origin, Balls[Balls.Count - 1].transform.position - origin, out hit);
        switch (CurrentContext)
        {
            case IACONTEXT.Jack:
                AngleID = 3;
                break;
            case IACONTEXT.Base:
                if (hit.transform.name == "Jack")
                {
                    AngleID = 0;
                }
                else
                {
                    AngleID = 1;
                }
                break;
            case IACONTEXT.SameCriticArea:
                // An aim shot at the leading ball needs aheadPID 0, and even then it is chosen on
                // about half the calls.
                if (Random.value < 0.5f && aheadPID == 0)
                {
                    AngleID = 2;
                }
                else
                {
                    AngleID = 1;
                }
                break;
            case IACONTEXT.SameSuperCriticArea:
                if (Random.value < 0.5f && aheadPID == 0)
                {
                    AngleID = 2;
                }
                else if (hit.transform.name == "Jack")
                {
                    AngleID = 0;
                }
                else
                {
                    AngleID = 1;
                }
                break;
            default:
                break;
        }

        if (AngleID != -1)
        {
            // Runs before the power step below, which reads the current shot tweak's values.
            ChangeAngle(lPST[AngleID], AngleID);
        }

        if (CurrentContext == IACONTEXT.Jack)
        {
            // "incertitude" de placement du but
            Balls[CurrentBallID].transform.Rotate(0f, Random.Range(-JackRandomAngle, JackRandomAngle), 0f);
        }
        else if (AngleID == 2)
        {
            // The accuracy offset shifts x only, and y stays at the ball's own height so LookAt
            // turns the ball horizontally.
            Balls[CurrentBallID].transform.LookAt(
                new Vector3(player1Balls[aheadBID].transform.position.x + GetAccuracy(),
                    Balls[CurrentBallID].transform.position.y, player1Balls[aheadBID].transform.position.z));
        }
        else
        {
            Balls[CurrentBallID].transform.LookAt(
                new Vector3(Balls[Balls.Count - 1].transform.position.x + GetAccuracy(),
                    Balls[CurrentBallID].transform.position.y, Balls[Balls.Count - 1].transform.position.z));
        }

        switch (AngleID)
        {
            case 0:
                calcRollShot();
                break;
            case 1:
                calcBellShot();
                break;
            case 2:
                calcAimShot(player1Balls, aheadBID);
                break;
            case 3:
                calcJackShot();
                break;
            default:
                break;
        }
        ColorDrawer();
    }

    public float GetAccuracy()
    {
        // Picks a side first and then a size between IAAccuracyMin and IAAccuracy, so the offset
        // never falls inside ±IAAccuracyMin. With min 0.2 and max 1, it lies in [-1, -0.2] or
        // [0.2, 1].
        float sign = Random.Range(-1f, 1f);
        if (sign < 0f)
        {
            return Random.Range(-currentIA.IAAccuracy, -currentIA.IAAccuracyMin);
        }
        else
        {
            return Random.Range(currentIA.IAAccuracyMin, currentIA.IAAccuracy);
        }
    }

    public int GetAngleID()
    {
        return AngleID;
    }

    public IATweak GetCurrentIA()
    {
        return currentIA;
    }

    public void InitContestScreen(bool win)
    {
        if (isIA && currentIA.Reward.Amount > 0)
        {
            if (win)
            {
                // The amount is shown only on a win; the coin sprite is chosen by Reward.Id either
                // way.
                RewardContestMode.transform.FindChild("value").GetComponent<Text>().text = currentIA.Reward.Amount.ToString();
            }
            else
            {
                RewardContestMode.transform.FindChild("value").GetComponent<Text>().text = "0";
            }
            RewardContestMode.transform.FindChild("icon_coin").GetComponent<Image>().sprite = ProfileManager.GetCoinSprite((int)currentIA.Reward.Id);
            RewardContestMode.SetActive(true);
        }
        else
        {
            RewardContestMode.SetActive(false);
        }
    }

    public void ResetIA()
    {
        currentIA = null;
    }

    public override void Reset()
    {
        base.Reset();
    }

    public void SetupIA(List<IATweak> iaT)
    {
        // Rewards grow with the squared camping level and need entries 0 to 3 to exist. At level 3
        // they are 4 (9 cast to int, then halved with integer division), 9 and 18.
        iaT[1].Reward.Amount = (int)Mathf.Pow(CityBuilderProfileManager.playerSave.player.levelCamping, 2) / 2;
        iaT[2].Reward.Amount = (int)Mathf.Pow(CityBuilderProfileManager.playerSave.player.levelCamping, 2);
        iaT[3].Reward.Amount = (int)Mathf.Pow(CityBuilderProfileManager.playerSave.player.levelCamping, 2) * 2;
        IATweak = iaT;
    }

    // Private Methods
    private void calcJackShot()
    {
        currentIAPhase = IAPHASE.DeterminePower;
        // distance du but tirée au hasard
        float distance = Random.Range(22, 50);

        float power = distance * powerPerUnitOfSquareDistance * currentPetanqueShotTweak.OffsetPowerScalePerUnit * OffsetFactorRoll * 2f;
        // Power is capped at maxPower and then raised to at least 45 / PowerOffset. The floor is
        // applied last, so it wins if it exceeds maxPower. With PowerOffset 1.5 the floor is 30.
        currentPower = power > maxPower ? maxPower : power;
        if (currentPower < 45f / CurrentPetanqueShotTweak.PowerOffset)
        {
            currentPower = 45f / CurrentPetanqueShotTweak.PowerOffset;
        }
    }

    private void calcRollShot()
    {
        currentIAPhase = IAPHASE.DeterminePower;

        // Power scales with the plain XZ distance to the jack, not its square.
        float dist = Mathf.Sqrt(calcSquareDist(Balls[CurrentBallID].transform, Balls[Balls.Count - 1].transform, true));
        float power = dist * powerPerUnitOfSquareDistance * currentPetanqueShotTweak.OffsetPowerScalePerUnit * OffsetFactorRoll;
        currentPower = power > maxPower ? maxPower : power;
        if (currentPower < 90f / CurrentPetanqueShotTweak.PowerOffset)
        {
            currentPower = 90f / CurrentPetanqueShotTweak.PowerOffset;
        }
    }

    private void calcBellShot()
    {
        currentIAPhase = IAPHASE.DeterminePower;
        float dist = Mathf.Sqrt(calcSquareDist(Balls[CurrentBallID].transform, Balls[Balls.Count - 1].transform, true));
        // Bell power depends only on distance: 10 units gives 14.2 before the cap and the 44 /
        // PowerOffset floor.
        float power = dist * OffsetFactorBell;
        currentPower = power > maxPower ? maxPower : power;
        if (currentPower < 44f / CurrentPetanqueShotTweak.PowerOffset)
        {
            currentPower = 44f / CurrentPetanqueShotTweak.PowerOffset;
        }
    }

    private void calcAimShot(List<PetanqueBallPhysic> PlayerBalls, int BID)
    {
        currentIAPhase = IAPHASE.DeterminePower;
        // An aim shot always uses full power.
        currentPower = maxPower;
    }

    private void PlayerInArea(List<PetanqueBallPhysic> PlayerBalls, out bool playerInCriticArea, out bool playerInSuperCriticArea)
    {
        playerInCriticArea = false;
        playerInSuperCriticArea = false;
        // The loop stops before the last entry and at the first ball still tagged CanBeHit, and
        // only balls tagged InGame are measured.
        for (int i = 0; i < PlayerBalls.Count - 1; i++)
        {
            if (PlayerBalls[i].tag == "CanBeHit")
            {
                break;
            }
            if (PlayerBalls[i].tag == "InGame")
            {
                float d = calcSquareDist(PlayerBalls[i].transform, Balls[Balls.Count - 1].transform, true);
                if (d < CriticAreaRadius * CriticAreaRadius)
                {
                    // Critical needs the ball inside the radius and at smaller z than the jack.
                    // Super-critical needs only the smaller radius but sits inside the critical
                    // distance check.
                    if (PlayerBalls[i].transform.position.z < Balls[Balls.Count - 1].transform.position.z)
                    {
                        playerInCriticArea = true;
                    }
                    if (d < SuperCriticAreaRadius * SuperCriticAreaRadius)
                    {
                        playerInSuperCriticArea = true;
                    }
                }
            }
        }
    }

    private float calcSquareDist(Transform g1, Transform g2, bool XZ = true)
    {
        if (XZ)
        {
            // The XZ form ignores height, so a raised ball is measured by its ground position.
            return (g1.transform.position.x - g2.transform.position.x) * (g1.transform.position.x - g2.transform.position.x) + (g1.transform.position.z - g2.transform.position.z) * (g1.transform.position.z - g2.transform.position.z);
        }
        else
        {
            return Vector3.SqrMagnitude(g1.transform.position - g2.transform.position);
        }
    }

    protected override void Launch()
    {
        if (isIA)
        {
            // The phase is marked before the base launch runs.
            currentIAPhase = IAPHASE.Launch;
        }
        base.Launch();
    }
}
