/*
 * Shows a currency amount as text and as a scrollbar fill, refreshed on every physics step. The
 * fill is the amount divided by a cap: the profile's maxEnergy for energy, 30 in minigame mode,
 * and otherwise zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyBar : MonoBehaviour {

	public Scrollbar Scroll;
	public Text Value;
	public XMLStructure.Currencies.TypeOfCurrency typeCurrency = XMLStructure.Currencies.TypeOfCurrency.Energy;
	public GameObject AnimOnCap;
	public bool minigame = false;

	public void RefreshLabel() {
		// A null amount prints as empty text.
		int? val = ProfileManager.GetCurrencyAmount(typeCurrency);
		int cap = 0;
		if(ProfileManager.currentCurrencies != null) {
			switch(typeCurrency) {
			case XMLStructure.Currencies.TypeOfCurrency.Energy:
				cap = ProfileManager.currentCurrencies.maxEnergy;
				break;
			}
		}
		Value.text = val.ToString();
		// Minigame mode overrides any cap read above.
		if(minigame)
			cap = 30;

		// A zero cap gives an empty bar instead of a division by zero. Otherwise, 15 out of 30
		// fills half the bar.
		if(cap == 0) {
			Scroll.size = 0;
		} else
			Scroll.size = (float)val.Value / (float)cap; 

		// Play Anim Canvas Energy on Cap.
		if(Scroll.size == 1f) {
			if(AnimOnCap != null)
				AnimOnCap.SetActive (true);
		}
		else {
			// Only an active animation is turned off.
			if(AnimOnCap != null && AnimOnCap.activeSelf == true)
				if(AnimOnCap != null)
					AnimOnCap.SetActive (false);
		}
	}

	public void Hide() {
		Scroll.transform.parent.gameObject.SetActive (false);
	}

	public void Show() {
		Scroll.transform.parent.gameObject.SetActive (true);
	}

	public void FixedUpdate() {
		RefreshLabel ();
	}
}
