/*
 * Registers consumable store products for shop items whose ids start with "pack_hc_" once the
 * saved profile has been processed, and credits hard currency when a purchase completes. The store
 * controller and extensions are static, so Init skips setup when a controller is already stored.
 * BuyPack turns a pack name into a store product id, and ProcessPurchase turns the id back into
 * the pack name for the shop callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using static XMLStructure;

public class IAPManager : MonoBehaviour, IStoreListener
{
	public CityBuilderManager		CBManager;
	static IStoreController			m_StoreController;
	static IExtensionProvider		m_StoreExtensionProvider;

	private void	Start()
	{
		StartCoroutine(StartWhenReady());
	}

	/// <summary>
	/// Checks every 0.1 seconds until the save has been processed, since the shop item list is read
	/// during initialization.
	/// </summary>
	IEnumerator	StartWhenReady()
	{
		while (!CityBuilderProfileManager.SaveHasBeenProcessed)
		{
			yield return new WaitForSeconds(0.1f);
		}
		Init();
	}

	private void			Init()
	{
		if (m_StoreController == null)
		{
			InitializePurchasing();
		}
	}

	/// <summary>
	/// Needs a stored controller, so it can only be used after OnInitialized has run.
	/// </summary>
	public void		GetMetaData()
	{
		foreach (var product in m_StoreController.products.all)
		{
			Debug.Log("MetaData " + product.metadata.isoCurrencyCode
				+ " " + product.metadata.localizedDescription
				+ " " + product.metadata.localizedPrice
				+ " " + product.metadata.localizedPriceString
				+ " " + product.metadata.localizedTitle);
		}
	}

	public void		InitializePurchasing()
	{
		if (IsInitialized()) { return; }
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		var packs = CBManager.ClassicShop.CBPM.CurrentShop.CityBuilderShopItem.Items.FindAll(x => x.Id.StartsWith("pack_hc_"));
		foreach (var p in packs)
		{
			builder.AddProduct(GetProductIDFromPackName(p.Id), ProductType.Consumable);
		}
		// Initialization is asynchronous and ends in OnInitialized or OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
	}

	private bool		IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public void		BuyPack(string packName)
	{
		string productId = GetProductIDFromPackName(packName);
		BuyProductID(productId);
	}

	void		BuyProductID(string productId)
	{
		// A purchase is started only when both the controller and the extensions are stored.
		if (IsInitialized())
		{
			Product product = m_StoreController.products.WithID(productId);
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				m_StoreController.InitiatePurchase(product);
			}
			else { Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase"); }
		}
		else { Debug.Log("BuyProductID FAIL. Not initialized.");  }
	}
	
	public void		OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;
	}
	
	public void		OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}

	/// <summary>
	/// Splits on '_' and joins parts 1 to 3 with dots after a fixed prefix. "pack_hc_a_5" gives the
	/// prefix plus "hc.a.5", so a name needs at least four parts.
	/// </summary>
	private string	GetProductIDFromPackName(string packName)
	{
		string productId = null;
		var arrayOfStr = packName.Split('_');
		productId = "com.zaltetro.campingparadis." + arrayOfStr[1] + '.' + arrayOfStr[2] + '.' + arrayOfStr[3];
		return productId;
	}
	
	public PurchaseProcessingResult	ProcessPurchase(PurchaseEventArgs args)
	{
		// The last dot segment is parsed as the pack quantity and adjusted by HCPackTools before
		// it is credited. The last three segments rebuild the pack id: "…hc.a.5" becomes
		// "pack_hc_a_5". Both branches return Complete, so the store treats the transaction as
		// finished.
		string[] splitedID = args.purchasedProduct.definition.id.Split('.');
		int z;
		if (Int32.TryParse(splitedID[splitedID.Length - 1], out z))
		{
			ProfileManager.CreditCurrency(new Currencies.LocalCurrency() { Id = Currencies.TypeOfCurrency.Hard, Amount = HCPackTools.GetUpdatedPackQty(z) });
			CBManager.ClassicShop.IAPManagerCallBack("pack_" + splitedID[splitedID.Length - 3] + "_" + splitedID[splitedID.Length - 2] + "_" + splitedID[splitedID.Length - 1]);
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
		}
		else
		{
			Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
		}
		return PurchaseProcessingResult.Complete;
	}
	
	public void		OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}
}
