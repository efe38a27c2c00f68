// Stand-in for the Playtomic client SDK (the leaderboard server's client): a small in-memory server.
// Saved scores and achievements are kept in memory and listed back, with success responses.
using System;
using System.Collections.Generic;
using System.Linq;

public class Playtomic
{
	public static PLeaderboards Leaderboards { get; } = new PLeaderboards();
	public static PAchievements Achievements { get; } = new PAchievements();

	/// <summary>
	/// Does nothing here; the real client keeps these keys and the API URL for its web requests,
	/// while this stub holds everything in memory.
	/// </summary>
	public static void Initialize(string publickey, string privatekey, string apiurl)
	{
	}
}

public class PDictionary : Dictionary<string, object> { }

public class PResponse
{
	public bool success;
	public string errormessage;
	public static PResponse Success { get { return new PResponse { success = true }; } }
}

public class PLeaderboardOptions
{
	public string table { get; set; }
	public string playerid { get; set; }
	public string mode { get; set; } = "alltime";
	public int perpage { get; set; } = 20;
	public bool highest { get; set; } = true;
	public bool excludeplayerid { get; set; }
}

public class PlayerScore
{
	public string playerid { get; set; }
	public string playername { get; set; }
	public string table { get; set; }
	public long points { get; set; }
	public long rank { get; set; }
	public DateTime date { get; set; }
	public bool allowduplicates { get; set; }
	public PDictionary fields { get; set; } = new PDictionary();

	internal PlayerScore Copy(long rank)
	{
		var fieldsCopy = new PDictionary();
		foreach (var field in fields ?? new PDictionary()) fieldsCopy.Add(field.Key, field.Value);
		return new PlayerScore { playerid = playerid, playername = playername, table = table, points = points, rank = rank, date = date, allowduplicates = allowduplicates, fields = fieldsCopy };
	}
}

public class PlayerAchievement
{
	public string achievement { get; set; }
	public string achievementkey { get; set; }
	public string playerid { get; set; }
	public string playername { get; set; }
}

public class PLeaderboards
{
	readonly List<PlayerScore> scores = new List<PlayerScore>();

	/// <summary>Keeps the score, dated now; without duplicates a player keeps one row, the better score.</summary>
	public void Save(PlayerScore score, Action<PResponse> callback)
	{
		var saved = score.Copy(0);
		saved.date = DateTime.Now;
		var old = score.allowduplicates ? null : scores.FirstOrDefault(s => s.table == score.table && s.playerid == score.playerid);
		if (old == null) scores.Add(saved);
		else if (old.points < saved.points) scores[scores.IndexOf(old)] = saved;
		if (callback != null) callback(PResponse.Success);
	}

	/// <summary>The first page of the table's scores inside the mode's time window, best first, ranked from 1.</summary>
	public void List(PLeaderboardOptions options, Action<List<PlayerScore>, int, PResponse> callback)
	{
		DateTime since = options.mode == "today" ? DateTime.Now.Date : options.mode == "last7days" ? DateTime.Now.AddDays(-7) : DateTime.MinValue;
		var rows = scores.Where(s => s.table == options.table && s.date >= since).OrderBy(s => options.highest ? -s.points : s.points);
		var ranked = rows.ThenBy(s => s.date).Select((s, i) => s.Copy(i + 1)).ToList();
		callback(ranked.Take(options.perpage).ToList(), ranked.Count, PResponse.Success);
	}
}

public class PAchievements
{
	readonly List<PlayerAchievement> achievements = new List<PlayerAchievement>();

	public void Save(PlayerAchievement achievement, Action<PResponse> callback)
	{
		achievements.Add(achievement);
		if (callback != null) callback(PResponse.Success);
	}

	public void List(PDictionary options, Action<List<PlayerAchievement>, PResponse> callback)
	{
		callback(achievements.ToList(), PResponse.Success);
	}
}
