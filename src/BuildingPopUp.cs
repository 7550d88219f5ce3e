/*
 * Decides whether a one-time info pop-up should appear and, if so, fills a shared dialogue box
 * with this component's text, icon and character. ShouldItBeShown requires that the PlayerPrefs
 * key is absent and that the camping level is at least minLvlFilter. ShowPopup sets that key
 * first, so each key shows once, then hands the display to the dial and hides this object.
 */
using UnityEngine;

public class BuildingPopUp : MonoBehaviour, IPopUp 
{
	public CityBuilderDial popUpDial;
	public string popUpText;
	public string popUpIcon;
	public string popUpCharacter;
	public bool activateFacebookButton;

	public string playerPrefKey;
	public int minLvlFilter = 4;

	public bool HasBeenPopupBeenShown()
	{
		bool hasBuilt = false;
		hasBuilt = PlayerPrefs.HasKey(playerPrefKey);	

		return hasBuilt;
	}

	public bool ShouldItBeShown()
	{
		bool shouldBuild = false;
		if (!HasBeenPopupBeenShown ()) 
			shouldBuild = (CityBuilderProfileManager.GetLevelCamping () >= minLvlFilter);
		
		return shouldBuild;
	}

	public void ShowPopup()
	{
		PlayerPrefs.SetInt(playerPrefKey, 1);

		popUpDial.ActiveObjectifCounter(false);
		popUpDial.ActiveMask(true);
		popUpDial.ActiveReward(false);
		popUpDial.ActiveCollect(false);

		popUpDial.actionAfterDial = CityBuilderDial.AfterDial.close;

		// An empty or null icon path hides the dial's icon instead of loading one.
		if (popUpIcon != null && popUpIcon != string.Empty) 
		{
			popUpDial.SetIcon (popUpIcon);
			popUpDial.ActiveIcon (true);
		} 
		else
			popUpDial.ActiveIcon (false);

		popUpDial.SetText(popUpText, string.Empty, string.Empty);
		popUpDial.SetDialogueCharacter(popUpCharacter);

		if (activateFacebookButton) 
		{
			popUpDial.ActivateFacebook(activateFacebookButton);
		}

		popUpDial.SetActive(true);
		gameObject.SetActive(false);
	}

	public void HidePopup()
	{
		// Child pop up do not perform anything after popup is closed
		gameObject.SetActive(false);
	}
}
