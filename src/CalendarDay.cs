/*
 * Shows one day of the daily combo calendar and collects its reward. CityBuilderCalendar calls
 * Initialize with the day index, the reward and flags that pick one of four looks: missed, already
 * collected, collectable or locked. Collect credits the reward, reports it to the server when
 * online or updates the local combo timers when offline, and clears the missed day count.
 * CollectWithCurrency lets a missed day be bought back for 2 hard currency, drawing a random gift
 * first if needed, and then runs Collect.
 */
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure.Currencies;

/// <summary>
/// Class using for control a calendar day.
/// </summary>
public class CalendarDay : MonoBehaviour {
    /// <summary>
    /// Text of the day.
    /// </summary>
    public Text DayText;

    /// <summary>
    /// Text of the reward (quantity).
    /// </summary>
    public Text QuantityText;

    /// <summary>
    /// Image of the reward (gui).
    /// </summary>
    public Image Thumb;

    /// <summary>
    /// Takes the reward's sprite for the gain animation; CollectWithCurrency shows its parent.
    /// </summary>
    public Image AnimationGainImage;

    /// <summary>
    /// GameObject of the tick icon.
    /// </summary>
    public GameObject AlreadyCollectImg;

    /// <summary>
    /// Collect button.
    /// </summary>
    public Button CollectBtn;

    /// <summary>
    /// Title image (to get color).
    /// </summary>
    public Image TitleImage;
    /// <summary>
    /// Shown only for a day in the canRecup state.
    /// </summary>
    public GameObject MissObject;

    /// <summary>
    /// Background image (to get color)
    /// </summary>
    public Image BGImage;

    /// <summary>
    /// Outline object.
    /// </summary>
    public GameObject SelectedObject;

    /// <summary>
    /// Text explaining what's going on.
    /// </summary>
    public GameObject HintObject;
    /// <summary>
    /// Shows LabelRecolt on a collectable day and LabelMiss on a missed one.
    /// </summary>
    public SetLabel HintText;
    public string LabelRecolt;
    public string LabelMiss;

    /// <summary>
    /// Zero-based index of the day; the label shows it plus one, so index 0 reads as day 1.
    /// </summary>
    int day = 0;

    private CityBuilderCalendar _CBC;
    private DailyCombo.DayReward.Reward _reward;
    private DailyCombo.RandomGift.Gift _gift;

    /// <summary>
    /// idx is zero-based; gift is read only for a RandomGift reward and is expected when canCollect
    /// is true.
    /// </summary>
    public void Initialize(CityBuilderCalendar CBC, int idx, DailyCombo.DayReward.Reward reward, bool yetRecolted, bool canCollect, bool canRecup, DailyCombo.RandomGift.Gift gift = null) {
        _CBC = CBC;
        _reward = reward;
        _gift = gift;
        day = idx;
        DayText.text = string.Format("{0} {1}", Localization.Instance.GetLabel("daily_combo_day"), day + 1);

        // Set the thumb and the quantity text.
        if (_reward.id == DailyCombo.DayReward.TypeOfReward.Currency) {
            DailyCombo.DayReward.CurrencyReward tmp = _reward as DailyCombo.DayReward.CurrencyReward;
            QuantityText.text = string.Format("x{0}", tmp.reward.Amount);
            Thumb.sprite = ProfileManager.GetCoinSprite((int) tmp.reward.Id);
            AnimationGainImage.sprite = Thumb.sprite;
        }
        else if (_reward.id == DailyCombo.DayReward.TypeOfReward.RandomGift) {
            // Display the right gifts.
            if (canCollect) {
                if (gift.id == DailyCombo.RandomGift.TypeOfRandomGift.Currency) {
                    DailyCombo.RandomGift.RandomCurrency tmp = _gift as DailyCombo.RandomGift.RandomCurrency;
                    QuantityText.text = tmp.Currency.Amount.ToString();
                    Thumb.sprite = ProfileManager.GetCoinSprite((int) tmp.Currency.Id);
                }
                else if (gift.id == DailyCombo.RandomGift.TypeOfRandomGift.Item) {
                    DailyCombo.RandomGift.RandomItem tmp = _gift as DailyCombo.RandomGift.RandomItem; 
                    QuantityText.text = tmp.quantity.ToString();
                    Thumb.sprite = _CBC.GetThumb(tmp.item_Id);
                }
            }
            else {
                QuantityText.text = "1";
                Thumb.sprite = _CBC.GetThumb("gift");

            }

        }
        // The flags are checked in this order, so canRecup wins over the others: a missed day
        // shows the miss marker and hint but keeps the button disabled, and CollectWithCurrency
        // hides that marker when paying.
        if (canRecup) {
            CollectBtn.interactable = false;
            SelectedObject.SetActive(false);
            TitleImage.color = CBC.disableTitleColor;
            BGImage.color = CBC.disableBGColor;
            AlreadyCollectImg.SetActive(false);
            MissObject.SetActive(true);
            HintObject.SetActive(true);
            HintText.SetLabelName(LabelMiss);
            HintText.ForceRefresh();
        }
        else if (yetRecolted && !canCollect) {
            AlreadyCollectImg.SetActive(true);
            SelectedObject.SetActive(false);
            TitleImage.color = CBC.disableTitleColor;
            BGImage.color = CBC.disableBGColor;
            CollectBtn.interactable = false;
            MissObject.SetActive(false);
            HintObject.SetActive(false);

        }
        else if (canCollect) {
            CollectBtn.interactable = true;
            SelectedObject.SetActive(true);
            BGImage.color = CBC.activeBGColor;
            TitleImage.color = CBC.activeTitleColor;
            AlreadyCollectImg.SetActive(false);
            MissObject.SetActive(false);
            HintObject.SetActive(true);
            HintText.SetLabelName(LabelRecolt);
            HintText.ForceRefresh();
        }
        else {
            CollectBtn.interactable = false;
            SelectedObject.SetActive(false);
            TitleImage.color = CBC.disableTitleColor;
            BGImage.color = CBC.disableBGColor;
            AlreadyCollectImg.SetActive(false);
            MissObject.SetActive(false);
            HintObject.SetActive(false);
        }

    }

