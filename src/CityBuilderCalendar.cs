/*
 * Shows the daily-login calendar: SetDailyCombo stores the streak state and reward sets, then
 * UpdateDailyUI lays the day cells out five per row. It colours the row holding the current day
 * and initialises each day cell with its reward and flags. It also scrolls the view to that row.
 * GetThumb resolves a reward's icon, first from the current shop's items and then from a fixed
 * icon folder.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using static XMLStructure.ShopItems;
using static XMLStructure.Currencies;
using System.Collections;

public class CityBuilderCalendar : MonoBehaviour
{
	public CityBuilderManager CBM;

	public Text dayCounter;
	public ScrollRect Scroll;

	[SerializeField]
	private Image[] Row;

	[SerializeField]
	private GameObject LastWeekEffect;

	public List<CalendarDay> lCalendarDay = new List<CalendarDay>();

	public List<DailyCombo.Set> Rewards
	{
		get
		{
			return rewards;
		}
	}

	public object Gift
	{
		get
		{
			return gift;
		}
	}

	public int Set
	{
		get
		{
			return set;
		}
	}

	public int Day
	{
		get
		{
			return day;
		}
	}

	[Header("Row")]
	public Color activeRowColor = Color.white;
	public Color disableRowColor = Color.white;

	[Header("Title")]
	public Color activeTitleColor = Color.white;
	public Color disableTitleColor = Color.white;

	[Header("Bg")]
	public Color activeBGColor = Color.white;
	public Color disableBGColor = Color.white;

	private List<DailyCombo.Set> rewards;
	private int set;
	private int day;
	private object gift;
	private int consecutiveDays;
	private int lastConsecutiveDays;

	/// <summary>
	/// Every parameter must be set before UpdateDailyUI runs, because the layout reads all of them;
	/// the counter shows the zero-based streak plus one, so a cd of 0 displays "1".
	/// </summary>
	public void SetDailyCombo(int s, int d, int cd, int lastCd, List<DailyCombo.Set> lR, object g = null)
	{
		set = s;
		day = d;
		rewards = lR;
		gift = g;
		consecutiveDays = cd;
		lastConsecutiveDays = lastCd;
		UpdateDailyUI();

		if(dayCounter != null)
		{
			dayCounter.text = (consecutiveDays+1).ToString();
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Items found in the current shop use the shop's thumbnail path; any other id is loaded from
	/// City Builder/Thumb/Icons/&lt;id&gt;.
	/// </summary>
	public Sprite GetThumb(string id)
	{
		CityBuilderShop.Item it = CBM.ClassicShop.CBPM.CurrentShop.CityBuilderShopItem.Items.Find(x => x.Id == id);

		if(it != null)
			return Resources.Load<Sprite>(ShopManagerV2.GetThumbPath(it, 1));
		else
			return Resources.Load<Sprite>(string.Format("City Builder/Thumb/Icons/{0}", id));
	}

	public void HideCalendarAfterDelay(float delay)
	{
		StartCoroutine(HideCalendarAfterDelayRoutine(delay));
	}

	IEnumerator HideCalendarAfterDelayRoutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		Hide();
	}


	/// <summary>
	/// Day i sits in row i / 5 and uses reward slot i % 5 of rewards[row], so day 12 is row 2, slot
	/// 2; rewards needs one set per row.
	/// </summary>
	private void UpdateDailyUI()
	{
		int activeRow = -1;

		if(gift is DailyCombo.RandomGift.Gift)
		{
			int count = -1;

			for(int i = 0; i < lCalendarDay.Count; ++i)
			{
				// This local bool hides the gift field, which is why the cell initialisation below
				// reads this.gift.
				bool gift = lastConsecutiveDays > 0;

				if(i % 5 == 0)
				{
					count++;

					Row[count].color = disableRowColor;
				}
				

				if(i == consecutiveDays && Row[count].color != activeRowColor)
				{
					activeRow = count;

					Row[count].color = activeRowColor;

					// From streak day 20 (the fifth row), the active row is hidden and the
					// last-week effect is shown in its place.
					if(consecutiveDays >= 20)
					{
						LastWeekEffect.SetActive(true);
						Row[count].gameObject.SetActive(false);
					}
				}
				
				DailyCombo.DayReward.Reward r = rewards[count].Reward.rewards[i%5].reward;

				lCalendarDay[i].Initialize(this, i, r, (i < (gift ? lastConsecutiveDays : consecutiveDays)), i == consecutiveDays, (gift ? i == lastConsecutiveDays : false), (DailyCombo.RandomGift.Gift)this.gift);
			}
		}
		else
		{
			LocalCurrency cur = new LocalCurrency(TypeOfCurrency.Hard, 2);
			int count = -1;
			for(int i = 0; i < lCalendarDay.Count; ++i)
			{
				// Here the gift path also needs CanBuy for 2 hard currency, on top of a positive
				// last streak.
				bool gift = (lastConsecutiveDays > 0) && CityBuilderProfileManager.CanBuy(cur , true);

				if(i % 5 == 0)
				{
					count++;

					Row[count].color = disableRowColor;
				}

				if(i == consecutiveDays && Row[count].color != activeRowColor)
				{
					activeRow = count;

					Row[count].color = activeRowColor;

					if(consecutiveDays >= 20)
					{
						LastWeekEffect.SetActive(true);
						Row[count].gameObject.SetActive(false);
					}
				}

				DailyCombo.DayReward.Reward r = rewards[count].Reward.rewards[i%5].reward;

				// Non-hard currency rewards are scaled by (int)(max(level, 2)^2) / 4 with integer
				// division: level 1 or 2 gives 1, level 3 gives 9 / 4 = 2, level 4 gives 4.
				if(r.id == DailyCombo.DayReward.TypeOfReward.Currency && ((DailyCombo.DayReward.CurrencyReward)r).reward.Id != TypeOfCurrency.Hard)
				{
					((DailyCombo.DayReward.CurrencyReward)r).reward.Amount *= (int) Math.Pow(CityBuilderProfileManager.GetLevelCamping() < 2 ? 2 : CityBuilderProfileManager.GetLevelCamping(), 2) / 4;
				}

				lCalendarDay[i].Initialize(this, i, r, (i < (gift ? lastConsecutiveDays : consecutiveDays)), i == consecutiveDays, (gift ? i == lastConsecutiveDays : false), null);
			}
		}

		// activeRow stays -1 when no cell matches consecutiveDays, and the scroll position is then
		// left as it was.
		if(activeRow >= 0)
			Scroll.verticalScrollbar.value = Row[activeRow].rectTransform.position.normalized.y * 2;
	}
}
