/*
 * Shows a currency balance as text and as a scrollbar size measured against a cap, and shows a cap
 * animation when the bar is full. For energy, the cap comes from CityBuilderManager, or is 30
 * without one, and is written back to the profile's maxEnergy. Other currencies use 25. It
 * refreshes on every enable.
 */
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure;
using static XMLStructure.Currencies;

public class SetCurrencyScrollBar : MonoBehaviour
{
	public Scrollbar Scroll;

	public Text Value;

	public CityBuilderManager CBM;

	public TypeOfCurrency typeCurrency;

	public GameObject AnimOnCap;

	public void RefreshLabel()
	{
		int? currencyAmount = ProfileManager.GetCurrencyAmount(this.typeCurrency);
		int maxAmount = 25;
		if (this.typeCurrency != TypeOfCurrency.Energy)
		{
		}
		else
		{
			if (this.CBM != null)
			{
				maxAmount = this.CBM.MaxEnergy;
			}
			else
			{
				maxAmount = 30;
			}
			if (ProfileManager.currentCurrencies != null)
			{
				ProfileManager.currentCurrencies.maxEnergy = maxAmount;
			}
		}
		if (this.Value != null)
		{
			this.Value.text = currencyAmount.ToString();
		}
		if (this.Scroll != null)
		{
			if (maxAmount == 0)
			{
				this.Scroll.size = 0f;
			}
			else
			{
				// A null balance counts as 0, and energy 15 against a cap of 30 gives a size of
				// 0.5.
				this.Scroll.size = (float)currencyAmount.GetValueOrDefault() / (float)maxAmount;
			}
			if (this.Scroll.size == 1f)
			{
				this.AnimOnCap.SetActive(true);
			}
			else if (this.AnimOnCap.activeSelf)
			{
				this.AnimOnCap.SetActive(false);
			}
		}
	}

	public void Hide()
	{
		this.Scroll.transform.parent.gameObject.SetActive(false);
	}

	public void Show()
	{
		this.Scroll.transform.parent.gameObject.SetActive(true);
	}

	public void OnEnable()
	{
		this.RefreshLabel();
	}
}
