/*
 * Keeps a Text showing one currency's balance by polling ProfileManager every half second, from a
 * coroutine that runs only while the component is enabled. When the balance differs from the last
 * shown value, it plays an increment or decrement animation and a shine. It then shows the amount
 * grouped with the sv-SE culture's thousands separator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure;
using static XMLStructure.Currencies;

[RequireComponent(typeof(Text))]
public class SetCurrencyLabel : MonoBehaviour
{
	public TypeOfCurrency type;

	public Text Amount;

	public Animator AlterAnim;

	public Animator Shine;

	private Coroutine updateCoroutine;

	/// <summary>
	/// Starts at -1, so the first read always refreshes the label, and any balance of 0 or more
	/// plays increment.
	/// </summary>
	private int lastAmount = -1;

	private void OnEnable()
	{
		if (this.updateCoroutine == null)
		{
			this.updateCoroutine = base.StartCoroutine(this.UpdateLabel());
		}
	}

	private void OnDisable()
	{
		if (this.updateCoroutine != null)
		{
			base.StopCoroutine(this.updateCoroutine);
			this.updateCoroutine = null;
		}
	}

	private IEnumerator UpdateLabel()
	{
		for (;;)
		{
			int? amount = ProfileManager.GetCurrencyAmount(this.type);
			if (amount != null)
			{
				if (amount.Value != this.lastAmount || amount == null)
				{
					if (amount > this.lastAmount)
					{
						this.AlterAnim.Play("increment");
						this.Shine.Play("fx_currency_shine");
					}
					else if (amount < this.lastAmount)
					{
						this.AlterAnim.Play("decrement");
						this.Shine.Play("fx_currency_shine");
					}
					this.lastAmount = amount.Value;
					this.Amount.text = amount.Value.ToString("N0", CultureInfo.CreateSpecificCulture("sv-SE"));
				}
			}
			yield return new WaitForSeconds(0.5f);
		}
	}
}
