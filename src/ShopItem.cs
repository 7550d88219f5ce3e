/*
 * Drives one shop entry's display and its purchase actions. One of three Initialize overloads
 * fills the entry. The inventory overload matches a shop item from the current shop and shows the
 * owned quantity through ArchiInit. The other two run ShopInit, which sets the thumbnail, gain
 * rows, title, price, lock state and background colour. Build queues the item id and level for
 * placement, while Buy sends real-money packs to the in-app purchase path and other items, with a
 * confirmation call for Hard currency outside the tutorial, into continueTransaction. The private
 * Item and lvl fields carry the entry's state between these calls, and Clear resets them so the
 * entry can be reused.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;
public class ShopItem : MonoBehaviour
{
	/// <summary>
	/// Pairs a label with an icon. LoadInformation toggles the grandparent object of each Text to
	/// show or hide a whole gain row.
	/// </summary>
	[System.Serializable]public class UIData
	{
		public Text Text;
		public Image Image;
	}
	public GameObject Bg;
	public Image Image;
	public Image Coin;
	public Text Price;
	public Text Title;
	public UIData MoneyGain;
	public UIData XPGain;
	public ShopLoadData sLD;
	public Color ItemNormalColor;
	public Color ItemDisabledColor;
	public Button ItemButton;
	public Button HelpButton;
	public Button HelpButton2;
	public GameObject HelpHolder;
	public GameObject NewItemBubble;
	/// <summary>
	/// -1 means no level was given. The inventory overload stores one, Clear restores -1, and Build
	/// falls back to level 1 while the value is -1.
	/// </summary>
	private int lvl = -1;
	/// <summary>
	/// Null after Clear or after a rejected category match, which makes Build return early and
	/// CompareToItem return false.
	/// </summary>
	private XMLStructure.ShopItems.CityBuilderShop.Item Item;
	private BuildingManager BM;
	void Awake()
	{
		// Looked up by object name once; Build and continueTransaction dereference BM, so the
		// scene must contain that object with the component.
		BM = GameObject.Find ("BuildManager").GetComponent<BuildingManager> ();
	}

	void OnEnable()
	{
	}

	private ShopManager _sM;
	public bool Initialize(XMLStructure.CityBuilderInventory.Item item, ShopManager sM)
	{
		_sM = sM;
		// Inventory entries are tied to the shop catalogue by comparing the entry's Name with each
		// shop item Id.
		Item = _sM.CBPM.CurrentShop.CityBuilderShopItem.Items.Find(x => x.Id==item.Name);
		// Rejects the entry when none of its categories has the id named by the manager's
		// currently selected category; Item is cleared so a later Build does nothing.
		if(Item.Categories.Find(x=>x.Id==sM.Categories[sM.currentCategory].name) == null)
		{
			Item=null;
			return false;
		}
		// The level is stored before ArchiInit so Build and CompareToItem can use it; ArchiInit
		// still returns false when the quantity is zero.
		lvl = item.Lvl;
		return ArchiInit(item);
	}

	/// <summary>
	/// lvl is left as it was, so after Clear a catalogue entry builds at level 1.
	/// </summary>
	public bool Initialize(XMLStructure.ShopItems.CityBuilderShop.Item item, ShopManager sM)
	{
		_sM = sM;
		Item = item;
		return ShopInit();
	}

	/// <summary>
	/// Re-runs ShopInit on the Item and _sM set by an earlier overload, which refreshes price
	/// colours and lock states.
	/// </summary>
	public bool Initialize()
	{
		return ShopInit();
	}

	public void Build()
	{
		// Ignored when nothing is shown or when a building id is already pending in
		// BuildingToBuild.
		if(Item == null || BM.BuildingToBuild != string.Empty) return;

		_sM.CBM.HintArchi.SetActive(false);
		BM.BuildingToBuild = Item.Id;
		// An inventory entry with Lvl 3 calls ArchiToBuild(3); a catalogue entry with lvl -1 calls
		// ArchiToBuild(1).
		if (lvl != -1) {
			_sM.CBM.ArchiToBuild (lvl);
		} else {
			_sM.CBM.ArchiToBuild (1);
		}

		ActivateNewItemNotif (false);
	}

    public void Buy()
    {
		if(Item.Currency.Id == XMLStructure.Currencies.TypeOfCurrency.RealMoney)
		{
			// The last underscore token must parse as an integer to start the purchase:
			// "pack_gems_500" yields 500. The Buy request below is still sent when online even if
			// parsing fails.
			string[] t = (Item.Id).Split ('_');
			int i;
			if(int.TryParse(t[t.Length-1], out i))
			{
				RefreshPackUI();
				_sM.InAppPurchasesManager.BuyPack(Item.Id);
			}
			if(!ProfileManager.offline)
				NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Buy, Item.Id);
			// Returning here keeps real-money items out of continueTransaction.
			return;
		}
		// During the tutorial the confirmation step is skipped even for Hard currency.
		if(_sM.CBM.TutoManager.startTuto){
			continueTransaction();
		}else if(Item.Currency.Id == XMLStructure.Currencies.TypeOfCurrency.Hard)
		{
			_sM.InitConfirmTransaction(this);
		}
		else{
			continueTransaction();
		}
    }
	/// <summary>
	/// Branches are tried in a fixed order: building, house, deco or roads first, then character,
	/// then plots, then any remaining Hard-currency item. Category ids are matched by substring, so
	/// an id containing both "deco" and "character" takes the first branch.
	/// </summary>
	public void continueTransaction()
	{
		if(Item.Categories.Find(x => x.Id.Contains("building"))!=null
			|| Item.Categories.Find(x => x.Id.Contains("house"))!=null
			|| Item.Categories.Find(x => x.Id.Contains("deco"))!=null
			||Item.Categories.Find(x => x.Id.Contains("roads"))!=null)
		{
			CityBuilderManager.AudioInput.Play("clic_button");
			// The tutorial step advances with this object's name before the affordability check,
			// so it advances even when the purchase is then refused.
			if(BM.CBM.TutoManager.startTuto){
				BM.CBM.TutoManager.NextStep(transform.name);
			}
			// No currency is debited in this branch; the id and currency are handed to BM and
			// ExitShopToBuild leaves the shop.
			if(CityBuilderManager.CGodMode || CityBuilderProfileManager.CanBuy(Item.Currency))
			{
				// Stops silently when the camping level is below the first evolution's UnlockLvl
				// of the building settings that share the item's name, unless UnlockGodMode is on.
				if(!_sM.CBM.UnlockGodMode && CityBuilderProfileManager.GetLevelCamping() < CityBuilderProfileManager.Buildings.BuildingsSettings.Find(x => x.Name == Item.Id).BuildingsEvolutionSettings[0].UnlockLvl)
				{
					return;
				}
				BM.BuildingToBuild = Item.Id;
				BM.Currency = Item.Currency;
                _sM.CBM.ExitShopToBuild();
                _sM.gameObject.SetActive(false);
			}
		}
		else if(Item.Categories.Find(x => x.Id.Contains("character"))!=null)
		{
			// Inventory, network and mission updates only happen after DebitCurrencyCB succeeds.
			if(BM.CBM.DebitCurrencyCB(Item.Currency))
			{
				CityBuilderProfileManager.AddInventoryItem(Item.Id, 0, false);
				if(!ProfileManager.offline)
					NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Buy, Item.Id);
	        	// Only the first category's filter decides between adding a staff hero and
	        	// equipping the item.
	        	if(Item.Categories[0].filter.Contains("staff"))
	        	{
                    _sM.CBM.BuilderHerosManager.ExitShopToNewHero(Item.Id);
                    _sM.CBM.GetComponent<CityBuilderMissionManager>().OwnCharacter(Item.Id);
                    _sM.gameObject.SetActive(false);
                }
                else
                {
					print("LOLOLOLOLOLOLOLOL NOT SUPPOSED TO BE HERE");
                    _sM.CBM.ExitShop();
                    _sM.CBM.ReceptionObject.SetActive(true);
                    _sM.gameObject.SetActive(false);
                    // The equip slot is chosen by substring in this order: "hat" for head, "chest"
                    // for chest, "tool" for tool, applied to the hero at the focused index.
                    _sM.CBM.GetComponent<CityBuilderMissionManager>().OwnItem(Item.Id);

                    if (Item.Id.Contains("hat")){
                        _sM.CBM.BuilderHerosManager.Heros[_sM.CBM.BuilderHerosManager.CBIH.currentFocusHero].ChangeHead(Item.Id);
                    }
                    else if (Item.Id.Contains("chest")){
                        _sM.CBM.BuilderHerosManager.Heros[_sM.CBM.BuilderHerosManager.CBIH.currentFocusHero].ChangeChest(Item.Id);
                    }
                    else if (Item.Id.Contains("tool")){
                        _sM.CBM.BuilderHerosManager.Heros[_sM.CBM.BuilderHerosManager.CBIH.currentFocusHero].ChangeTool(Item.Id);
                    }
                    else
                    {
                        Debug.LogError("Item not equippable?");
                    }

                    // Reopens the focused hero's menu and dressing view, then points the camera at
                    // that hero.
                    _sM.CBM.BuilderHerosManager.CBIH.ClickMenuHero(_sM.CBM.BuilderHerosManager.Heros[_sM.CBM.BuilderHerosManager.CBIH.currentFocusHero].Name);
                    _sM.CBM.BuilderHerosManager.CBIH.ShowDressing(true);
                    _sM.CBM.CurrentCameraHolder.Focus(_sM.CBM.BuilderHerosManager.Heros[_sM.CBM.BuilderHerosManager.CBIH.currentFocusHero].gameObject);
	        	}
			}
		}
		else if(Item.Categories.Find(x => x.Id.Contains("plots")) != null)
		{
			// On a successful debit the plot is added to inventory, reported to missions, and the
			// shop closes into plot placement.
			if(BM.CBM.DebitCurrencyCB(Item.Currency))
			{
				if(!ProfileManager.offline)
					NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Buy, Item.Id);

				CityBuilderManager.AudioInput.Play("new_plot");
				CityBuilderProfileManager.AddInventoryItem(Item.Id, 0, false);

				_sM.CBM.GetComponent<CityBuilderMissionManager>().BuyBulding(Item.Id);
				_sM.CBM.ExitShopToNewPlot(Item.Id);
				_sM.gameObject.SetActive(false);
			}

		}
		else if(Item.Currency.Id == XMLStructure.Currencies.TypeOfCurrency.Hard)
		{
			// The Buy request goes out before the debit result is known.
			if(!ProfileManager.offline)
				NetManager.Instance.SendRequestOfType(NetworkLowAPI.Request.TypeOfRequest.Buy, Item.Id);

			string[] itemId = (Item.Id).Split ('_');
			int amount;
			// The credited amount is the last id token, so "..._50" credits 50 unless the energy
			// case below replaces it.
			if(int.TryParse(itemId[itemId.Length-1],out amount))
			{

				// Energy refills cost the missing energy, clamped at 0: with maxEnergy 30 and 12
				// current, the price becomes 18. This writes into Item.Currency.Amount, so the
				// item's stored price changes for later reads.
				if(Item.Categories[0].filter.Contains("energy"))
				{
					Item.Currency.Amount = ProfileManager.currentCurrencies.maxEnergy - ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == XMLStructure.Currencies.TypeOfCurrency.Energy).Amount;
					if(Item.Currency.Amount <= 0)
					{
						Item.Currency.Amount = 0;
					}
				}
				// CGodMode credits without debiting.
				if(CityBuilderManager.CGodMode || _sM.CBM.DebitCurrencyCB(Item.Currency))
				{

					XMLStructure.Currencies.LocalCurrency lc = new XMLStructure.Currencies.LocalCurrency();
					// The first category's filter picks the credited currency, testing "hc", "sc",
					// "smiley", "energy" in that order; when none matches, lc.Id keeps the value
					// of a new LocalCurrency.
					if(Item.Categories[0].filter.Contains("hc"))
					{
						lc.Id = XMLStructure.Currencies.TypeOfCurrency.Hard;
						// UpdateShopUI only changes the entry when its filter contains "energy".
						UpdateShopUI();
					}
					else if(Item.Categories[0].filter.Contains("sc"))
					{
						lc.Id = XMLStructure.Currencies.TypeOfCurrency.Soft;
						UpdateShopUI();
					}
					else if(Item.Categories[0].filter.Contains("smiley"))
					{
						lc.Id = XMLStructure.Currencies.TypeOfCurrency.Smiley;
						UpdateShopUI();
					}
					else if(Item.Categories[0].filter.Contains("energy"))
					{
						lc.Id = XMLStructure.Currencies.TypeOfCurrency.Energy;
						// The energy credit equals the missing energy, 18 in the example above,
						// not the id token.
						amount = ProfileManager.currentCurrencies.maxEnergy - ProfileManager.currentCurrencies.listOfCurrency.Find(x => x.Id == XMLStructure.Currencies.TypeOfCurrency.Energy).Amount;
						UpdateShopUI();
					}
					lc.Amount = amount;
					BM.CBM.CreditCurrencyCB(lc);
					RefreshPackUI();
				}
			}
		}
	}
	/// <summary>
	/// The Id must match, and unless lvl is 0 the levels must match too. A catalogue entry with lvl
	/// -1 compared with the default otherItemLvl of 0 gives false.
	/// </summary>
	public bool CompareToItem(string otherItemName,int otherItemLvl = 0)
	{
		bool compare = false; 
		if (Item != null) {
			compare = Item.Id.Equals (otherItemName);
			if (lvl != 0) {
				compare &= lvl == otherItemLvl;
			}
		}
		return compare;
	}

	public void ActivateNewItemNotif(bool active)
	{
		// The bubble object is optional, hence the null check.
		if (NewItemBubble != null) {
			NewItemBubble.SetActive (active);
		}
	}


	private void RefreshPackUI ()
	{
		// The manager's pack list is only refreshed when the selected category name contains
		// "pack" and the selected filter name contains "all".
		if(CityBuilderProfileManager.ShopInterface.ShopCategory[_sM.currentCategory].Name.Contains("pack")
			&& CityBuilderProfileManager.ShopInterface.ShopCategory[_sM.currentCategory].filters[_sM.currentFilter].Name.Contains("all"))
		{
			_sM.RefreshPackUI();
		}
	
	}

	private void UpdateShopUI()
	{
		// Marks an energy entry as full after a refill: button disabled, full label, coin hidden,
		// background recoloured.
		if(Item.Categories[0].filter.Contains("energy"))
		{
			ItemButton.interactable = false;
			Price.text = Localization.Instance.GetLabel("shop_energy_full");
			Coin.gameObject.SetActive(false);
			SetBGColor();
		}
	}

	/// <summary>
	/// Returns true on every path; early returns leave the entry locked with SetBGColor already
	/// applied.
	/// </summary>
	private bool ShopInit()
	{
		Image.gameObject.SetActive(true);
		HelpHolder.SetActive(false);
		Price.transform.parent.gameObject.SetActive(true);
		MoneyGain.Text.transform.parent.parent.parent.gameObject.SetActive(true);
		XPGain.Text.transform.parent.parent.parent.gameObject.SetActive(true);
		HelpButton.gameObject.SetActive(true);


		Bg.SetActive(true);
		string thumbFileAdress = ShopManagerV2.GetThumbPath(Item, 1);
		Image.sprite = Resources.Load<Sprite>(thumbFileAdress);
		LoadInformation();
		
		// For placeables, the owned count adds every placed building with the same settings name
		// across all plots to the inventory quantity.
		int quantityItem = CityBuilderProfileManager.GetQuantityItem(Item.Id);
		if(Item.Categories.Find(x => x.Id.Contains("building"))!=null
			|| Item.Categories.Find(x => x.Id.Contains("house"))!=null
			|| Item.Categories.Find(x => x.Id.Contains("deco"))!=null)
		{
			foreach (PlotManager plot in _sM.CBM.Plots) 
			{
				foreach(Building building in plot.Buildings) 
				{
					if (building.BuildingSettings.Name == Item.Id) {
						quantityItem++;
					}
				}
			}
		}
		// A Unique item owned at least once shows the owned label and cannot be bought again.
		if(Item.Type == XMLStructure.ShopItems.TypeOfItem.Unique && quantityItem > 0) 
		{
			Price.color = Color.white;
			Price.text = Localization.Instance.GetLabel("shopitem_owned");
			ItemButton.interactable = false;
			Coin.gameObject.SetActive(false);
		}
		else
		{
			if(Item.Type == XMLStructure.ShopItems.TypeOfItem.Pack && Item.Currency.Id == XMLStructure.Currencies.TypeOfCurrency.RealMoney) 
			{
				// >>>>> REALMONEY IAP!
				Price.color = Color.white;
				// Amount is stored in hundredths, so 199 shows as 1.99, formatted in the current
				// culture.
				Price.text = (Item.Currency.Amount*0.01f).ToString();
				ItemButton.interactable = true;
			}
			else
			{
				Title.text = Localization.Instance.GetLabel(Item.Id);
				if(Item.Categories.Find(x => x.Id.Contains("building"))!=null
				   || Item.Categories.Find(x => x.Id.Contains("house"))!=null
				   || Item.Categories.Find(x => x.Id.Contains("deco"))!=null
				   || Item.Categories.Find(x => x.Id.Contains("characters"))!=null
				   || Item.Categories.Find(x => x.Id.Contains("plot"))!=null
				)
				{
					// Without building settings, unlockElement stays -1 and every lock comparison
					// below uses -1.
					XMLStructure.CityBuilderBuildingsSettings.Settings settings = CityBuilderProfileManager.Buildings.BuildingsSettings.Find (x => x.Name == Item.Id);
					int unlockElement = -1;
					if (settings != null) {
						unlockElement = settings.BuildingsEvolutionSettings [0].UnlockLvl;
					}

					if (!_sM.CBM.UnlockGodMode) {
						// Lock checks run in order; the first one that matches disables the button
						// and returns.
						if (Item.Categories [0].filter.Contains ("social")) {
							if (CityBuilderProfileManager.PlayerSave.player.socialLvl <= unlockElement) {
								ItemButton.interactable = false;
								Price.color = Color.white;
								Price.text = Localization.Instance.GetLabel ("shopitem_social") + unlockElement;
								Coin.gameObject.SetActive (false);
								SetBGColor ();
								return true;
							}
						} else if (Item.Categories [0].Id == "cat_decos" && Item.Categories [0].filter.Contains ("minigames") ||
						           Item.Categories [0].Id == "cat_characters" && (Item.Id.Contains ("minigolf") || Item.Id.Contains ("runner"))) {
							// These ids need at least four underscore parts, with a 1-based world
							// at index 2 and trophies needed at index 3: "deco_golf_2_5" gives
							// world 2 and 5 trophies. int.Parse throws when either part is not a
							// number.
							string[] id = Item.Id.Split ('_');
							int world = int.Parse (id [2]);
							int trophyNeeded = int.Parse (id [3]);


							if (Item.Id.Contains ("minigolf")) {
								int nbPlayerTrophy = -1;
								XMLStructure.MiniGameReward mGR = _sM.mGR.Find (x => x.minigame == "minigolf");
								// Without a minigolf record covering the world the count stays -1,
								// so any requirement of 0 or more locks the item.
								if (mGR != null && mGR.cups.cupPerWorld.Count > 0 && mGR.cups.cupPerWorld.Count >= world) {
									nbPlayerTrophy = mGR.cups.cupPerWorld[world-1];
								}

								if (nbPlayerTrophy < trophyNeeded) {
									ItemButton.interactable = false;
									Price.text = Localization.Instance.GetLabel ("shopitem_lock");
									Coin.sprite = Resources.Load<Sprite> ("City Builder/Thumb/Icons/" + "minigolf_icon");
									Price.color = Color.white;
									Coin.gameObject.SetActive (true);
									SetBGColor ();
									return true;
								}
							} else if (Item.Id.Contains ("runner")) {
								
								int nbPlayerTrophy = -1;
								XMLStructure.MiniGameReward mGR = _sM.mGR.Find (x => x.minigame == "runner");

								// A missing runner record counts as 0 trophies, but a record too
								// short for the world keeps -1.
								if (mGR == null) {
									nbPlayerTrophy = 0;
								} else if (mGR.cups.cupPerWorld.Count > 0 && mGR.cups.cupPerWorld.Count >= world) {
									nbPlayerTrophy = mGR.cups.cupPerWorld[world-1];
								}
								if (nbPlayerTrophy < trophyNeeded) {
									ItemButton.interactable = false;
									Price.color = Color.white;
									Price.text = Localization.Instance.GetLabel ("shopitem_lock");
									Coin.gameObject.SetActive (true);
									Coin.sprite = Resources.Load<Sprite> ("City Builder/Thumb/Icons/" + "runner_icon");
									SetBGColor ();
									return true;
								}


							} else if (CityBuilderProfileManager.PlayerSave.player.socialLvl <= unlockElement) {
								ItemButton.interactable = false;
								HelpButton.interactable = false;
								Price.color = Color.white;
								Price.text = Localization.Instance.GetLabel ("shopitem_social") + unlockElement;
								Coin.gameObject.SetActive (false);
								SetBGColor ();
								return true;
							}



						} 
						else if(CityBuilderProfileManager.GetLevelCamping() < unlockElement )
						{
							// Level lock: a camping level below unlockElement shows the level
							// label followed by the required level.
							ItemButton.interactable = false;
							HelpButton.interactable = false;
							Price.color = Color.white;
							Price.text = string.Format("{0} {1}", Localization.Instance.GetLabel("runner_level"), unlockElement);
							Coin.gameObject.SetActive(false);
							SetBGColor();
							return true;
						}

					}
					
				}

				// The price turns red when the player holds less than the cost; playerValue is
				// read without a null check.
				if (Item.Currency.Amount > 0) {
					Color cur = Color.white;
					int? playerValue = ProfileManager.GetCurrencyAmount (Item.Currency.Id);
					if (playerValue.Value < Item.Currency.Amount) {
						cur = Color.red;
					}

					Price.color = cur;
					if (Item.Categories [0].filter.Contains ("energy")) {
						ItemButton.interactable = false;
						// Energy entries display the missing energy instead of the price, and the
						// button stays disabled either way.
						Price.text = (ProfileManager.currentCurrencies.maxEnergy - ProfileManager.currentCurrencies.listOfCurrency.Find (x => x.Id == XMLStructure.Currencies.TypeOfCurrency.Energy).Amount).ToString ();
						if (int.Parse (Price.text) <= 0) {
							Price.text = Localization.Instance.GetLabel ("shop_energy_full");
							Coin.gameObject.SetActive (false);
							// Drops the last underscore token for the title key: "energy_pack_10"
							// becomes "energy_pack".
							string[] itemId = (Item.Id).Split ('_');
							string newId = string.Empty;
							for (int i = 0; i < itemId.Length - 1; i++) {
								newId += itemId [i];
								if (i != itemId.Length - 2) {
									newId += '_';
								}
							}
							Title.text = Localization.Instance.GetLabel (newId);
							SetBGColor ();
							return true;
						}
					} else {
						Price.text = Item.Currency.Amount.ToString ();
					}
				} else {
					Price.text = Localization.Instance.GetLabel ("shopitem_free");
					
				}
				ItemButton.interactable = true;
			}
			
			Coin.gameObject.SetActive(true);
			// The coin sprite is looked up by the currency enum's integer value.
			Coin.sprite = ProfileManager.GetCoinSprite((int)Item.Currency.Id);
		}
		// Pack titles drop the trailing amount token, with the same stripping as above.
		if (Item.Type != XMLStructure.ShopItems.TypeOfItem.Pack) {
			Title.text = Localization.Instance.GetLabel (Item.Id);
		} else {
			string[] itemId = (Item.Id).Split ('_');
			string newId = string.Empty;
			for (int i = 0; i < itemId.Length - 1; i++) {
				newId += itemId [i];
				if (i != itemId.Length - 2) {
					newId += '_';
				}
			}
			Title.text = Localization.Instance.GetLabel (newId);
		}
		SetBGColor ();
		return true;
	}
	
	private void SetBGColor()
	{
		// Depends on ItemButton.interactable, so it must run after the button state is decided.
		Bg.GetComponent<Image> ().color = ItemButton.interactable?ItemNormalColor:ItemDisabledColor;
	}
	/// <summary>
	/// only used for the archipel set
	/// </summary>
	/// <returns><c>true</c> if the item is displayed, <c>false</c> otherwise.</returns>
	/// <param name="item">Item.</param>
	private bool ArchiInit(XMLStructure.CityBuilderInventory.Item item)
	{
		// A zero quantity returns false before any UI is changed.
		if(item.Quantity == 0) return false;

		XMLStructure.ShopItems.CityBuilderShop.Item i = _sM.CBPM.CurrentShop.CityBuilderShopItem.Items.Find(x => x.Id==item.Name);
		string thumbFileAdress = ShopManagerV2.GetThumbPath(i, item.Lvl);
		Image.sprite = Resources.Load<Sprite>(thumbFileAdress);

		Image.gameObject.SetActive(true);
		if (item.Lvl > 0) {
			// Only levels above 0 show a level label; otherwise the title's parent is hidden.
			Title.text = string.Format("{0} {1}",Localization.Instance.GetLabel("runner_level"),item.Lvl);

			Title.transform.parent.gameObject.SetActive(true);
		} else {
			Title.transform.parent.gameObject.SetActive(false);
		}
		// Shows the quantity as "x3" for three owned.
		Price.text = "x" + item.Quantity.ToString();
		Price.transform.parent.gameObject.SetActive(true);

		// Each new-item flag is shown once and then cleared, so the next init hides the bubble.
		// Ghost data is checked before gambling, so only one flag is cleared per call.
		if (item.FromGhostData) {
			ActivateNewItemNotif (true);
			item.FromGhostData = false;
		}
		else if (item.FromGambling) {
			ActivateNewItemNotif (true);
			item.FromGambling = false;
		}
		else
		{
			ActivateNewItemNotif (false);
		}


		return true;
	}


	public void Clear()
	{
		// Setting Item to null makes Build return early until the entry is initialized again.
		Item = null;
		Image.sprite = null;
		Image.gameObject.SetActive(false);
		Title.text = string.Empty;

		Title.transform.parent.gameObject.SetActive(false);
		Price.text = string.Empty;

		Price.transform.parent.gameObject.SetActive(false);
		lvl = -1;
	}
	private void LoadInformation()
	{
		// Gain rows come from the first evolution settings: None hides both rows, Deco and Path
		// show only XP, House shows population, and any other type shows the first CycleGain.
		XMLStructure.CityBuilderBuildingsSettings.Settings _setting = CityBuilderProfileManager.Buildings.BuildingsSettings.Find (x => x.Name == Item.Id);
		if (_setting != null) {
			XMLStructure.CityBuilderBuildingsSettings.Settings.EvolutionSettings _evSetting = _setting.BuildingsEvolutionSettings [0];
			if (_setting.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.None) {
				MoneyGain.Text.transform.parent.parent.gameObject.SetActive (false);
				XPGain.Text.transform.parent.parent.gameObject.SetActive (false);
			} else if (_setting.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Deco 
				|| _setting.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.Path) {
				MoneyGain.Text.transform.parent.parent.gameObject.SetActive (false);
				XPGain.Text.transform.parent.parent.gameObject.SetActive (true);
			} else if (_setting.CurrentType == XMLStructure.CityBuilderBuildingsSettings.Settings.TypeOfBuilding.House) {
				XPGain.Text.transform.parent.parent.gameObject.SetActive (true);
				MoneyGain.Text.transform.parent.parent.gameObject.SetActive (true);
				MoneyGain.Image.sprite = _sM.Pop;
				MoneyGain.Text.text = _evSetting.Population.ToString ();

			} else {
				XPGain.Text.transform.parent.parent.gameObject.SetActive (true);
				MoneyGain.Text.transform.parent.parent.gameObject.SetActive (true);
				MoneyGain.Image.sprite = ProfileManager.GetCoinSprite((int)_evSetting.CycleGain[0].Id);
				MoneyGain.Text.text = _evSetting.CycleGain [0].Amount.ToString ();
			}
			XPGain.Image.sprite = _sM.CBPM.XPIcon;
			XPGain.Text.text = _evSetting.GainXP.ToString ();

			// Types whose integer value exceeds 4000 pass the manager's icons to sLD, load full
			// details and enable the help button.
			if ((int)_setting.CurrentType > 4000) {
				sLD.Pop = _sM.Pop;
				sLD.Clock = _sM.Clock;
				sLD.Cooldown = _sM.Cooldown;
				sLD.LoadCompleteInformation (_setting);
				HelpButton.interactable = true;
			} else {
				HelpButton.interactable = false;
			}
				
		} else {
			// Items without building settings get no help button and no gain rows.
			HelpButton.interactable = false;
			MoneyGain.Text.transform.parent.parent.gameObject.SetActive (false);
			XPGain.Text.transform.parent.parent.gameObject.SetActive (false);
		}


	}
}
