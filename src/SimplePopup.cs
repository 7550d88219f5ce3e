/*
 * A popup shown at most once per PlayerPrefs key: it counts as shown once the key exists,
 * ShowPopup writes the key, and it should show only if not yet shown and the camping level is at
 * least minLvlFilter, 4 by default.
 */
using UnityEngine;

/// <summary>
/// Basic implementation
/// </summary>
public class SimplePopup : MonoBehaviour, IPopUp {
	public string playerPrefKey;
	public int minLvlFilter = 4;

	public bool HasBeenPopupBeenShown ()
	{
		bool hasBeenShown = false;

		hasBeenShown = PlayerPrefs.HasKey(playerPrefKey);

		return hasBeenShown;
	}

	public bool ShouldItBeShown() {
		bool shouldBeShown = false;

		if(!HasBeenPopupBeenShown()) {
			shouldBeShown = CityBuilderProfileManager.GetLevelCamping() >= minLvlFilter;
		}

		return shouldBeShown;
	}
		
	public void ShowPopup() {
		PlayerPrefs.SetInt(playerPrefKey, 1);
		gameObject.SetActive(true);
	}

	public void HidePopup() {
		gameObject.SetActive(false);
	}
}
