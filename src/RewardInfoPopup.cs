/*
 * Shows a reward info dialogue once per device when the camping level reaches levelFilter;
 * otherwise the object destroys itself at Start.
 */
using UnityEngine;

public class RewardInfoPopup : MonoBehaviour 
{
	public CityBuilderDial popUpDial;
	public string popUpText;
	public string popUpIcon;
	public string popUpCharacter;
	public int levelFilter = 4;

	// Use this for initialization
	void Start () 
	{
		if (!PlayerPrefs.HasKey ("REWARDINFO") && CityBuilderProfileManager.GetLevelCamping () >= levelFilter) 
		{
			ShowPopup ();
			
			// The REWARDINFO flag is written and saved right after showing, so later starts skip
			// the pop-up.
			PlayerPrefs.SetInt ("REWARDINFO", 1);
			PlayerPrefs.Save ();
		} 
		else
			Destroy (gameObject);
	}

	void ShowPopup ()
	{
		popUpDial.ActiveObjectifCounter(false);
		popUpDial.ActiveMask(true);
		popUpDial.ActiveReward(false);
		popUpDial.ActiveCollect(false);
		popUpDial.actionAfterDial = CityBuilderDial.AfterDial.close;

		popUpDial.SetText(popUpText, string.Empty, string.Empty);
		popUpDial.SetIcon(popUpIcon);
		popUpDial.SetDialogueCharacter(popUpCharacter);

		popUpDial.SetActive(true);
	}
}
