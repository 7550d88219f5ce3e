/*
 * Drives the category and filter buttons of the shop screen owned by ShopManager sM. Selecting a
 * category tints its header, unselects the other categories, labels the filter buttons from the
 * category's XML entry, and then fills sM's item slots. Architect mode fills the slots from
 * sM.ItemsForArchitect at once. The normal shop spreads the fill over frames in Update, two list
 * entries per frame. Filter buttons receive the category entry from SetFilter and only change tint
 * when selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopButton : MonoBehaviour
{
	public ShopButton.ButtonType currentType;

	public Color colorSelected;

	public Color colorUnSelected;

	/// <summary>
	/// This is the category entry from the shop interface XML, matched by this GameObject's name;
	/// filter buttons get it from their category in SetFilter.
	/// </summary>
	private XMLStructure.CityBuilderShopInterface.CityBuilderCategory sBC;

	private List<XMLStructure.ShopItems.CityBuilderShop.Item> lItem = new List<XMLStructure.ShopItems.CityBuilderShop.Item>();

	private int _LCurrentItem;

	private int _CurrentItem;

	private bool _SetItem;

	private bool specificOpen;

	public bool IsArchitect
	{
		get;
		set;
	}

	public int currentFilter
	{
		get;
		set;
	}

	public ShopManager sM
	{
		get;
		set;
	}

	public void InitialiseCategory(bool sOpen)
	{
		this.sBC = CityBuilderProfileManager.ShopInterface.ShopCategory.Find((XMLStructure.CityBuilderShopInterface.CityBuilderCategory x) => x.Name == base.name);
		this.specificOpen = sOpen;
	}

	/// <summary>
	/// The given filter index is kept only when sOpen is true, because ClickFilter(false) looks the
	/// filter up by name again.
	/// </summary>
	public void Select(bool sOpen, int filter)
	{
		this.Select(false);
		this.currentFilter = filter;
		if (!this.IsArchitect)
		{
			this.ClickFilter(sOpen);
		}
	}

	/// <summary>
	/// An empty or unknown filter name falls back to index 0; ClickFilter(true) then keeps the
	/// chosen index.
	/// </summary>
	public void Select(string filter)
	{
		this.Select(false);
		if (!this.IsArchitect)
		{
			if (filter == string.Empty)
			{
				this.currentFilter = 0;
			}
			else
			{
				int num = this.sBC.filters.FindIndex((XMLStructure.CityBuilderShopInterface.CityBuilderCategory.Filter x) => x.Name == filter);
				if (num != -1)
				{
					this.currentFilter = num;
				}
				else
				{
					this.currentFilter = 0;
				}
			}
			this.ClickFilter(true);
		}
	}

	/// <summary>
	/// Only category buttons go past the tint. The loop also records this category's position in
	/// sM.currentCategory, which OnEnable checks later.
	/// </summary>
	public void Select(bool specificOpen = false)
	{
		base.transform.FindChild("Header").GetComponent<Image>().color = this.colorSelected;
		if (this.currentType == ShopButton.ButtonType.Category)
		{
			if (this.sBC == null)
			{
				this.InitialiseCategory(specificOpen);
			}
			int i;
			for (i = 0; i < this.sM.Categories.Count; i++)
			{
				if (this.sM.Categories[i].name != base.name)
				{
					this.sM.Categories[i].GetComponent<ShopButton>().Unselect();
				}
				else
				{
					this.sM.currentCategory = i;
				}
			}
			if (!this.IsArchitect)
			{
				this.SetFilterName();
				this.ClickFilter(specificOpen);
			}
			else
			{
				this.sM.ClearArchiItem();
				this.sM.UpdateItemsForArchitect();
				this.SetItem();
			}
		}
	}

	public void Unselect()
	{
		base.transform.FindChild("Header").GetComponent<Image>().color = this.colorUnSelected;
		this._SetItem = false;
		this.lItem.Clear();
	}

	/// <summary>
	/// Every slot is hidden first, because the incremental fill only activates slots. Without
	/// specificOpen, the filter index comes from this button's own name in sBC.filters, falling
	/// back to 0.
	/// </summary>
	public void ClickFilter(bool specificOpen = false)
	{
		foreach (GameObject gameObject in this.sM.Items)
		{
			gameObject.SetActive(false);
		}
		if (!specificOpen)
		{
			this.currentFilter = this.sBC.filters.FindIndex((XMLStructure.CityBuilderShopInterface.CityBuilderCategory.Filter x) => x.Name == base.transform.name);
			if (this.currentFilter == -1)
			{
				this.currentFilter = 0;
			}
		}
		this.sM.currentFilter = this.currentFilter;
		this.sM.RepositionView();
		this.SetFilter();
		this.SetItem();
	}

	/// <summary>
	/// Packs items with positive Quantity into consecutive slots. A failed Initialize hides the
	/// slot and leaves i in place, so the next item reuses that slot. For example, quantities 2, 0
	/// and 1 fill slots 0 and 1 and hide the rest.
	/// </summary>
	private void SetArchiItem()
	{
		int i = 0;
		for (int j = 0; j < this.sM.ItemsForArchitect.Count; j++)
		{
			if (this.sM.ItemsForArchitect[j].Quantity > 0)
			{
				if (this.sM.Items[i].GetComponent<ShopItem>().Initialize(this.sM.ItemsForArchitect[j], this.sM))
				{
					this.sM.Items[i].SetActive(true);
					i++;
				}
				else
				{
					this.sM.Items[i].SetActive(false);
				}
			}
		}
		while (i < this.sM.Items.Count)
		{
			this.sM.Items[i].SetActive(false);
			i++;
		}
	}

	private void SetShopItem()
	{
		this.lItem.Clear();
		this.lItem = this.sM.ItemsForCategory(this.sBC.Name);
		this._CurrentItem = 0;
		this._LCurrentItem = 0;
		this._SetItem = true;
	}

	/// <summary>
	/// Each frame handles list entries _LCurrentItem and _LCurrentItem + 1. Under subcat_all, every
	/// entry takes a slot even if Initialize fails. Under any other filter, an entry takes one slot
	/// for each matching filter name from FiltersForItem.
	/// </summary>
	private void Update()
	{
		if (this._SetItem)
		{
			if (this._LCurrentItem < this.lItem.Count)
			{
				for (int i = this._LCurrentItem; i < this._LCurrentItem + 2; i++)
				{
					if (i >= this.lItem.Count)
					{
						break;
					}
					if (this.sBC.filters[this.currentFilter].Name == "subcat_all")
					{
						if (this.sM.Items[this._CurrentItem].GetComponent<ShopItem>().Initialize(this.lItem[i], this.sM))
						{
							this.sM.Items[this._CurrentItem].SetActive(true);
						}
						else
						{
							this.sM.Items[this._CurrentItem].SetActive(false);
						}
						this._CurrentItem++;
					}
					else
					{
						string[] array = this.sM.FiltersForItem(this.lItem[i], this.sBC.Name);
						foreach (string b in array)
						{
							if (b == this.sBC.filters[this.currentFilter].Name)
							{
								if (this.sM.Items[this._CurrentItem].GetComponent<ShopItem>().Initialize(this.lItem[i], this.sM))
								{
									this.sM.Items[this._CurrentItem].SetActive(true);
								}
								this._CurrentItem++;
							}
						}
					}
				}
				this._LCurrentItem += 2;
			}
			else
			{
				this._SetItem = false;
			}
		}
	}

	private void SetItem()
	{
		if (this.IsArchitect)
		{
			this.SetArchiItem();
		}
		else
		{
			this.SetShopItem();
		}
	}

	/// <summary>
	/// Filter buttons beyond the category's filter count are hidden. The subcat_all button is also
	/// always hidden, though it still gets that filter's name.
	/// </summary>
	private void SetFilterName()
	{
		for (int i = 0; i < this.sM.Filters.Count; i++)
		{
			if (i < this.sBC.filters.Count)
			{
				this.sM.Filters[i].transform.name = this.sBC.filters[i].Name;
				this.sM.Filters[i].transform.FindChild("Header").FindChild("Text").GetComponent<Text>().text = Localization.Instance.GetLabel(this.sBC.filters[i].Name);
				if (this.sM.Filters[i].transform.name == "subcat_all")
				{
					this.sM.Filters[i].SetActive(false);
				}
				else
				{
					this.sM.Filters[i].SetActive(true);
				}
			}
			else
			{
				this.sM.Filters[i].SetActive(false);
			}
		}
	}

	private void SetFilter()
	{
		for (int i = 0; i < this.sBC.filters.Count; i++)
		{
			if (i == this.currentFilter)
			{
				ShopButton filterButton = this.sM.Filters[i].GetComponent<ShopButton>();
				if (filterButton != null)
				{
					filterButton.sBC = this.sBC;
					filterButton.Select(false);
				}
			}
			else
			{
				ShopButton filterButton = this.sM.Filters[i].GetComponent<ShopButton>();
				if (filterButton != null)
				{
					filterButton.sBC = this.sBC;
					filterButton.Unselect();
				}
			}
		}
	}

	/// <summary>
	/// Restarts the fill on re-enable only if this button's category and filter still match sM's
	/// current ones.
	/// </summary>
	private void OnEnable()
	{
		if (this.sBC != null && this.currentFilter == this.sM.currentFilter && this.sBC.Name == CityBuilderProfileManager.ShopInterface.ShopCategory[this.sM.currentCategory].Name)
		{
			this.SetItem();
		}
	}

	public enum ButtonType
	{
		None = -1,
		Category,
		Filter
	}
}
