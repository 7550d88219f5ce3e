/*
 * Binds a shop button to one item. On enable it splits Id on underscores, looks up the price and
 * currency, and fills the price, coin icon, pack image and title. Click debits the price and
 * grants the item. If the debit fails, it cancels, and for hard currency with PopUpHC set it
 * copies this item into that popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using static XMLStructure;
using static XMLStructure.Currencies;
using static XMLStructure.ShopItems;

public class SetLabelShop : MonoBehaviour
{
	public TypeOfGame GameType;

	public string Id;

	public Sprite packIcon;

	public SetLabelShop PopUp;

	public SetLabelShop PopUpHC;

	public Text Title;

	private LocalCurrency lC;

	/// <summary>
	/// AddItemToProfile and SetTitle read indexes 0 to 2, where index 0 is compared with an item
	/// type name.
	/// </summary>
	protected string[] split;

	public virtual void InitPopUp()
	{
		this.PopUp.Id = this.Id;
		this.PopUp.GameType = this.GameType;
		this.PopUp.packIcon = this.packIcon;
		this.PopUp.lC = this.lC;
	}

	/// <summary>
	/// Copies the same fields as InitPopUp(), but into PopUpHC.
	/// </summary>
	public void InitPopUp(bool IsPopupHc)
	{
		this.PopUpHC.Id = this.Id;
		this.PopUpHC.GameType = this.GameType;
		this.PopUpHC.packIcon = this.packIcon;
		this.PopUpHC.lC = this.lC;
	}

	public virtual void Click()
	{
		if (ProfileManager.DebitCurrency(this.lC.Id, this.lC.Amount))
		{
			this.AddItemToProfile();
		}
		else
		{
			this.CancelPurchase();
			if (this.lC.Id == TypeOfCurrency.Hard && this.PopUpHC != null)
			{
				this.InitPopUp(true);
			}
		}
	}

	public virtual void CancelPurchase()
	{
	}

	public void BuyCurrency()
	{
	}

	protected virtual void AddItemToProfile()
	{
		// Ids with more than three parts grant nothing. For example, "PowerUp_magnet_3" adds 3
		// magnet power-ups for MiniGolf or Runner, and int.Parse throws if the third part is not
		// numeric.
		if (this.split.Length > 3)
		{
			return;
		}
		switch (this.GameType)
		{
		case TypeOfGame.MiniGolf:
		case TypeOfGame.Runner:
			if (this.split[0] == TypeOfItem.PowerUp.ToString())
			{
				ProfileManager.AddPowerUpNbAvailable(this.split[1], int.Parse(this.split[2]));
			}
			break;
		case TypeOfGame.Petanque:
			TypeOfItem.PermanentlyUnlock.ToString();
			// Petanque unlocks by the key "split[1]_split[2]".
			PetanqueProfileManager.UpdatePetanqueProfile(string.Format("{0}_{1}", this.split[1], this.split[2]));
			break;
		}
	}

	protected virtual void OnEnable()
	{
		this.split = this.Id.Split(new char[]
		{
			'_'
		});
		this.lC = ProfileManager.GetShopLabel(this.GameType, this.Id);
		Transform transform;
		if (this.lC == null)
		{
			transform = base.transform.FindChild("price");
			if (transform != null)
			{
				transform.GetComponent<Text>().text = "Error";
			}
		}
		else
		{
			transform = base.transform.FindChild("price");
			if (transform != null)
			{
				transform.GetComponent<Text>().text = this.lC.Amount.ToString();
			}
		}
		transform = base.transform.FindChild("icon_coin");
		if (transform != null && this.lC != null)
		{
			transform.GetComponent<Image>().sprite = ProfileManager.GetCoinSprite((int)this.lC.Id);
		}
		transform = base.transform.FindChild("pack");
		if (transform != null)
		{
			Image component = transform.GetComponent<Image>();
			Color color = component.color;
			// Setting alpha to 0 hides the pack image when no icon is set and keeps its tint.
			if (this.packIcon != null)
			{
				component.sprite = this.packIcon;
				color.a = 1f;
			}
			else
			{
				color.a = 0f;
			}
			component.color = color;
		}
		if (this.Title != null)
		{
			this.SetTitle();
		}
	}

	protected virtual void SetTitle()
	{
		// The key is game type, item type and name, lowercased and joined by underscores, such as
		// runner_powerup_magnet.
		this.Title.text = Localization.Instance.GetLabel(string.Format("{0}_{1}_{2}", this.GameType.ToString().ToLower(), this.split[0].ToLower(), this.split[1].ToLower()));
	}
}
