using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Manager class used to check if a popup should be displayed or not
/// Can be useful to add different behaviour to a popup to be 
/// more flexible
/// </summary>
public class PopupManager: MonoBehaviour {
	public List<GameObject> popupList;
	 

	void Start() {
		StartCoroutine(StartWhenReady());
	}

	/// <summary>
	/// Polls every 0.1s until the save has been processed, because popup checks read the player's
	/// level and preferences.
	/// </summary>
	IEnumerator StartWhenReady() {
		while(!CityBuilderProfileManager.SaveHasBeenProcessed) {
			yield return new WaitForSeconds(0.1f);
		}

		Init();
	}

	/// <summary>
	/// Only the first popup not yet shown gets a chance to appear; all others are hidden. The first
	/// such popup uses up that chance even if its level filter hides it.
	/// </summary>
	void Init() {

		bool alreadyDisplayedOne = false;
		IPopUp popup;
		foreach(GameObject go in popupList) {

			popup  = go.GetComponent<IPopUp>();

			if(popup == null)  {
				Debug.LogError("WARNING: No IPopUp script on this popup");
			}else if(!alreadyDisplayedOne && !popup.HasBeenPopupBeenShown()) {

				if(popup.ShouldItBeShown()) {
					popup.ShowPopup();
				} else {
					popup.HidePopup();
				}

				alreadyDisplayedOne = true; 
			} else {
				popup.HidePopup();
			}
		}
	}
}
