/*
 * Picks and fills the shop's flash-deal slots for today. Awake reads the monthlySales XML and
 * chooses a CurrentDeal from today's dated entries and the weekday. Init then stores the shop
 * references and, for daily, weekend and Sunday monthly deals, rolls or restores one soft-currency
 * and one hard-currency item, whose ids persist in CityBuilderProfileManager.timers.flashSales.
 * ShowDeal, called after Init, fills the item slots according to the deal type and sets the banner
 * text. The slots are indexed directly up to index 3, so Items needs at least four entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DailyRoll : MonoBehaviour
{
	/// <summary>
	/// This stays DailyDeal if the XML fails to load, because Awake changes it only when monthlyXml
	/// is not null.
	/// </summary>
	public DailyRoll.CurrentDeal currentDeal = DailyRoll.CurrentDeal.DailyDeal;

	public CityBuilderProfileManager CBPM;

	/// <summary>
	/// This is the number of deal slots filled; the slot indexes in DailyDeal, MonthlyDeal and
	/// GenerateExclusiveSales are all derived from it.
	/// </summary>
	private int nbVignette = 3;

	public XMLStructure.MonthlySales monthlyXml;

	public GameObject banner;

	public SetLabel dealText;

	/// <summary>
	/// Awake sets this on a weekend day whose previous date had more than two entries; WeekEndDeal
	/// then shows the last-day banner text.
	/// </summary>
	private bool isLastDay;

	private bool isHardCurrency;

	private ShopManagerV2 _shopManager;

	private List<GameObject> items;

	public List<GameObject> Items
	{
		get
		{
			return this.items;
		}
	}

	/// <summary>
	/// The deal is chosen in priority order: monthly, then weekend, then daily. A date with no XML
	/// entries at all then overrides any of these to None, so a weekend with nothing listed shows
	/// no deal.
	/// </summary>
	private void Awake()
	{
		string path = "City Builder/XML/monthlySales";
		this.monthlyXml = XMLManager.OpenXml<XMLStructure.MonthlySales>(path);
		if (this.monthlyXml != null)
		{
			// Three or more entries for today make it a monthly deal, since MonthlyDeal reads three
			// entries from that list.
			if (this.monthlyXml.itemsList.item.FindAll((XMLStructure.MonthlySales.ItemsList.Item x) => x.date.Month == System.DateTime.Today.Month && x.date.Day == System.DateTime.Today.Day).Count > 2)
			{
				this.currentDeal = DailyRoll.CurrentDeal.MonthlyDeal;
			}
			else if (System.DateTime.Today.DayOfWeek == DayOfWeek.Saturday || System.DateTime.Today.DayOfWeek == DayOfWeek.Sunday)
			{
				this.currentDeal = DailyRoll.CurrentDeal.WeekEndDeal;
				// This compares the day number minus one within the same month; for example, on
				// Sunday the 14th it counts entries dated the 13th.
				if (this.monthlyXml.itemsList.item.FindAll((XMLStructure.MonthlySales.ItemsList.Item x) => x.date.Month == System.DateTime.Today.Month && x.date.Day == System.DateTime.Today.Day - 1).Count > 2)
				{
					this.isLastDay = true;
				}
			}
			else
			{
				this.currentDeal = DailyRoll.CurrentDeal.DailyDeal;
			}
			if (this.monthlyXml.itemsList.item.FindAll((XMLStructure.MonthlySales.ItemsList.Item x) => x.date.Month == System.DateTime.Today.Month && x.date.Day == System.DateTime.Today.Day).Count == 0)
			{
				this.currentDeal = DailyRoll.CurrentDeal.None;
			}
		}
	}

	/// <summary>
	/// Must run after Awake and before ShowDeal, because ShowHCSoftSales looks up the item ids that
	/// this method stores.
	/// </summary>
	public void Init(ShopManagerV2 shopManager, List<GameObject> _shopItems, CityBuilderProfileManager _CPBM)
	{
		this._shopManager = shopManager;
		this.items = _shopItems;
		this.CBPM = _CPBM;
		// Index 0 holds the hard-currency item id and index 1 the soft one, so an empty list gets
		// two placeholder slots before anything writes to it by index.
		if (CityBuilderProfileManager.timers.flashSales.itemId.Count == 0)
		{
			CityBuilderProfileManager.timers.flashSales.itemId.Add(string.Empty);
			CityBuilderProfileManager.timers.flashSales.itemId.Add(string.Empty);
		}
		// A monthly deal on Sunday falls back to DailyDeal inside MonthlyDeal, so it needs the
		// currency items too. Soft runs before hard because only the hard call stamps FinishSales
		// with today. In the reverse order, the soft call would see today's stamp and keep the old
		// id.
		if (this.currentDeal == DailyRoll.CurrentDeal.DailyDeal || this.currentDeal == DailyRoll.CurrentDeal.WeekEndDeal || (this.currentDeal == DailyRoll.CurrentDeal.MonthlyDeal && System.DateTime.Today.DayOfWeek == DayOfWeek.Sunday))
		{
			this.GenerateHCSoftSales(false);
			this.GenerateHCSoftSales(true);
		}
	}

	/// <summary>
	/// For None, the switch matches no case and nothing is filled.
	/// </summary>
	public void ShowDeal()
	{
		switch (this.currentDeal)
		{
		case DailyRoll.CurrentDeal.DailyDeal:
			this.DailyDeal();
			break;
		case DailyRoll.CurrentDeal.WeekEndDeal:
			this.WeekEndDeal();
			break;
		case DailyRoll.CurrentDeal.MonthlyDeal:
			this.MonthlyDeal();
			break;
		}
	}

	/// <summary>
	/// With nbVignette at 3, i 0 is the exclusive item, which GenerateExclusiveSales places in slot
	/// 3. i 1 shows the soft-currency item in slot 1, and i 2 shows the hard-currency item in slot
	/// 2.
	/// </summary>
	public void DailyDeal()
	{
		for (int i = 0; i < this.nbVignette; i++)
		{
			if (i == this.nbVignette - 2 || i == this.nbVignette - 1)
			{
				this.isHardCurrency = (i == this.nbVignette - 1);
				this.ShowHCSoftSales(this.isHardCurrency, i);
			}
			else
			{
				XMLStructure.MonthlySales.ItemsList.Item skinOrExcluItem = new XMLStructure.MonthlySales.ItemsList.Item();
				// Takes the first XML entry dated today. Awake sets None when there is no such
				// entry, so ShowDeal never reaches this line without one.
				skinOrExcluItem = this.monthlyXml.itemsList.item.Find((XMLStructure.MonthlySales.ItemsList.Item x) => x.date.Month == System.DateTime.Today.Month && x.date.Day == System.DateTime.Today.Day);
				this.GenerateExclusiveSales(i, skinOrExcluItem);
			}
		}
		this.banner.SetActive(false);
		this.ForceSave();
	}

	public void WeekEndDeal()
	{
		// Fills the same slots as a daily deal; only the banner and its text differ.
		this.DailyDeal();
		this.banner.SetActive(true);
		if (this.isLastDay)
		{
			this.dealText.SetLabelName("daily_roll_top_last");
		}
		else
		{
			this.dealText.SetLabelName("daily_roll_top_weekly");
		}
		this.dealText.ForceRefresh();
	}

	/// <summary>
	/// On Sunday the monthly deal uses the daily layout under the monthly banner. On other days,
	/// today's three XML entries fill the slots: entry 0 goes to slot 3, entry 1 to slot 2, and
	/// entry 2 to slot 1.
	/// </summary>
	public void MonthlyDeal()
	{
		if (System.DateTime.Today.DayOfWeek == DayOfWeek.Sunday)
		{
			this.DailyDeal();
		}
		else
		{
			List<XMLStructure.MonthlySales.ItemsList.Item> list = new List<XMLStructure.MonthlySales.ItemsList.Item>();
			list = this.monthlyXml.itemsList.item.FindAll((XMLStructure.MonthlySales.ItemsList.Item x) => x.date.Month == System.DateTime.Today.Month && x.date.Day == System.DateTime.Today.Day);
			for (int i = 0; i < this.nbVignette; i++)
			{
				// Needs at least three entries for today; Awake checks for more than two before
				// choosing this deal.
				this.GenerateExclusiveSales(i, list[i]);
			}
		}
		this.banner.SetActive(true);
		this.dealText.SetLabelName("daily_roll_top_monthly");
		this.dealText.ForceRefresh();
	}

	private void ForceSave()
	{
		GPGSCenter.RequestAutoSave();
	}

	/// <summary>
	/// Reads the id saved by GenerateHCSoftSales, so Init must have run first. The item found is
	/// the same catalog entry that GenerateHCSoftSales gave its discount.
	/// </summary>
	private void ShowHCSoftSales(bool isHardCurrency, int idx)
	{
		XMLStructure.ShopItems.CityBuilderShop.Item item = new XMLStructure.ShopItems.CityBuilderShop.Item();
		item = ProfileManager.CurrentShopStatic.CityBuilderShopItem.Items.Find((XMLStructure.ShopItems.CityBuilderShop.Item x) => x.Id == CityBuilderProfileManager.timers.flashSales.itemId[(!isHardCurrency) ? 1 : 0]);
		GameObject gameObject = this.items[idx];
		if (gameObject != null)
		{
			gameObject.SetActive(true);
			// The third Initialize argument is false only for a Unique item that is already in the
			// inventory or already placed on the map; every other item passes true.
			if (item.Type == XMLStructure.ShopItems.TypeOfItem.Unique)
			{
				if (CityBuilderProfileManager.CurrentInventory.InventoryItem.Find((XMLStructure.CityBuilderInventory.Item x) => x.Name == item.Id) == null && !this.CBPM.tutoManager.CM.IsBuildingPresentOnMap(item))
				{
					gameObject.GetComponent<ShopItemV2>().Initialize(item, this._shopManager, true);
				}
				else
				{
					gameObject.GetComponent<ShopItemV2>().Initialize(item, this._shopManager, false);
				}
			}
			else
			{
				gameObject.GetComponent<ShopItemV2>().Initialize(item, this._shopManager, true);
			}
		}
	}

	/// <summary>
	/// The banner key is written onto the catalog entry itself before the slot is initialized, so
	/// that entry keeps the change for later lookups.
	/// </summary>
	private void GenerateExclusiveSales(int idx, XMLStructure.MonthlySales.ItemsList.Item SkinOrExcluItem)
	{
		XMLStructure.ShopItems.CityBuilderShop.Item item = new XMLStructure.ShopItems.CityBuilderShop.Item();
		item = ProfileManager.CurrentShopStatic.CityBuilderShopItem.Items.Find((XMLStructure.ShopItems.CityBuilderShop.Item x) => x.Id == SkinOrExcluItem.id);
		GameObject gameObject = this.items[this.nbVignette - idx];
		if (gameObject != null)
		{
			item.Banner = "daily_roll_top_exclu";
			gameObject.SetActive(true);
			gameObject.GetComponent<ShopItemV2>().Initialize(item, this._shopManager, true);
		}
	}

	private void GenerateHCSoftSales(bool isHardCurrency)
	{
		XMLStructure.ShopItems.CityBuilderShop.Item item = new XMLStructure.ShopItems.CityBuilderShop.Item();
		if (CityBuilderProfileManager.timers.flashSales == null || CityBuilderProfileManager.timers.flashSales.FinishSales.DayOfWeek != System.DateTime.Today.DayOfWeek)
		{
			item = this.GetRandomItem(isHardCurrency ? XMLStructure.Currencies.TypeOfCurrency.Hard : XMLStructure.Currencies.TypeOfCurrency.Soft);
			CityBuilderProfileManager.timers.flashSales.itemId[(!isHardCurrency) ? 1 : 0] = item.Id;
			if (isHardCurrency)
			{
				CityBuilderProfileManager.timers.flashSales.FinishSales = System.DateTime.Today;
			}
		}
		else
		{
			item = ProfileManager.CurrentShopStatic.CityBuilderShopItem.Items.Find((XMLStructure.ShopItems.CityBuilderShop.Item x) => x.Id == CityBuilderProfileManager.timers.flashSales.itemId[(!isHardCurrency) ? 1 : 0]);
			if (item == null)
			{
				item = this.GetRandomItem(isHardCurrency ? XMLStructure.Currencies.TypeOfCurrency.Hard : XMLStructure.Currencies.TypeOfCurrency.Soft);
				CityBuilderProfileManager.timers.flashSales.itemId[(!isHardCurrency) ? 1 : 0] = item.Id;
			}
		}
		// The discount is set on the catalog entry itself, so both restored and newly rolled items
		// get the current XML discount each time Init runs.
		item.DiscountAmount = ((!isHardCurrency) ? this.monthlyXml.itemsList.ScDiscount : this.monthlyXml.itemsList.HcDiscount);
	}

	/// <summary>
	/// Each catalog entry is first kept or nulled by ownership, type and category rules. The
	/// survivors are then narrowed to the requested currency and price.
	/// </summary>
	private XMLStructure.ShopItems.CityBuilderShop.Item GetRandomItem(XMLStructure.Currencies.TypeOfCurrency currencyType)
	{
		List<XMLStructure.ShopItems.CityBuilderShop.Item> affordable = new List<XMLStructure.ShopItems.CityBuilderShop.Item>();
		List<XMLStructure.ShopItems.CityBuilderShop.Item> candidates = new List<XMLStructure.ShopItems.CityBuilderShop.Item>();
		List<XMLStructure.ShopItems.CityBuilderShop.Item> items = ProfileManager.CurrentShopStatic.CityBuilderShopItem.Items;
		for (int i = 0; i < items.Count; i++)
		{
			XMLStructure.ShopItems.CityBuilderShop.Item item = new XMLStructure.ShopItems.CityBuilderShop.Item();
			if (items[i].Type == XMLStructure.ShopItems.TypeOfItem.Unique)
			{
				// A Unique item qualifies only if the player neither holds it in the inventory nor
				// has it on the map. Ids containing "set" also need CountInvalidBonusItems to
				// report zero.
				if (CityBuilderProfileManager.CurrentInventory.InventoryItem.Find((XMLStructure.CityBuilderInventory.Item x) => x.Name == items[i].Id) == null && !this.CBPM.tutoManager.CM.IsBuildingPresentOnMap(items[i]))
				{
					if (items[i].Id.Contains("set"))
					{
						if (this._shopManager.CountInvalidBonusItems(items[i]) == 0)
						{
							item = items[i];
						}
					}
					else
					{
						item = items[i];
					}
				}
			}
			else if (items[i].Type != XMLStructure.ShopItems.TypeOfItem.Pack)
			{
				item = items[i];
			}
			// Soft deals skip the houses, buildings, characters and rewards categories, while hard
			// deals skip only characters and rewards. For both currencies, a category with an
			// invisible filter or an event id removes the item.
			if (currencyType == XMLStructure.Currencies.TypeOfCurrency.Soft)
			{
				if (items[i].Categories.Exists((XMLStructure.ShopItems.CityBuilderShop.Item.Category x) => x.Id.Contains("houses") || x.Id.Contains("buildings") || x.Id.Contains("characters") || x.Id.Contains("rewards")))
				{
					item = null;
				}
			}
			if (currencyType == XMLStructure.Currencies.TypeOfCurrency.Hard)
			{
				if (items[i].Categories.Exists((XMLStructure.ShopItems.CityBuilderShop.Item.Category x) => x.Id.Contains("characters") || x.Id.Contains("rewards")))
				{
					item = null;
				}
			}
			if (items[i].Categories.Exists((XMLStructure.ShopItems.CityBuilderShop.Item.Category x) => x.filter.Contains("invisible") || x.Id.Contains("event")))
			{
				item = null;
			}
			if (item != null)
			{
				candidates.Add(item);
			}
		}
		// For both currencies, the price must be strictly above MinimumHcCost, and ids containing
		// plot_ are excluded.
		affordable = candidates.FindAll((XMLStructure.ShopItems.CityBuilderShop.Item x) => x.Currency.Id == currencyType && x.Currency.Amount > (double)this.monthlyXml.itemsList.MinimumHcCost && !x.Id.Contains("plot_"));
		// Random.Range with int bounds excludes the maximum, so each affordable entry is equally
		// likely. With no entries, Range(0, 0) returns 0 and the indexer throws.
		return affordable[UnityEngine.Random.Range(0, affordable.Count)];
	}

	public enum CurrentDeal
	{
		None,
		DailyDeal,
		WeekEndDeal,
		MonthlyDeal
	}
}
