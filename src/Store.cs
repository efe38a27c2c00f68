using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Enables adding purchasable items to the store, and supplies the information needed to buy.
/// This script ties everything from the PurchaseManager, Purchasable scripts to then buy an item.
/// </summary>
public class Store : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key for PurchaseCount.
    /// </summary>
    public readonly string PurchaseCountKey = "PurchaseCount";

    /// <summary>
    /// Number of purchases so far.
    /// Used to display preview purhases in increasing order, until it shows the item we want to reveal.
    /// </summary>
    [HideInInspector]
    public int PurchaseCount;
	public PurchaseManager PurchaseManager;

	// The more primitive of the 2 reward unlocking systems, through IAP.
	public UnlocksManager UnlocksManager;
	
	public float ReloadAttemptCooldown; //how many seconds before another attempt is made to load available items.
	public Purchasable[] AvailablePurchases; //purchasables available im this store
	
	// This event is called as we succesfully purchase in-app produts
	public Action<Purchasable> OnPurchase;

	public void Awake()
	{
        // A missing key reads as 0.
        PurchaseCount = PlayerPrefs.GetInt(PurchaseCountKey);
	}

	// Use this for initialization
	protected void OnEnable () 
	{
		AttemptLoad();
	}

	protected void OnDisable()
	{
		// CancelInvoke matches by method name, so this string must stay equal to the method's
		// name.
		CancelInvoke("AttemptLoad");
	}


	//force an attempt to load any instance that hasn't been able to acquire an in-app product.
	public void AttemptLoad()
	{
		CancelInvoke("AttemptLoad");


	}

	/// <summary>
	/// Call this to initiate the purchase of a given item.
	/// </summary>
	public void Purchase(Purchasable purchasable)
	{
		// Items with no loaded product are ignored without a log.
		if (purchasable.Product == null)
			return;
		
        Debug.Log("Initiating purchase of " + purchasable.name + ".");

		PurchaseManager.PurchaseProductID(purchasable.ProductId);
	}

	/// <summary>
	/// Actually processes the item and informs the rest of the game about the purchase.
	/// </summary>
	public void ProcessPurchase(Purchasable item)
	{
		// Ownership is saved before listeners and UnlocksManager run, so they see IsOwned true.
		item.SetOwnedState(true);
        if (OnPurchase != null)
            OnPurchase(item);

        if (UnlocksManager != null)
            UnlocksManager.Store_OnPurchase(item);

        // Saved on every purchase, so the count survives sessions.
        PurchaseCount++;
        PlayerPrefs.SetInt(PurchaseCountKey, PurchaseCount);
        PlayerPrefs.Save();
	}

}
