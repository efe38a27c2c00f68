/*
 * Enumerations for the DORDETEC ad and social code. Ads reports its load state as a LoadStates
 * value. Several enums pin their first member to zero, so a fresh field of that type starts as
 * that member.
 */
namespace DORDETEC
{

public enum LoadStates
{
	NotLoaded = 0,
	Loading,
	Loaded,
	Failed,
}

public enum GamingErrors
{
	None = 0,
	PendingAction,
	NotLoggedIn,
}

public enum AchievementTypes
{
	Unlockable = 0,
	Incremental,
}

public enum AchievementStates
{
	Locked = 0,
	Unlocked,
}

/// <summary>
/// The values index ScopeToMode and LeaderboardVariant.Index, so there are exactly three.
/// </summary>
public enum LeaderboardTimeScopes
{
	AllTime = 0,
	ThisWeek = 1,
	Today = 2,
}

public enum LeaderboardPlayerScopes
{
	Public = 0,
	Friends = 1,
}

public enum LeaderboardOrders
{
	BiggerIsBetter = 0,
}

public enum ShareTargets
{
	Facebook,
	Twitter,
}

/// <summary>
/// Flags lets values combine with bitwise OR.
/// </summary>
[System.Flags]
public enum HapticFeedbackFlags
{
	OverrideSystemSettings = 1,
}

}
