/*
 * Keeps the player's fruit currency, store perks, tutorial state and animal and theme unlocks,
 * saving each in SyncedPlayerPrefs. Awake collects the unlock children sorted by cost and loads
 * all state. AttemptUnlock chooses one of four outcomes: a free unlock with unlimited fruit, a
 * store purchase, a confirmation dialog that spends fruit, or a too-poor dialog that links to the
 * shop. Store_OnPurchase applies the effects of a purchase, while AddFruitCurrency and Spend
 * change the balance and save at once, also feeding achievement progress.
 */
using System;
using System.Linq;
using UnityEngine;

public class UnlocksManager : MonoBehaviour
{
	public const string FruitCurrencyKey = "FruitCurrency";
	public const string FruitLifetimeTotalKey = "FruitLifetimeTotal";
    public const string FruitDoublerKey = "FruitDoubler";
    public const string UnlimitedFruitKey = "UnlimitedFruit";
	public const string CurrentAnimalPrefsKey = "CurrentAnimal";
	public const string TutorialStateKey = "TutorialState";

	public GameManager Game;
	public MenuManager Menus;
	public ConfirmationButtons ConfirmationButtons;
    public ConfirmationButtons InformationButtons;

    public enum TutorialStates { Off, OneRound, UntilCompletion }
    public TutorialStates TutorialState = TutorialStates.UntilCompletion;

	public int FruitCurrency;
	public int FruitLifetimeTotal;
    
    public Store Store;
    public string FruitDoublerProductId;   
    public bool HasFruitDoubler;
    public string UnlimitedFruitProductId;
    public bool HasUnlimitedFruit;

    public FruitBonus[] FruitBonuses;
    public SoundGenerator FruitBonusConsumedSound;

    [Serializable]
    public class FruitBonus
    {
        public string ProductId;
        public int Amount;
    }
    
    public enum FruitIncomeDomains
    {
        Gathered,
        Bought
    }

    public UnlockAnimal[] Animals { get; set; }
    public UnlockTheme[] Themes { get; set; }

    public bool IsTutorialEnabled { get { return TutorialState != TutorialStates.Off; } }

    protected void Awake()
    {
        // Store-linked animals sort with int.MaxValue after all fruit-priced ones; OrderBy is
        // stable, so equal costs keep their child order.
        Animals = GetComponentsInChildren<UnlockAnimal>().OrderBy(x => x.Purchasable ? int.MaxValue : x.Cost).ToArray();
        Themes = GetComponentsInChildren<UnlockTheme>().OrderBy(x => x.Cost).ToArray();

        // Runs after the arrays are filled, because Load calls Load on each unlock.
        Load();
    }

    protected void Start()
    {
        CheckFruitLifetimeAchievements();
        CheckUnlockAchievements();
    }    
    
    void Load()
    {
        FruitCurrency = SyncedPlayerPrefs.GetInt(FruitCurrencyKey, 0);
        FruitLifetimeTotal = SyncedPlayerPrefs.GetInt(FruitLifetimeTotalKey, 0);

        HasFruitDoubler = SyncedPlayerPrefs.GetInt(FruitDoublerKey, 0) != 0;
        HasUnlimitedFruit = SyncedPlayerPrefs.GetInt(UnlimitedFruitKey, 0) != 0;
        
        LoadUnlocks(Animals);
        LoadUnlocks(Themes);
        
        // The default 2 is UntilCompletion, so a first run shows the tutorial.
        TutorialState = (TutorialStates)SyncedPlayerPrefs.GetInt(TutorialStateKey, 2);
    }

    void LoadUnlocks(Unlock[] unlocks)
    {
        for (int i = 0; i < unlocks.Length; ++i)
        {
            unlocks[i].Load();
        }
    }
    
