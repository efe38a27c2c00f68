/*
 * Base for unlockable items whose state is kept in SyncedPlayerPrefs under a key that each
 * subclass supplies. An item counts as unlocked either by its stored flag or, when it is linked to
 * a Purchasable, by ownership in the store. Load reads the state, and Set changes the flag and
 * saves it.
 */
using UnityEngine;

public abstract class Unlock : MonoBehaviour
{
    public string Identifier;
    public string Description;
	public bool StartsUnlocked;
	public int Cost;
    public Texture2D Icon;
    public Purchasable Purchasable;

    [SerializeField]
    bool unlocked;

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so store ownership counts only when a Purchasable is set.
    /// </summary>
    public bool Unlocked { get { return unlocked || Purchasable != null && Purchasable.IsOwnedOrInOwnedBundle; } }

    protected abstract string GetBaseKey();

    public virtual void Load()
    {
        if (Purchasable != null)
        {
            // Store-linked items are not priced in fruit: Cost is zeroed and the stored key is
            // ignored, so only StartsUnlocked sets the flag.
            Cost = 0;
            unlocked = StartsUnlocked;
        }
        else
        {
            unlocked = StartsUnlocked || SyncedPlayerPrefs.GetInt(GetBaseKey(), 0) != 0;
        }
    }

    public virtual void Save(bool flush)
    {
        // Skips the write only for an item that is unlocked and also starts unlocked, since its
        // default state needs no key. Store ownership counts here too, so it writes 1.
        if (!Unlocked || !StartsUnlocked)
        {
            SyncedPlayerPrefs.SetInt(GetBaseKey(), Unlocked ? 1 : 0);
        }
        if (flush) SyncedPlayerPrefs.Save();
    }

    public void Set(bool unlocked, bool flush)
    {
        // Store-linked items can be locked through this method but never unlocked.
        if (Purchasable != null && unlocked)
        {
            Debug.LogError("Attempted to buy an upgrade without purchasing!");
            return;
        }
        this.unlocked = unlocked;
        Save(flush);
    }
}
