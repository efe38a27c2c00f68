using UnityEngine;
using System;
using System.Linq;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Contains all information a <see cref="Store"/> can use to properly sell a <see cref="Purchasable"/>.
/// </summary>
public class Purchasable : MonoBehaviour
{
    /// <summary>
    /// Also part of the PlayerPrefs key holding the owned state.
    /// </summary>
    public string ProductId; //id that has to match an entry in PurchaseManager.AvailableItems
	public string ProductName;

    public StoreData Stores; //platform information

	private PurchaseManager.IAPInstance iapInstance;
	
	//If the product is in-app owned then soon as we have a product, we set
	//IsOwned to true. The value for IsOwned will be saved in the local
	//profile and will persist beyond sessions.
	public bool IsOwned;

    public UnityEngine.MonoBehaviour Button; //button prefab used to present this instance in a shop etc.

    public Purchasable Bundle; //if in a bundle, this property will refer back to it. Topmost parent is the one that handles purchases.
    public Purchasable[] BundledItems; //if a bundle, this is the list of items grouped by this one. If any of them is removed from AvaiableItems, this bundle will fail to acknowledge its state.
	
	//used to sell the item
	Product product;
	public Product Product { get { return product; } }
	public bool IsReady { get { return Product != null; } }

	public bool IsOwnedOrInOwnedBundle
	{
		get
		{
			// Consumables never count as owned, even if the saved flag is set.
			if (IsOwned && Stores.ProductType != ProductType.Consumable) //consumable items cannot be owned
				return true;

			// Walks up the Bundle chain, so that chain must not loop.
			if (Bundle != null && Bundle.IsOwnedOrInOwnedBundle)
				return true;

			return false;
		}
	}

	public bool IsPackIn { get { return Bundle != null; } }
	public bool ContainsPackIns { get { return BundledItems != null && BundledItems.Length > 0; } }

    protected void Awake()
    {
        // A missing key reads as 0, so items default to not owned.
        IsOwned = PlayerPrefs.GetInt("Purchasable." + ProductId + ".IsOwned") != 0;
    }

	//with the real product, we can now get prices and buy
	public void Load(Product product)
	{
		this.product = product;
		ProductName = product.metadata.localizedTitle;

		//Remove the platform suffix from name, if present.
		int platformSeparator = ProductName.LastIndexOf('(');
		if (platformSeparator >= 0)
			ProductName = ProductName.Substring(0, platformSeparator).TrimEnd();

		if (this.product == null)
			Debug.LogError("Purchaseable " + name + " couldn't be bound to any product.");
	}

    /// <summary>
    /// Used by PurchaseManager to update the owned status of this instance.;
    /// </summary>
    public void SetOwnedState(bool owned)
    {
        // Skipping unchanged values avoids a PlayerPrefs write and Save.
        if (IsOwned == owned) //don't update if it's the same.
            return;

        IsOwned = owned;
        PlayerPrefs.SetInt("Purchasable." + ProductId + ".IsOwned", IsOwned ? 1 : 0);
        PlayerPrefs.Save();

        Debug.Log("Updated purchase status for " + name + " to " + IsOwned + ".");
    }

    #region Data Structures

    [Serializable]
    public struct StoreData
    {
		public ProductType ProductType;
		public string ProductIdGoogle;
		public string ProductIdApple;
		public string ProductIdMicrosoft;
    }

    #endregion
}
