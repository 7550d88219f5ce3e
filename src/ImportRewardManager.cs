/*
 * Imports a currency reward through ImportRewardClient and shows the result. Success opens a
 * dialogue that launches the Pinata when dismissed; failure opens one that just closes.
 * CreditReward later applies the cached amounts to the profile and asks the client to reset the
 * currencies.
 */
using UnityEngine;
using static XMLStructure;
using UnityEngine.UI;

public class ImportRewardManager : MonoBehaviour
{
	public ImportRewardClient importClient;
	public CityBuilderDial popUpDial;
	public Button importButton;
	
	public string successText;
	public string successIcon;
	public string successCharacter;
	public string failText;
	public string failIcon;
	public string failCharacter;
	
	public GameObject Pinata;
	
	Currencies.LocalCurrency lCHard, lCSoft, lCSmiley, lCEnergy, lCGiftQuantity;
	
	void Awake()
	{
		// When no network is reachable at startup, the import button is disabled.
		if(Application.internetReachability == NetworkReachability.NotReachable)
			importButton.interactable = false;
	}
	
	public void ImportPlayerReward()
	{
		// The button is disabled first so a second import can't start while the client runs.
		importButton.interactable = false;
		importClient.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// The four amounts are cached for CreditReward. A negative Hard or Energy value is still
	/// non-zero and counts as success.
	/// </summary>
	public void ImportComplete(Currencies currencies)
	{	
		lCHard = currencies.listOfCurrency.Find(x => x.Id == Currencies.TypeOfCurrency.Hard);
		lCSoft = currencies.listOfCurrency.Find(x => x.Id == Currencies.TypeOfCurrency.Soft);
		lCSmiley = currencies.listOfCurrency.Find(x => x.Id == Currencies.TypeOfCurrency.Smiley);
		lCEnergy = currencies.listOfCurrency.Find(x => x.Id == Currencies.TypeOfCurrency.Energy);
		
		if(lCHard.Amount == 0 && lCSoft.Amount == 0 && lCSmiley.Amount == 0 && lCEnergy.Amount == 0)
		{
			ImportFailed();
			return;
		}

		Debug.LogError("Import Reward Successful");
		DisplayRewardDialog(true);
	}
	
	public void ImportFailed()
	{
		Debug.LogError("Import Reward Failed");
		DestroyObject(importClient);
		DisplayRewardDialog(false);
	}
	
	public void DisplayRewardDialog(bool vSuccess)
	{
		popUpDial.ActiveObjectifCounter(false);
		popUpDial.ActiveMask(true);
		popUpDial.ActiveReward(false);
		popUpDial.ActiveCollect(false);

		popUpDial.actionAfterDial = CityBuilderDial.AfterDial.close;
		
		string txt, icon, character;
		
		if (vSuccess) 
		{
			txt = successText;
			icon = successIcon;
			character = successCharacter;
			
			popUpDial.actionAfterDial = CityBuilderDial.AfterDial.functionCall;
			popUpDial.funcAfterDial = LaunchRewardCeremony;
		}
		else
		{
			txt = failText;
			icon = failIcon;
			character = failCharacter;
			popUpDial.actionAfterDial = CityBuilderDial.AfterDial.close;
		}
		
		popUpDial.SetText(txt,"","");
		popUpDial.SetIcon(icon);
		popUpDial.SetDialogueCharacter(character);
		popUpDial.SetActive(true);
	}
	
	public void LaunchRewardCeremony()
	{
		Pinata.SetActive(true);
	}
	
	public void CreditReward()
	{
		ProfileManager.CreditCurrency(lCSoft);
		
		// A negative Hard amount carries a building's grid value instead of a currency, so -12
		// looks up the settings for 12. The building is added once, or once per gift quantity when
		// that quantity is above zero.
		if(lCHard.Amount < 0)// Won a building
		{
			CityBuilderBuildingsSettings.Settings buildingSettings = CityBuilderProfileManager.GetBuildingSettingsFromValueInGrid(-lCHard.Amount);
			if (lCGiftQuantity != null && lCGiftQuantity.Amount > 0) 
			{	
				for(int i = 0; i < lCGiftQuantity.Amount; i++)
				{
					if (buildingSettings != null)
						CityBuilderProfileManager.AddInventoryItem (buildingSettings.Name, 1, false);
				}
			} 
			else
			{
				if(buildingSettings != null)
					CityBuilderProfileManager.AddInventoryItem(buildingSettings.Name, 1, false);
			}
		}
		else
		{
			ProfileManager.CreditCurrency(lCHard);
		}
		
		ProfileManager.CreditCurrency(lCSmiley);
		
		// Likewise, a negative Energy amount sets camping XP to its absolute value instead of
		// crediting energy.
		if(lCEnergy.Amount < 0)
		{
			CityBuilderProfileManager.SetXPCamping(-lCEnergy.Amount);
		}
		else
		{
			ProfileManager.CreditCurrency(lCEnergy);
		}
		
		importClient.SendResetCurrency();
	}
}
