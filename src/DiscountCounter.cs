/*
 * Counts down the seconds left on a shop sale and shows them after a localized label, ticking once
 * a second in a coroutine. Init counts toward a sale event's end time, and InitForFlashDeals
 * counts toward the next local midnight. When the count runs out, it fires endEventToTrigger and
 * deactivates its own GameObject. Re-enabling recomputes the remaining time from the clock.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DiscountCounter : MonoBehaviour
{
	public Text counterText;

	public UnityEvent endEventToTrigger;

	private XMLStructure.CityBuilderShopInterface.SaleEvent saleEvent;

	private double currentTimecount;

	private bool initialized;

	private bool hasEnded;

	private string eventDescription;

	private Coroutine clockRoutine;

	private XMLStructure.PlayerTimer.FlashSales flashSales;

	private DailyRoll.CurrentDeal currentFlashDeal;

	private bool isFlashSales;

	public void Init(XMLStructure.CityBuilderShopInterface.SaleEvent sale)
	{
		this.saleEvent = sale;
		this.ResetCounter(false);
		this.hasEnded = false;
		this.initialized = true;
		this.UpdateDisplay();
		if (this.clockRoutine == null)
		{
			this.clockRoutine = base.StartCoroutine(this.ClockRoutine());
		}
	}

	public void InitForFlashDeals(DailyRoll.CurrentDeal currentDeal, XMLStructure.PlayerTimer.FlashSales fSales)
	{
		this.isFlashSales = true;
		this.flashSales = fSales;
		this.currentFlashDeal = currentDeal;
		this.ResetCounter(this.isFlashSales);
		this.hasEnded = false;
		this.initialized = true;
		this.UpdateDisplay();
		if (this.clockRoutine == null)
		{
			this.clockRoutine = base.StartCoroutine(this.ClockRoutine());
		}
	}

	private void OnEnable()
	{
		if (this.initialized)
		{
			this.ResetCounter(this.isFlashSales);
			if (this.clockRoutine == null && !this.hasEnded)
			{
				this.clockRoutine = base.StartCoroutine(this.ClockRoutine());
			}
		}
	}

	private void OnDisable()
	{
		if (this.clockRoutine != null)
		{
			base.StopCoroutine(this.clockRoutine);
			this.clockRoutine = null;
		}
	}

	/// <summary>
	/// Deactivating the GameObject runs OnDisable, which stops this coroutine; hasEnded then keeps
	/// OnEnable from restarting it.
	/// </summary>
	private IEnumerator ClockRoutine()
	{
		while (!this.hasEnded)
		{
			if (this.UpdateClock())
			{
				this.hasEnded = true;
				this.endEventToTrigger.Invoke();
				base.gameObject.SetActive(false);
			}
			yield return new WaitForSeconds(1f);
		}
		yield break;
	}

	/// <summary>
	/// Returns true only once the count drops below -1, so the end fires about two ticks after
	/// zero. For example, from 1.5 the ticks go to 0.5 (shown), then -0.5, then -1.5 (ends).
	/// </summary>
	private bool UpdateClock()
	{
		bool result = false;
		this.currentTimecount -= 1.0;
		if (this.currentTimecount > 0.0)
		{
			this.UpdateDisplay();
		}
		else if (this.currentTimecount < -1.0)
		{
			result = true;
		}
		return result;
	}

	private void UpdateDisplay()
	{
		string arg = StringFormatingTools.FormatTimeToCounter((int)this.currentTimecount);
		this.counterText.text = this.eventDescription + " " + arg;
	}

	/// <summary>
	/// Sale events end in UTC and are compared against UtcNow, while flash deals use local time;
	/// for example, at 22:30 the count starts at 5400 seconds.
	/// </summary>
	private void ResetCounter(bool isFlashDeals = false)
	{
		if (!isFlashDeals)
		{
			this.currentTimecount = (this.saleEvent.eventEnd - DateTime.UtcNow).TotalSeconds;
			this.eventDescription = Localization.Instance.GetLabel(this.saleEvent.description);
		}
		else
		{
			this.currentTimecount = (DateTime.Now.AddDays(1.0).Date - DateTime.Now).TotalSeconds;
			this.eventDescription = Localization.Instance.GetLabel("daily_roll_timer");
		}
	}
}
