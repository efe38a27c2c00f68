/*
 * Holds the client-side data types for players, achievements and leaderboards, plus a component
 * that maps game ids to platform ids. Their fields are internal, so the outside world reads them
 * through getters, and code in the same assembly fills them in and raises Updated. A leaderboard
 * keeps one standing per time-scope and player-scope pairing. It finds that standing through
 * LeaderboardVariant's index.
 */
using System;
using UnityEngine;
using SimpleJson;
using DORDETEC;

/***** Player *****/

namespace DORDETEC
{
public class Player
{
	internal string playerId = string.Empty;
	internal string displayName = string.Empty;
	internal string title = string.Empty;
	public string PlayerId { get { return playerId; } }
	public string DisplayName { get { return displayName; } }
	public string Title { get { return title; } }
	
	public event System.Action Updated;
	/// <summary>
	/// Raises Updated only when it has subscribers, so calling it with none attached is harmless.
	/// </summary>
	internal void OnUpdated() { if(Updated != null) Updated(); } 
}

public class LocalPlayer : Player
{

}

/***** Achievements *****/

public class Achievement
{
	internal AchievementTypes achievementType;
	internal AchievementStates state;
	internal string platformId = string.Empty;
	internal string achievementId = string.Empty;
	internal string name = string.Empty;
	internal string description = string.Empty;
	/// <summary>
	/// The starting values of 0 out of 1 describe an achievement with no progress yet.
	/// </summary>
	internal int currentValue = 0;
	internal int targetValue = 1;

	public string AchievementId { get { return achievementId; } }
	public AchievementTypes AchievementType { get { return achievementType; } }
	public string Name { get { return name; } }
	public string Description { get { return description; } }
	public AchievementStates State { get { return state; } }
	public int CurrentValue { get { return currentValue; } }
	public int TargetValue { get { return targetValue; } }
	
	public event System.Action Updated;
	internal void OnUpdated() { if(Updated != null) Updated(); } 
}

/***** Leaderboards *****/

public struct LeaderboardVariant
{
	/// <summary>
	/// Six is three time scopes times two player scopes, which matches the arithmetic in Index and
	/// GetCombination.
	/// </summary>
	public const int CombinationCount = 6;
	public LeaderboardTimeScopes TimeScope;
	public LeaderboardPlayerScopes PlayerScope;

	public LeaderboardVariant(LeaderboardTimeScopes timeScope, LeaderboardPlayerScopes playerScope) { TimeScope = timeScope; PlayerScope = playerScope; }
	/// <summary>
	/// The time scope fills the low digit in base 3. For example, TimeScope 2 with PlayerScope 1
	/// gives 2 + 3 = 5.
	/// </summary>
	public int Index { get { return (((int)TimeScope) + (((int)PlayerScope) * 3)) % (CombinationCount); } }
	/// <summary>
	/// This is the inverse of Index. For example, index 5 gives TimeScope 5 % 3 = 2 and PlayerScope
	/// 5 / 3 = 1. An index of 7 wraps to 1 first.
	/// </summary>
	public static LeaderboardVariant GetCombination(int index) { index %= CombinationCount; return new LeaderboardVariant { TimeScope = (LeaderboardTimeScopes) (index % 3), PlayerScope = (LeaderboardPlayerScopes) (index / 3) }; }
}

public struct LeaderboardStanding
{
	internal long rank;
	internal long score;
	public long Rank { get { return rank; } }
	public long Score { get { return score; } }
}

public class Leaderboard
{
	internal LeaderboardOrders order;
	internal string platformId = string.Empty;
	internal string leaderboardId = string.Empty;
	internal string name = string.Empty;
	/// <summary>
	/// Has one slot per variant, addressed by LeaderboardVariant.Index. Slots start as default
	/// structs with rank 0.
	/// </summary>
	internal LeaderboardStanding[] standings = new LeaderboardStanding[LeaderboardVariant.CombinationCount];

	public string LeaderboardId { get { return leaderboardId; } }
	public string Name { get { return name; } }
	public LeaderboardOrders Order { get { return order; } }
	/// <summary>
	/// A rank of 0 is the default for an unfilled slot, so only positive ranks count as a standing.
	/// </summary>
	public bool HasStanding(LeaderboardVariant variant) { return GetStanding(variant).Rank > 0; }
	public LeaderboardStanding GetStanding(LeaderboardVariant variant) { return standings[variant.Index]; }
	public LeaderboardStanding GetStanding(LeaderboardTimeScopes timeScope, LeaderboardPlayerScopes playerScope) { return GetStanding(new LeaderboardVariant(timeScope, playerScope)); }
	
	/// <summary>
	/// The event is static while OnUpdated is per instance, so subscribers hear updates from every
	/// leaderboard without knowing which one changed.
	/// </summary>
	public static event System.Action Updated;
	internal void OnUpdated() { if(Updated != null) Updated(); } 
}

/***** GamingConfig *****/

[AddComponentMenu("")]
public class GamingConfig : MonoBehaviour
{
	/// <summary>
	/// Inspector-editable entry that links a game-side achievement id to its target and its
	/// per-platform ids.
	/// </summary>
	[Serializable]
	public class Achievement
	{
		public string AchievementId;
		public int TargetValue;
		public string IOSGameCenterId;
		public string GooglePlayId;
	}

	[Serializable]
	public class Leaderboard
	{
		public string LeaderboardId;
		public string IOSGameCenterId;
		public string GooglePlayId;
	}

	public Achievement[] Achievements;
	public Leaderboard[] Leaderboards;
}

} // namespace DORDETEC
