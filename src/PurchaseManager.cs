using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Proxy that handles all in-app purchasing using Unity as the backend.
/// </summary>
public class PurchaseManager : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Static, so the controller outlives this component and Start does not initialize again.
	/// </summary>
	private static IStoreController m_StoreController; //the Unity Purchasing system

	private static IExtensionProvider m_StoreExtensionProvider; //the store-specific Purchasing subsystems


	public Store Store; //store instance which will distribute purchase.
	//All purchasable items.
	public Purchasable[] Items { get { return Store.AvailablePurchases; } }

	struct ProdBonusEntry
	{
		public String ProductId;
		public float Amount;
		public DateTime ExpireDate;
	}

	List<ProdBonusEntry> prodBonuses = new List<ProdBonusEntry>();
	List<IAPInstance> iapInstances = new List<IAPInstance>();

	/// <summary>
	/// Multiplies all active bonuses and drops expired ones; with none the factor is 1, and bonuses
	/// 1.5 and 2 give 3.
	/// </summary>
	public float GetProductionFactor()
	{
		var res = 1f;
		for (int i = 0; i < prodBonuses.Count; i++)
		{
			var b = prodBonuses[i];
			// Compared with local time.
			if (DateTime.Now > b.ExpireDate)
			{
				prodBonuses.RemoveAt(i--);
				continue;
			}
			
			res *= b.Amount;
		}

		return res;
	}

	/// <summary>
	/// DateTime.MaxValue when there are no bonuses; expired entries count until GetProductionFactor
	/// removes them.
	/// </summary>
	public DateTime GetNextProductionFactorTimeout()
	{
		var res = DateTime.MaxValue;
		for (int i = 0; i < prodBonuses.Count; i++)
		{
			if (prodBonuses[i].ExpireDate < res)
				res = prodBonuses[i].ExpireDate;
		}

		return res;
	}

	#region Unity UnityIAP

	void Start()
	{
		//Initialize purchasing is not yet initialized.
		if (m_StoreController == null)
			InitializePurchasing();
	}


	//Initialize purchasing and load product IDs.
	private void InitializePurchasing()
	{
		//If Purchasing has already been set up then return
		if (IsPurchasingInitialised()) {
			return;
		}
	
	
		//Create a builder which will load the products
		ConfigurationBuilder builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());

		//Populate the catalog with this store's available purchases
		for (int i = 0; i < Items.Length; i++)
		{
			var p = Items[i];
			var d = p.Stores;

			//prepare platform IDs
			IDs ids = new IDs ();
			// Only non-empty store ids are registered; the catalog id is always the item's
			// ProductId.
			if (!String.IsNullOrEmpty (d.ProductIdApple))
				ids.Add (d.ProductIdApple, AppleAppStore.Name);
			if (!String.IsNullOrEmpty (d.ProductIdGoogle))
				ids.Add (d.ProductIdGoogle, GooglePlay.Name);
			if (!String.IsNullOrEmpty (d.ProductIdMicrosoft))
				ids.Add (d.ProductIdMicrosoft, WinRT.Name);

			//add to catalog
			builder.AddProduct (p.ProductId, d.ProductType, ids);
		}


		//Unity IAP's initialization is asynchronous.
		UnityPurchasing.Initialize (this, builder);
	}


	//returns true if purchasing is ready to make purchases.
	public bool IsPurchasingInitialised()
	{
		//Only say we are initialized if both the Purchasing references are set.
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}
		

	//Buy the product with given ID. The ID must be specified in IDs container passed to builder on initialization.
	public void PurchaseProductID(string productId)
	{
		// Failures are logged, never rethrown; the outcome arrives later in ProcessPurchase or
		// OnPurchaseFailed.
		try
		{
			if (IsPurchasingInitialised ()) //The methods effect depends on whether it has been initialized.
			{
				Product product = m_StoreController.products.WithID (productId); //Get the product we want to purchase based on SKU ID

				if (product != null && product.availableToPurchase) //Check whether Product exists and it's available
				{
					Debug.Log (string.Format ("Purchasing product asychronously: '{0}'", product.definition.id));
					m_StoreController.InitiatePurchase (product);
				}
				else {
					Debug.Log ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				}
			}
			else //Cannot make purchases.
			{
				Debug.Log ("BuyProductID FAIL. Not initialized.");
			}
		}
		catch (Exception e)
		{
			Debug.Log ("BuyProductID: FAIL. Exception during purchase. " + e);
		}
	}
		

	//restore all previously purchased products, on Apple-based platforms.
	//purchases will be distributed to the Store instance.
	public bool RestorePurchases()
	{
		if (!IsPurchasingInitialised()) //If Purchasing has not yet been set up ...
		{
			Debug.Log ("RestorePurchases FAIL. Not initialized.");
			return false;
		}
		
		//If we are running on an Apple device ... 
		if (PlatformSupportsRestore(Application.platform))
		{
			Debug.Log ("RestorePurchases started ...");
			
			//Fetch the Apple store-specific subsystem.
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			
			//Begin the asynchronous process of restoring purchases. Expect a confirmation response in the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) =>
			                          {
				//The first phase of restoration. If no more responses are received on ProcessPurchase then no purchases are available to be restored.
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});

			// True means the restore was started, not that anything was restored; restored items
			// arrive through ProcessPurchase.
			return true;
		}
		else
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);

		return false;
	}
	
	#endregion
	
	#region UnityIAP Storefront communication
	
	//This is called in response to IAP initialization and yields both
	//a controller and extensions builder. Once you reach this state
	//in your game you are ready to show purchases in your store and
	//ready to restore purchases that were restored across devices.
	public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
	{
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

		//update all products with real data
		var products = controller.products.all;
		foreach (Product p in products)
		{
			// Every item sharing this ProductId is loaded with the same product.
			for (int i = 0; i < Items.Length; i++)
			{
				var item = Items[i];
				if (item.ProductId == p.definition.id)
					item.Load(p);
			}
		}
	}
	

	//invoked when we fail to connect to the platform store.
	public void OnInitializeFailed (InitializationFailureReason error)
	{
		Debug.Log ("OnInitializeFailed InitializationFailureReason:" + error);
	}
	

	//invoked when we succesfully obtain information about a purchase we've made. We pass this to Store.
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		Purchasable item = GetItemById(args.purchasedProduct.definition.id);
        if (item != null)
            Store.ProcessPurchase(item);
        else
		    Debug.Log(String.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));

		// Complete is returned for unrecognized ids too, so Unity IAP treats the transaction as
		// finished either way.
		return PurchaseProcessingResult.Complete;
	}

	Purchasable GetItemById(string id)
	{
		for (int i = 0; i < Items.Length; i++)
		{
			Purchasable p = Items[i];
			// The first item with a matching id wins.
			if (p.ProductId == id)
			{
				return p;
			}
		}

		return null;
	}

	//invoked when some iap purchase we made has failed, return the failure reason.
	public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log (String.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}
	
	#endregion

	public static bool PlatformSupportsRestore(RuntimePlatform platform)
	{
		// Only iPhone and macOS players take the Apple restore path.
		return platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.OSXPlayer;
	}

    public class IAPInstance
    {
        public readonly string ProductId;
        public readonly string CostStr;
        public readonly ProductType ProductType;
    }
}
