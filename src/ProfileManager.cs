/*
 * Keeps the player's power-up counts, currencies and shop catalogue in static fields shared by
 * every instance and subclass, with static helpers to read, credit and debit them. Awake copies
 * OfflineMode into the static offline flag. OnEnable then copies inspector UI references into
 * statics, loads or requests the power-up profile, and loads the shop XML. Each change either
 * writes an XML save or sends a network request, depending on offline. Focus and pause handlers
 * save data and end the session when the app was away more than 120 seconds or the clock moved
 * backwards.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization.Json;
using UnityEngine.UI;
using static XMLStructure;

public class ProfileManager : MonoBehaviour {

	public Sprite[] CoinIcon;

	public bool OfflineMode = true;

	/// <summary>
	/// Static so that the static helpers can branch on it; Awake overwrites it from OfflineMode.
	/// </summary>
	public static bool offline = true;
	public static bool GODMODE = false;

	public Button[] ButtonToUnlock;
	public static XMLStructure.PowerUpProfile currentPowerUpProfile;

	/// <summary>
	/// Count reported for a power-up missing from the profile, and the starting point when
	/// AddPowerUpNbAvailable creates one.
	/// </summary>
	private static int BaseAvailablePowerUp = 3;

	public static int BaseAvailableCurrency = 0;

	public static XMLStructure.Currencies currentCurrencies;

	public Animator WarningAnimator;
	public Text WarningText;

	/// <summary>
	/// Static copies, set in OnEnable, let SetWarningText and GetCoinSprite reach scene objects;
	/// they stay null until an instance has been enabled.
	/// </summary>
	private static Animator warningAnimator;
	private static Text warningText;

	private static Sprite[] coinIcon;

	private System.DateTime DateOnPause;

	protected static XMLStructure.ShopItems currentShop;

	public XMLStructure.Currencies CurrentCurrencies
	{
		get
		{ 
			return currentCurrencies;
		}
	}

	public XMLStructure.PowerUpProfile CurrentPowerUpProfile
	{
		get
		{ 
			return currentPowerUpProfile;
		}
	}

	public XMLStructure.ShopItems CurrentShop
	{
		get
		{ 
			return currentShop;
		}
	}

	public static XMLStructure.ShopItems CurrentShopStatic
	{
		get
		{ 
			return currentShop;
		}
	}

	public virtual void OnEnable()
    {
		warningAnimator = WarningAnimator;
		warningText = WarningText;
		coinIcon = CoinIcon;

		string filepath = string.Format("Base/XML/{0}", "shop");

		// Offline, an in-memory profile is kept. Otherwise the save file is loaded, and failing
		// that an empty profile is created.
		if (offline)
		{
			if (currentPowerUpProfile == null)
				currentPowerUpProfile = XMLManager.OpenSaveFile<XMLStructure.PowerUpProfile>("PowerUpProfile");
			if (currentPowerUpProfile == null)
				currentPowerUpProfile = new XMLStructure.PowerUpProfile ();
		}
		else if (this is MiniGolfProfileManager || this is RunnerProfileManager)
		{
			NetManager.Instance.SendRequestOfType (NetworkLowAPI.Request.TypeOfRequest.PowerUp, string.Empty);
		}

		// The shop catalogue is reloaded on every enable, replacing the previous one.
		currentShop = XMLManager.OpenXml<XMLStructure.ShopItems>(filepath);

		if (currentShop == null)
			return;
	}

	private void Awake()
	{
		// Awake runs before OnEnable, so offline is already set when OnEnable branches on it.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		offline = OfflineMode;
	}

	protected void OnApplicationQuit()
	{
		if (this.DateOnPause == default(System.DateTime))
		{
			this.DateOnPause = System.DateTime.UtcNow;
		}
		// Online, quitting disconnects; offline, it saves through ExportData.
		if (!offline)
		{
			NetManager.Instance.Disconnect ();
		}
		else
			ExportData ();
	}

	public virtual void OnApplicationPause(bool pauseStatus)
	{
		ExportData();
	}

	public virtual void OnApplicationFocus(bool focus)
	{
		// The default DateOnPause means no pause is recorded. Stamping it here makes a focus gain
		// with no prior pause measure about 0 s and reach the no-quit branch.
		if (this.DateOnPause == default(System.DateTime))
		{
			this.DateOnPause = System.DateTime.UtcNow;
		}
		if (!focus)
		{
			ExportData();
			this.DateOnPause = System.DateTime.UtcNow;
		}
		else if ((System.DateTime.UtcNow - this.DateOnPause).TotalSeconds < 0.0)
		{
			Debug.Log ("diff < 0");
			if (NetManager.Instance != null)
				NetManager.Instance.Disconnect ();
			else
				Application.Quit ();
		}
		else if ((System.DateTime.UtcNow - this.DateOnPause).TotalSeconds > 120.0)
		{
			Debug.Log ("diff > 120");
			if (NetManager.Instance != null)
				NetManager.Instance.Disconnect ();
			else
				Application.Quit ();
		}
		else
		{
			Debug.Log ("no quit");
			// Resetting to default lets the next focus loss record a fresh time.
			this.DateOnPause = default(System.DateTime);
		}
	}

	public virtual void ExportData(){
		// Currencies are saved locally only when no NetManager exists.
		if (NetManager.Instance == null)
		{
			ExportCurrencies ();
		}
	}

	public static void ExportCurrencies(){
		XMLManager.SaveXml<XMLStructure.Currencies>(StorageDataPath.GetInternalDataPath(), "Currencies", currentCurrencies);
	}

	public static void SetWarningText(string label){
		warningText.text = Localization.Instance.GetLabel(label);
		warningAnimator.Play ("warning");
	}

	public static void UpdatePowerUpProfile(XMLStructure.PowerUpProfile.PowerUp pU){
		if(pU != null){
			// An existing entry with the same name takes pU's nbAvailable, otherwise pU is added.
			// Offline saves the whole profile; online sends only pU as JSON.
			if(currentPowerUpProfile._PowerUpProfile.Count > 0){
                XMLStructure.PowerUpProfile.PowerUp tmpPowerUp = currentPowerUpProfile._PowerUpProfile.Find(x => x.PowerUpName == pU.PowerUpName);
				if(tmpPowerUp != null)
					tmpPowerUp.nbAvailable = pU.nbAvailable;
				else
					currentPowerUpProfile._PowerUpProfile.Add(pU);
				if (offline)
					XMLManager.SaveXml<XMLStructure.PowerUpProfile>(StorageDataPath.GetInternalDataPath(), "PowerUpProfile", currentPowerUpProfile);
				else
					NetManager.Instance.SendRequestOfType (NetworkLowAPI.Request.TypeOfRequest.UpdatePowerUp, NetManager.SerializeJSON<XMLStructure.PowerUpProfile.PowerUp> (pU));
			}
			else{
				currentPowerUpProfile._PowerUpProfile.Add(pU);
				if (offline)
					XMLManager.SaveXml<XMLStructure.PowerUpProfile>(StorageDataPath.GetInternalDataPath(), "PowerUpProfile", currentPowerUpProfile);
				else
					NetManager.Instance.SendRequestOfType (NetworkLowAPI.Request.TypeOfRequest.UpdatePowerUp, NetManager.SerializeJSON<XMLStructure.PowerUpProfile.PowerUp> (pU));
			}
		}
	}

	public static Sprite GetCoinSprite(int id){
		// Ids at or past the array length return null instead of throwing.
		if (id >= coinIcon.Length)
			return null;
		else
			return coinIcon[id];
	}

	public static Sprite GetCoinSprite(XMLStructure.Currencies.TypeOfCurrency type){
		if ((int)type >= coinIcon.Length)
			return null;
		else
			return coinIcon[(int)type];
	}

	public static int GetPowerUpNbAvailable(string PowerUpName){
		// -1 signals that no profile is loaded, as distinct from a real count.
		if (currentPowerUpProfile == null)
			return -1;
		XMLStructure.PowerUpProfile.PowerUp tmp = currentPowerUpProfile._PowerUpProfile.Find(x=>x.PowerUpName == PowerUpName);

		if (tmp != null)
			return tmp.nbAvailable;
		return BaseAvailablePowerUp;
	}

	public static void AddPowerUpNbAvailable(string PowerUpName, int count){
		if (currentPowerUpProfile == null)
			return;
		XMLStructure.PowerUpProfile.PowerUp tmpPowerUp = currentPowerUpProfile._PowerUpProfile.Find(x=>x.PowerUpName == PowerUpName);

		if(tmpPowerUp != null)
			tmpPowerUp.nbAvailable += count;
		else{
			tmpPowerUp = new XMLStructure.PowerUpProfile.PowerUp();
			tmpPowerUp.PowerUpName = PowerUpName;
			// Example: an unknown power-up credited 2 starts at 3 + 2 = 5, the default 3 that
			// GetPowerUpNbAvailable reported plus the credit.
			tmpPowerUp.nbAvailable = BaseAvailablePowerUp + count;
		}
		UpdatePowerUpProfile(tmpPowerUp);
	}

	/// <summary>
	/// Needs InitCurrencies to have run, since it reads currentCurrencies.listOfCurrency directly.
	/// An empty list or an unknown id changes nothing.
	/// </summary>
	public static void CreditCurrency(XMLStructure.Currencies.TypeOfCurrency id, int amount){
		if (currentCurrencies.listOfCurrency.Count == 0)
			return;

		XMLStructure.Currencies.LocalCurrency tmpC = currentCurrencies.listOfCurrency.Find(x=>x.Id == id);
		
		if (tmpC != null) {
			tmpC.Amount += amount;
			// Energy is capped after the addition, then any currency is floored at 0. Example:
			// energy 8, max 10, credit 5 gives 13, then 10; a credit of -20 on 8 gives 0.
			if (tmpC.Id == XMLStructure.Currencies.TypeOfCurrency.Energy)
				tmpC.Amount = Math.Min(tmpC.Amount, currentCurrencies.maxEnergy);
			if (tmpC.Amount < 0)
				tmpC.Amount = 0;
			UpdateCurrenciesProfile(tmpC);
			if(!offline)
				NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.CreditCurrency, string.Format("{0}@{1}", (int)id, amount));
			else
				ExportCurrencies();
			GPGSCenter.RequestAutoSave();
		}
	}

	public static void CreditCurrency(XMLStructure.Currencies.LocalCurrency lC){
		CreditCurrency (lC.Id, lC.Amount);
	}

	public static bool DebitCurrency(XMLStructure.Currencies.LocalCurrency lC){
		return DebitCurrency (lC.Id, lC.Amount);
	}

	public static bool DebitCurrency(XMLStructure.Currencies.TypeOfCurrency id, int amount){
		if (currentCurrencies.listOfCurrency.Count == 0)
			return false;

		// In god mode every debit succeeds without deducting anything.
		if (CityBuilderManager.CGodMode)
			return true;

		XMLStructure.Currencies.LocalCurrency tmpC = currentCurrencies.listOfCurrency.Find(x=>x.Id == id);

		// Only a sufficient balance is charged. Example: balance 5 and amount 7 deducts nothing
		// and shows a warning.
		if (tmpC != null && tmpC.Amount >= amount) {
			tmpC.Amount -= amount;
			UpdateCurrenciesProfile(tmpC);
			if(!offline)
				NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.DebitCurrency, string.Format("{0}@{1}", (int)id, amount));
			else
			{
				ExportCurrencies();
				if (id == XMLStructure.Currencies.TypeOfCurrency.Energy)
				{
					// Offline energy spending is also added to the city builder's energyTotal,
					// which is saved right after.
					CityBuilderProfileManager.playerSave.player.energyTotal += amount;
					CityBuilderProfileManager.ExportPlayerSave();
				}
				GPGSCenter.RequestAutoSave();
			}
			return true;
		}
		
		if (tmpC.Id ==  XMLStructure.Currencies.TypeOfCurrency.Energy)
			SetWarningText("warning_no_energy");
		else
			SetWarningText("warning_no_currency");
		
		return false;
	}

	/// <summary>
	/// Returns null both when no currencies are loaded and when the id has no entry.
	/// </summary>
	public static int? GetCurrencyAmount(XMLStructure.Currencies.TypeOfCurrency id){
		if (currentCurrencies == null)
			return null;
		XMLStructure.Currencies.LocalCurrency tmpC = currentCurrencies.listOfCurrency.Find(x=>x.Id == id);

		if (tmpC != null){
			return tmpC.Amount;
		}
		return null;
	}

	/// <summary>
	/// noWarning lets callers check affordability silently, without the warning popup.
	/// </summary>
	public static bool CanBuy(XMLStructure.Currencies.LocalCurrency cost, bool noWarning = false){
		XMLStructure.Currencies.LocalCurrency tmpC = currentCurrencies.listOfCurrency.Find(x=>x.Id == cost.Id);

		if (tmpC.Amount >= cost.Amount){
			return true;
		}
		else {
			if(!noWarning){
				if (tmpC.Id == XMLStructure.Currencies.TypeOfCurrency.Energy)
					SetWarningText("warning_no_energy");
				else
					SetWarningText("warning_no_currency");
			}
		}
		return false;
	}

	public static XMLStructure.Currencies.LocalCurrency GetShopLabel(XMLStructure.TypeOfGame gameType ,string id){
		if (currentShop == null)
			return null;
		// An id "A_B_C" splits into three parts. Mini-golf and runner match the type, id and
		// quantity; petanque joins the second and third parts back into its id.
		string[] ids = id.Split (new char[]{ '_' });
		
		if (ids.Length > 3)
			return null;
		switch (gameType) {
		case TypeOfGame.MiniGolf:
			return currentShop.MiniGolfShopItem.Items.Find (x => x.Type.ToString () == ids [0] && x.Id == ids [1] && x.Quantity.ToString () == ids [2]).Currency;
		case TypeOfGame.Petanque:
			return currentShop.PetanqueShopItem.Items.Find (x => x.Type.ToString () == ids [0] && x.Id == ids [1] + "_" + ids [2]).Currency;
		case TypeOfGame.Runner:
			return currentShop.RunnerShopItem.Items.Find (x => x.Type.ToString () == ids [0] && x.Id == ids [1] && x.Quantity.ToString () == ids [2]).Currency;
		default:
			break;
		}
		return null;
	}

	/// <summary>
	/// Overwrites the amount of the entry with the same id or appends a new entry; Find on an empty
	/// list returns null, so both branches end the same way.
	/// </summary>
	private static void UpdateCurrenciesProfile(XMLStructure.Currencies.LocalCurrency lC){
		if(lC != null){
			if(currentCurrencies.listOfCurrency.Count > 0){
				XMLStructure.Currencies.LocalCurrency tmpC = currentCurrencies.listOfCurrency.Find(x => x.Id == lC.Id);
				if(tmpC != null)
					tmpC.Amount = lC.Amount;
				else
					currentCurrencies.listOfCurrency.Add(lC);
			}
			else{
				currentCurrencies.listOfCurrency.Add(lC);
			}
		}
	}

	protected void InitCurrencies(XMLStructure.NewGameData newGameData = null){
		currentCurrencies = XMLManager.OpenSaveFile<XMLStructure.Currencies>("Currencies");
		
		// Without a save file, Soft, Hard and Smiley start from newGameData, or from
		// BaseAvailableCurrency when none is given, and Energy starts from BaseAvailableCurrency.
		// The new wallet is written only when currencies are next exported.
		if (currentCurrencies == null) {
			currentCurrencies = new XMLStructure.Currencies();
			XMLStructure.Currencies.LocalCurrency tmpC = new XMLStructure.Currencies.LocalCurrency();
			tmpC.Id = XMLStructure.Currencies.TypeOfCurrency.Soft;
			if(newGameData != null)
				tmpC.Amount = newGameData.baseSc;
			else
				tmpC.Amount = BaseAvailableCurrency;

			UpdateCurrenciesProfile(tmpC);
			
			XMLStructure.Currencies.LocalCurrency tmpC2 = new XMLStructure.Currencies.LocalCurrency();
			tmpC2.Id = XMLStructure.Currencies.TypeOfCurrency.Hard;
			if(newGameData != null)
				tmpC2.Amount = newGameData.baseHc;
			else
				tmpC2.Amount = BaseAvailableCurrency;

			UpdateCurrenciesProfile(tmpC2);
			
			XMLStructure.Currencies.LocalCurrency tmpC3 = new XMLStructure.Currencies.LocalCurrency();
			tmpC3.Id = XMLStructure.Currencies.TypeOfCurrency.Smiley;
			if(newGameData != null)
				tmpC3.Amount = newGameData.baseSmiley;
			else
				tmpC3.Amount = BaseAvailableCurrency;

			UpdateCurrenciesProfile(tmpC3);
			
			XMLStructure.Currencies.LocalCurrency tmpC4 = new XMLStructure.Currencies.LocalCurrency();
			tmpC4.Id = XMLStructure.Currencies.TypeOfCurrency.Energy;
			if(offline)
				tmpC4.Amount = BaseAvailableCurrency;
			else
			{
				tmpC4.Amount = BaseAvailableCurrency;
			}
			UpdateCurrenciesProfile(tmpC4);
		}
	}
}