    /// <summary>
    /// Function for collect the gain.
    /// </summary>
    public void Collect() {
        // Set before crediting, so the gain animation shows the same sprite as the cell.
        AnimationGainImage.sprite = Thumb.sprite;
        if (_reward.id == DailyCombo.DayReward.TypeOfReward.Currency) {
            DailyCombo.DayReward.CurrencyReward tmp = _reward as DailyCombo.DayReward.CurrencyReward;
            ProfileManager.CreditCurrency(tmp.reward);
        }
        else if (_reward.id == DailyCombo.DayReward.TypeOfReward.RandomGift) {
            if (_gift.id == DailyCombo.RandomGift.TypeOfRandomGift.Currency) {
                DailyCombo.RandomGift.RandomCurrency tmp = _gift as DailyCombo.RandomGift.RandomCurrency;
                ProfileManager.CreditCurrency(tmp.Currency);
            }
            else if (_gift.id == DailyCombo.RandomGift.TypeOfRandomGift.Item) {
                DailyCombo.RandomGift.RandomItem tmp = _gift as DailyCombo.RandomGift.RandomItem;

                // Items are added one at a time, so a quantity of 3 makes three calls that each
                // add 1.
                for (int i = 0;i < tmp.quantity;++i) {
                    CityBuilderProfileManager.AddInventoryItem(tmp.item_Id, 1, false);
                }

            }
        }
        if (!ProfileManager.offline) {
            Client tmp = (Client)NetManager.Instance;
            tmp.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.DailyCombo, "1");
        }
        else {
            // Offline, the local count becomes this day's index unless the count plus one reaches
            // 25, in which case it becomes 19; for example, a count of 24 gives 19, and a count of
            // 3 with day index 4 gives 4.
            CityBuilderProfileManager.timers.dailyComboStatus.consecutiveDays = (CityBuilderProfileManager.timers.dailyComboStatus.consecutiveDays + 1) >= 25 ? 19 : day;
            CityBuilderProfileManager.timers.dailyComboStatus.status = true;
            CityBuilderManager.AudioInput.Play("collect_gold");
        }
        CollectBtn.interactable = false;

        // Collecting clears the missed day count in both modes and sets the manager's
        // lastConsecutiveDays to -1.
        CityBuilderProfileManager.timers.dailyComboStatus.nbMissDays = 0;
        _CBC.CBM.lastConsecutiveDays = -1;
    }

    /// <summary>
    /// Function called when player want to collect with Anansi.
    /// </summary>
    public void CollectWithCurrency() {
        // Fixed price of 2 hard currency.
        LocalCurrency cur = new LocalCurrency(TypeOfCurrency.Hard, 2);

        // A missed random gift day has no gift yet: it is drawn from its row's set, as
        // CityBuilderManager.CheckDailyCombo does.
        if (_reward.id == DailyCombo.DayReward.TypeOfReward.RandomGift && _gift == null) {
            // Rows hold five days each, so day index 7 uses row 7 / 5 = 1.
            _gift = _CBC.Rewards[day / 5].DrawGift();
        }

        // When CanBuy refuses, nothing is debited, shown or collected.
        if (CityBuilderProfileManager.CanBuy(cur, true)) {
            _CBC.CBM.DebitCurrencyCB(cur);
            AnimationGainImage.transform.parent.gameObject.SetActive(true);
            MissObject.SetActive(false);
            Collect();
            // The calendar hides one second later, leaving time for the gain animation.
            _CBC.HideCalendarAfterDelay(1.0f); 

        }

    }
}