    /// <summary>
    /// Editor menu action. Every write is unflushed, and the single Save at the end persists them
    /// all; FruitLifetimeTotal is not reset.
    /// </summary>
    [ContextMenu("Reset All")]
	void ResetAll()
	{
		FruitCurrency = 0;
		SyncedPlayerPrefs.SetInt(FruitCurrencyKey, 0);
        
        HasFruitDoubler = false;
        SyncedPlayerPrefs.SetInt(FruitDoublerKey, 0);
        
        HasUnlimitedFruit = false;
        SyncedPlayerPrefs.SetInt(UnlimitedFruitKey, 0);

        // Locks each animal, then zeroes its upgrade levels.
        SetUnlocks(Animals, false, false);
        for (int i = 0; i < Animals.Length; ++i)
        {
            Animals[i].Reset(false);
        }

        SetUnlocks(Themes, false, false);
        
        TutorialState = TutorialStates.UntilCompletion;
        SyncedPlayerPrefs.SetInt(TutorialStateKey, (int)TutorialState);

        SyncedPlayerPrefs.Save();
    }

    /// <summary>
    /// Set(true) on a store-linked item logs an error and leaves it locked; the fruit balance is
    /// not changed.
    /// </summary>
    [ContextMenu("Unlock All")]
	void UnlockAll()
	{
        HasFruitDoubler = true;
        SyncedPlayerPrefs.SetInt(FruitDoublerKey, 1);
        
        HasUnlimitedFruit = true;
        SyncedPlayerPrefs.SetInt(UnlimitedFruitKey, 1);
        
        SetUnlocks(Animals, true, false);
        SetUnlocks(Themes, true, false);

        SyncedPlayerPrefs.Save();
    }

    void SetUnlocks(Unlock[] unlocks, bool unlocked, bool flush)
    {
        for (int i = 0; i < unlocks.Length; ++i)
        {
            // Each item is saved unflushed; the flush argument is honoured once, after the loop.
            unlocks[i].Set(unlocked, false);
        }
        if (flush)
        {
            SyncedPlayerPrefs.Save();
        }
    }

    void CheckUnlockAchievements()
	{
		// Progress for AllAnimals is the number of unlocked animals.
		int allAnimalsValue = 0;
		for (int i = 0; i < Animals.Length; ++i)
		{
			if (Animals[i].Unlocked)
			{
				allAnimalsValue++;
			}
		}
		Social.SetAchievement("AllAnimals", allAnimalsValue);

		bool allUpgrades = true;
		for (int i = 0; i < Animals.Length; ++i)
		{
			var unlockOb = Animals[i];
			for (int j = 0; j < unlockOb.Archetype.UpgradePaths.Length; ++j)
			{
				var path = unlockOb.Archetype.UpgradePaths[j];
                var lvl = unlockOb.UpgradeLevels[j];
				// Any path below its max level clears the flag; with no animals or no paths, the
				// achievement unlocks.
				if (lvl >= path.MaxLevel)
				{
					continue;
				}

				allUpgrades = false;
			}
		}
		if (allUpgrades)
		{
			Social.UnlockAchievement("AllUpgrades");
		}
	}

    public void Store_OnPurchase(Purchasable product)
    {
        // A product can match several bonuses, and each match is granted.
        for (int i = 0; i < FruitBonuses.Length; ++i)
        {
            var bonus = FruitBonuses[i];
            if (bonus.ProductId == product.ProductId)
            {
                OnFruitBonusConsumed(bonus, product);
            }
        }

        if (product.ProductId == FruitDoublerProductId)
        {
            HasFruitDoubler = true;
            SyncedPlayerPrefs.SetInt(FruitDoublerKey, 1);
            SyncedPlayerPrefs.Save();
        }

        if (product.ProductId == UnlimitedFruitProductId)
        {
            HasUnlimitedFruit = true;
            SyncedPlayerPrefs.SetInt(UnlimitedFruitKey, 1);
            SyncedPlayerPrefs.Save();
        }
    }

    void OnFruitBonusConsumed(FruitBonus fruitBonus, Purchasable product)
    {
        AddFruitCurrency(fruitBonus.Amount, FruitIncomeDomains.Bought);

        Debug.Log("Consumed fruit bonus successfully with purchase " + product.ProductId + ", adding " + fruitBonus.Amount + " fruit.");
        
        FruitBonusConsumedSound.Play();
    }

