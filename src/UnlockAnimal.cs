/// <summary>
/// Animal unlock that also tracks a level for each upgrade path of its archetype, saved under keys
/// built from its base key and each path's identifier. UpgradeLevels is index-aligned with
/// Archetype.UpgradePaths and is created in Load, so Load must run before Save, Reset or the
/// upgrade methods. Null paths are skipped on load and save, count as maxed, cost 0 and cannot
/// level up. LevelUpUpgrade saves and flushes at once. Cost grows linearly with level: constant 100
/// with factor 50 gives 200 at level 2.
/// </summary>
public class UnlockAnimal : Unlock
{
    public AnimalArchetype Archetype;

    public AnimalVisuals Visuals;
	
	public int[] UpgradeLevels;
	public int UpgradeCostConstant;
	public int UpgradeCostLevelFactor;

    public override void Load()
    {
        base.Load();

        UpgradeLevels = new int[Archetype.UpgradePaths.Length];
        for (int i = 0; i < Archetype.UpgradePaths.Length; ++i)
        {
            var path = Archetype.UpgradePaths[i];
            if (path == null) continue;
            UpgradeLevels[i] = SyncedPlayerPrefs.GetInt(GetUpgradeKey(path), 0);
        }
    }

    public override void Save(bool flush)
    {
        for (int i = 0; i < Archetype.UpgradePaths.Length; ++i)
        {
            var path = Archetype.UpgradePaths[i];
            if (path == null) continue;
            SyncedPlayerPrefs.SetInt(GetUpgradeKey(path), UpgradeLevels[i]);
        }
        base.Save(flush);
    }

    public void Reset(bool flush)
    {
        for (int i = 0; i < UpgradeLevels.Length; ++i)
		{
			UpgradeLevels[i] = 0;
		}
		Save(flush);
    }

	public bool IsUpgradeMaxed(int index)
	{
        UpgradePath path = Archetype.UpgradePaths[index];
		if (path == null)
		{
			return true;
		}
		var level = UpgradeLevels[index];
		return level >= path.MaxLevel;
	}

	public bool LevelUpUpgrade(int index)
	{
        UpgradePath path = Archetype.UpgradePaths[index];
        if (path == null)
        {
            return false;
        }
        var level = UpgradeLevels[index];
		if (level >= path.MaxLevel)
		{
			return false;
		}
		UpgradeLevels[index]++;
		Save(true);
		return true;
	}

	public int GetUpgradeCost(int index)
	{
        UpgradePath path = Archetype.UpgradePaths[index];
        if (path == null)
        {
            return 0;
        }
        var level = UpgradeLevels[index];
		return UpgradeCostConstant + level * UpgradeCostLevelFactor;
	}

    protected override string GetBaseKey()
    {
        return "Unlocks.Animals." + Identifier;
    }

    public string GetLevelKey()
    {
        return GetBaseKey() + ".Level";
    }

    public string GetUpgradeKey(UpgradePath upgradePath)
    {
        return GetBaseKey() + ".Upgrade." + upgradePath.Identifier;
    }
}
