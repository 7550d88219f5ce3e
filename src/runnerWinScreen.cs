/*
 * Drives a runner level's win screen. start_Win resets all state, prices the retry and next
 * buttons in energy, and draws the best-run gauges from the saved record. It also chooses iMax,
 * the last reward tier to animate. FixedUpdate then fills the current-run gauges one tier at a
 * time, totals tier rewards, pays only the amount beyond what the best run already earned, and
 * slides the nextCap marker. OnDisable stops the animation and parks nextCap, so each showing
 * needs a fresh start_Win call.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using static XMLStructure.Runner;
using static XMLStructure.Currencies;

public class runnerWinScreen : MonoBehaviour
{
    /// <summary>
    /// Coin total of the run being shown, set by start_Win.
    /// </summary>
    public int nbCoins;
    public GameObject scoreCoin;
    public Image[] currentGauge2;
    public Image[] BestGauge2;
    public RunnerProfileManager refProfileManager;
    public LoadRunner loader;
    public GameObject nextCap;
    public Text gains;
    public GameObject cup;
    public GameObject fxWin;
    public Button retry;
    public Button next;
    int valueNextCap;
    public float speed = 2;
    float t;
    int gainsThisRun;
    /// <summary>
    /// Reward to credit: gainsThisRun minus gainBestRun, never below 0.
    /// </summary>
    int gainsThisRunFinal;
    /// <summary>
    /// Sum of the tier values already reached by the stored best score.
    /// </summary>
    int gainBestRun;
    float xNextCap;
    List<reward> mrewards;
    bool mustFill;
    /// <summary>
    /// Index of the last tier animated this run; filling stops once idxCurrentGauge passes it.
    /// </summary>
    int iMax = 0;
    float valueFill = 0;
    int idxCurrentGauge;
    public float timeCapAnim = 1;
    bool moveNextCap;
    Vector2 startNextCap;
    Vector2 startScoreCoin;
    Vector2 velocity = Vector2.zero;
    /// <summary>
    /// Makes the currency credit and autosave happen once per start_Win.
    /// </summary>
    bool giveReward;
    int bestScore;
    void Awake()
    {
        startNextCap = nextCap.GetComponent<RectTransform>().anchoredPosition;
        startScoreCoin = scoreCoin.GetComponent<RectTransform>().anchoredPosition;
    }

    void FixedUpdate()
    {
        if (mustFill)
        {
            // Tiers before iMax fill completely, and iMax 0 also fills fully, which keeps the
            // formula from reading mrewards[-1]. The iMax tier fills by progress between
            // thresholds: minCoin 10 and 25 with nbCoins 16 give 6/15 = 0.4.
            if (iMax == 0 || idxCurrentGauge < iMax)
            {
                valueFill = 1;
            }
            else
            {
                valueFill = Mathf.Min(1, (float)(nbCoins - mrewards[idxCurrentGauge - 1].minCoin) / (mrewards[idxCurrentGauge].minCoin - mrewards[idxCurrentGauge - 1].minCoin));
            }

            if (currentGauge2[idxCurrentGauge].fillAmount < valueFill)
            {
                // Fill rises at speed per second, so with speed 2 a full gauge takes about half a
                // second.
                currentGauge2[idxCurrentGauge].fillAmount += speed * Time.fixedDeltaTime;
            }
            else
            {
                currentGauge2[idxCurrentGauge].fillAmount = valueFill;
                if (valueFill == 1)
                {
                    gainsThisRun += mrewards[idxCurrentGauge].value;
                }
                // Example: tier values 5, 10 and 20 with a best run that reached two tiers make
                // gainBestRun 15; filling all three gives 35, so 20 is shown.
                gainsThisRunFinal = gainsThisRun - gainBestRun;
                if (gainsThisRunFinal < 0)
                {
                    gainsThisRunFinal = 0;
                }
                gains.text = gainsThisRunFinal.ToString();

                // The cup and effect appear when the last tier's gauge completes and nbCoins
                // equals that tier's threshold.
                if (nbCoins == mrewards[mrewards.Count - 1].minCoin && idxCurrentGauge == mrewards.Count - 1)
                {
                    RunnerProfileManager.soundManagerPlayer.Play("new_reward", true);
                    cup.SetActive(true);
                    fxWin.SetActive(true);

                }
                idxCurrentGauge++;
            }
            // While filling, the score coin slides right at 250 × speed units per second.
            scoreCoin.GetComponent<RectTransform>().anchoredPosition = new Vector2(scoreCoin.GetComponent<RectTransform>().anchoredPosition.x + 250 * speed * Time.fixedDeltaTime, scoreCoin.GetComponent<RectTransform>().anchoredPosition.y);
        }
        if (idxCurrentGauge > iMax)
        {
            mustFill = false;

            // Runs once after the last animated gauge is done; the highscore sound is skipped when
            // the cup is already showing.
            if (!giveReward)
            {
                ProfileManager.CreditCurrency(TypeOfCurrency.Soft, gainsThisRunFinal);
                GPGSCenter.RequestAutoSave(0.2f);
                giveReward = true;
                if (nbCoins > bestScore && !cup.activeSelf)
                {
                    RunnerProfileManager.soundManagerPlayer.Play("new_highscore", true);
                }
            }
        }
        if (moveNextCap)
        {
            if (nextCap.GetComponent<RectTransform>().anchoredPosition.x < xNextCap)
            {
                // SmoothDamp uses t (timeCapAnim) as its smoothing time and the velocity field as
                // state, which start_Win and OnDisable zero.
                nextCap.GetComponent<RectTransform>().anchoredPosition = Vector2.SmoothDamp(nextCap.GetComponent<RectTransform>().anchoredPosition, new Vector2(xNextCap, nextCap.GetComponent<RectTransform>().anchoredPosition.y), ref velocity, t);
            }
            else
            {
                moveNextCap = false;
            }
        }       
    }

    void OnDisable()
    {
        mustFill = false;
        moveNextCap = false;
        velocity = Vector2.zero;
        iMax = 0;
        valueFill = 0;
        // Parking at x -256 matters because start_Win measures xNextCap from the current x: with
        // iMax 1 the marker heads to -256 + 512 = 256.
        nextCap.GetComponent<RectTransform>().anchoredPosition = new Vector2(-256, 0);
    }

    public void start_Win(int coins, List<reward> rewards)
    {
        giveReward = false;
        if (retry != null)
        {
            // Retry needs 1 energy in world 0 and 2 elsewhere, and next needs 2 or 4 on hand; the
            // labels below show those same amounts.
            if (!ProfileManager.CanBuy(new LocalCurrency { Id = TypeOfCurrency.Energy, Amount = loader.world == 0 ? 1 : 2 }, true))
            {
                retry.interactable = false;
            }
            else
            {
                retry.interactable = true;
            }
            if (ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == TypeOfCurrency.Energy).Amount >= (loader.world == 0 ? 2 : 4))
            {
                next.interactable = true;
            }
            else
            {
                next.interactable = false;
            }
            retry.transform.parent.FindChild("bubble_next").FindChild("Text").GetComponent<Text>().text = "- " + (loader.world == 0 ? 2 : 4).ToString();
            next.transform.parent.FindChild("bubble_retry").FindChild("Text").GetComponent<Text>().text = "- " + (loader.world == 0 ? 1 : 2).ToString();
        }
        gainsThisRun = 0;
        gainBestRun = 0;
        valueNextCap = 0;
        mustFill = false;
        iMax = 0;
        valueFill = 0;
        idxCurrentGauge = 0;
        xNextCap = 0;
        gainsThisRunFinal = 0;
        moveNextCap = false;
        t = timeCapAnim;
        velocity = Vector2.zero;
        cup.SetActive(false);
        fxWin.SetActive(false);

        // Exactly six gauges are reset, so both gauge arrays need at least six entries, and the
        // tier loops below index them by reward tier.
        for (int iCap = 0; iCap < 6; ++iCap)
        {
            currentGauge2[iCap].fillAmount = 0;
            BestGauge2[iCap].fillAmount = 0;
        }
        scoreCoin.GetComponent<RectTransform>().anchoredPosition = new Vector2(-16, -80);
        nbCoins = coins;
        mrewards = rewards;

        scoreCoin.transform.FindChild("Text").GetComponent<Text>().text = nbCoins.ToString();
        valueNextCap = rewards[0].minCoin;
        int idxNextCap = 0;
        nextCap.transform.FindChild("value").GetComponent<Text>().text = valueNextCap.ToString();

        valueNextCap = 0;
        idxNextCap = 0;
        if (refProfileManager.CurrentRunnerProfile.RunnerRecord.Count > 0)
        {
            // The record is matched on world and level, both compared as strings.
            XMLStructure.RunnerProfile.TrackRecord record = refProfileManager.CurrentRunnerProfile.RunnerRecord.Find(x => x.Course == loader.mworld.ToString() && x.Index == loader.mLevel.ToString());

            if (record != null && record.BestScore > 0)
            {
                bestScore = record.BestScore;
                while (idxNextCap < rewards.Count)
                {
                    valueNextCap = rewards[idxNextCap].minCoin;
                    if (record.BestScore >= valueNextCap)
                    {
                        gainBestRun += rewards[idxNextCap].value;
                    }
                    if (idxNextCap > 0)
                    {
                        // Best gauges show progress between consecutive thresholds, and Image
                        // clamps fillAmount to 0..1, so thresholds 10, 25 and 50 with a best of 30
                        // read 1, 1 and 0.2.
                        BestGauge2[idxNextCap].fillAmount = (float)(record.BestScore - rewards[idxNextCap - 1].minCoin) / (rewards[idxNextCap].minCoin - rewards[idxNextCap - 1].minCoin);
                    }
                    else
                    {
                        BestGauge2[idxNextCap].fillAmount = (float)record.BestScore / (rewards[idxNextCap].minCoin);

                    }
                    idxNextCap++;
                }
            }
        }

        // Finds the first tier whose threshold is at least nbCoins; if every tier is below it,
        // iMax is the last tier.
        iMax = mrewards.Count - 1;
        for (int i = mrewards.Count - 1; i >= 0; i--)
        {
            if (mrewards[i].minCoin < nbCoins)
            {
                break;
            }
            iMax = i;
        }

        mustFill = true;


        // The marker moves one 256-unit step per tier up to and including iMax.
        xNextCap = nextCap.GetComponent<RectTransform>().anchoredPosition.x + 256 * (iMax + 1);

        nextCap.transform.FindChild("value").GetComponent<Text>().text = rewards[iMax].minCoin.ToString();
        moveNextCap = true;

        gainsThisRun = gainsThisRun - gainBestRun;
        if (gainsThisRun < 0)
        {
            gainsThisRun = 0;
        }

        gains.text = gainsThisRun.ToString();
    }
}