	public void AddFruitCurrency(int amount, FruitIncomeDomains domain)
	{
		// Only gathered fruit adds to the lifetime total, counted before doubling. 10 gathered
		// with the doubler gives lifetime +10 and currency +20.
		if (domain == FruitIncomeDomains.Gathered) 
        {
            FruitLifetimeTotal += amount;
		    SyncedPlayerPrefs.SetInt(FruitLifetimeTotalKey, FruitLifetimeTotal);
    		
            CheckFruitLifetimeAchievements();
        }

        if (domain == FruitIncomeDomains.Gathered && HasFruitDoubler)
		{
			amount *= 2;
		}
		
        // A negative amount can lower the balance, but it is clamped at zero.
        FruitCurrency = Mathf.Max(FruitCurrency + amount, 0);
		SyncedPlayerPrefs.SetInt(FruitCurrencyKey, FruitCurrency);
		
        SyncedPlayerPrefs.Save();
	}

	void CheckFruitLifetimeAchievements()
	{
		int totalFruits = FruitLifetimeTotal;
        // The same lifetime total goes to five achievements, FruitTotal0 through FruitTotal4.
        for (int i = 0; i < 5; ++i)
        {
    		Social.SetAchievement("FruitTotal" + i, totalFruits);
        }
	}

	public bool CanAfford(int amount)
	{
		return HasUnlimitedFruit || FruitCurrency >= amount;
	}

	public bool Spend(int amount)
	{
        // With unlimited fruit, spending succeeds without touching the balance.
        if (HasUnlimitedFruit) return true;
		if (FruitCurrency < amount)
		{
			return false;
		}
		FruitCurrency = Mathf.Max(FruitCurrency - amount, 0);
		SyncedPlayerPrefs.SetInt(FruitCurrencyKey, FruitCurrency);
		SyncedPlayerPrefs.Save();
		return true;
	}
    
    /// <summary>
    /// Returns false only when the too-poor dialog is shown. next runs only if the item was already
    /// unlocked, on the unlimited path, or after a confirmed dialog.
    /// </summary>
    public bool AttemptUnlock<T>(T unlock, Action<T> next) where T : Unlock
	{
		if (unlock.Unlocked)
		{
            if (next != null) next(unlock);
			return true;
		}
        
        Debug.Log("Attempting to unlock " + unlock.Identifier + ".");

        if (HasUnlimitedFruit)
        {
		    // Spend succeeds at no charge here, so the item unlocks for free.
		    DoUnlock(unlock);
            CheckUnlockAchievements();
		    if (unlock.Unlocked)
		    {
			    Game.LoadSelectedAnimal();
		    }
            if (next != null) next(unlock);
            return true;
        }

        // The store result arrives later; next is not called on this path.
        if (unlock.Purchasable != null)
        {
            Store.Purchase(unlock.Purchasable);
            return true;
        }
        
        if (CanAfford(unlock.Cost))
		{
            Debug.Log("Showing 'unlock confirmation' dialogue.");
			// The callback runs when the dialog closes; declining does nothing and next is not
			// called.
			ConfirmationButtons.Show(Menus, (bool res) =>
			{
				if (res)
				{
					DoUnlock(unlock);
                    CheckUnlockAchievements();
                    if (unlock.Unlocked)
					{
						Game.LoadSelectedAnimal();
					}
                    if (next != null) next(unlock);
				}
			}, "spend " + unlock.Cost + " fruit for " + unlock.name + "?");
			return true;
		}
		
        ShowTooPoorDialog(unlock.name, unlock.Cost);

        return false;
	}

    public void ShowTooPoorDialog(string name, int cost, Action<bool> callback = null)
    {
        Debug.Log("Showing 'too poor' dialogue.");
        InformationButtons.Show(Menus, res =>
        {
            // The caller's callback gets the dialog result before any navigation to the shop.
            if (callback != null) callback(res);
            if (res)
            {
                var shop = FindObjectOfType<ShopMenu>();
                Menus.GotoMenu(shop);
            }
        }, "You need " + cost + " fruit for " + name + ".");
    }

    public void DoUnlock(Unlock unlock)
    {
        // Charges only a locked item; if Spend fails, the item stays locked.
        if (!unlock.Unlocked && Spend(unlock.Cost))
        {
            unlock.Set(true, true);
        }
    }

    public void NotifyTutorialFinished()
    {
        // Once the state is Off, further calls write nothing.
        if (IsTutorialEnabled)
        {
            TutorialState = TutorialStates.Off;
            SyncedPlayerPrefs.SetInt(TutorialStateKey, (int)TutorialState);
            SyncedPlayerPrefs.Save();
        }
    }
}
