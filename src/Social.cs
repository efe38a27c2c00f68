/*
 * Keeps the player's all-time and daily high scores, plus one pending score, in SyncedPlayerPrefs.
 * It posts the pending score to the "Main" leaderboard once DORDETEC.Gaming reports Loaded. Awake
 * restores the saved state and Start calls Gaming.Login(false). Update tries the post each frame
 * until a leaderboard is found, so a score recorded before loading is sent later. The static
 * helpers forward achievement updates only while Gaming is loaded.
 */
using System;
using UnityEngine;

public class Social : MonoBehaviour
{
    public float FakeDelay;
    public int AllTimeHighScore;
    public int DailyHighScore;
    /// <summary>
    /// Stored as a date without a time part so it can be compared with today's date.
    /// </summary>
    public DateTime DailyHighScoreDate;

    public struct PendingScore
    {
        public int Score;
        public string Tag;
    }
    /// <summary>
    /// The best score not yet sent to the leaderboard, or null when nothing is waiting.
    /// </summary>
    public PendingScore? PostPendingScore;

    /// <summary>
    /// True only on the calendar day the daily score was set, by the local clock.
    /// </summary>
    public bool IsDailyHighScoreValid { get { return DateTime.Now.Date == DailyHighScoreDate; } }

    protected void Awake()
    {
        // Load state data.
        AllTimeHighScore = SyncedPlayerPrefs.GetInt("Social.AllTimeHighScore", -1);

        // The date is saved with DateTime.ToString and read back with TryParse. An empty or
        // unreadable value gives MinValue, which never matches today and so clears the daily
        // score.
        string dailyHighScoreDate = SyncedPlayerPrefs.GetString("Social.DailyHighScoreDate", String.Empty);
        if (!DateTime.TryParse(dailyHighScoreDate, out DailyHighScoreDate))
            DailyHighScoreDate = DateTime.MinValue;
        else
            DailyHighScoreDate = DailyHighScoreDate.Date;

        if (IsDailyHighScoreValid)
            DailyHighScore = SyncedPlayerPrefs.GetInt("Social.DailyHighScore", -1);
        else
            DailyHighScore = -1;

        int pendingScore = SyncedPlayerPrefs.GetInt("Social.PostPendingScore", -1);
        string pendingScoreTag = SyncedPlayerPrefs.GetString("Social.PostPendingScore.Tag", null);
        // Only a positive stored score counts as pending. The default -1 from a deleted key, and
        // 0, both mean none.
        if (pendingScore > 0)
            PostPendingScore = new PendingScore { Score = pendingScore, Tag = pendingScoreTag };
    }

    protected void OnEnable()
    {
        // Start listening as soon as possible, since we might miss it otherwise.
        DORDETEC.Gaming.LoadStateChanged += OnGamingLoadStateChanged;
    }

    protected void OnDisable()
    {
        DORDETEC.Gaming.LoadStateChanged -= OnGamingLoadStateChanged;
    }

    private void OnGamingLoadStateChanged(DORDETEC.LoadStates loadState)
    {
    }

    protected void Start()
    {
        DORDETEC.Gaming.FakeDelay = FakeDelay;
        DORDETEC.Gaming.Login(false);
    }

    protected void Update()
    {
        if (DORDETEC.Gaming.LoadState == DORDETEC.LoadStates.Loaded)
        {
            // The pending score is cleared and its keys deleted only after a post. If the
            // leaderboard lookup returns null, the score stays pending and is tried again next
            // frame.
            if (PostPendingScore.HasValue)
            {
                DORDETEC.Leaderboard leaderboard = DORDETEC.Gaming.GetLeaderboard("Main");
                if (leaderboard != null)
                {
                    DORDETEC.Gaming.PostScore(leaderboard, PostPendingScore.Value.Score, PostPendingScore.Value.Tag);
                    PostPendingScore = null;
                    SavePendingScore(PostPendingScore);
                }
            }
        }

        //
        // Handle daily high score expiring.
        //
        if (!IsDailyHighScoreValid)
            DailyHighScore = -1;
    }

    /// <summary>
    /// Does nothing before Gaming has loaded, so an unlock made earlier is not queued.
    /// </summary>
    public static void UnlockAchievement(string achievementId)
    {
        if (DORDETEC.Gaming.LoadState != DORDETEC.LoadStates.Loaded)
        {
            return;
        }

        var achievement = DORDETEC.Gaming.GetAchievement(achievementId);
        if (achievement == null)
        {
            Debug.LogError("Unknown achievement " + achievementId + ".");
            return;
        }

        DORDETEC.Gaming.UnlockAchievement(achievement);
    }

    /// <summary>
    /// Uses the same load check as UnlockAchievement. The value is passed through as the
    /// achievement's progress.
    /// </summary>
    public static void SetAchievement(string achievementId, int value)
    {
        if (DORDETEC.Gaming.LoadState != DORDETEC.LoadStates.Loaded)
        {
            return;
        }

        var achievement = DORDETEC.Gaming.GetAchievement(achievementId);
        if (achievement == null)
        {
            Debug.LogError("Unknown achievement " + achievementId + ".");
            return;
        }

        DORDETEC.Gaming.SetAchievement(achievement, value);
    }

    /// <summary>
    /// Each of the three records keeps only the larger score. Example: all-time 80, daily 70 from
    /// yesterday and pending 40; posting 60 leaves all-time at 80, sets daily to 60 dated today,
    /// and makes 60 the pending score with the new tag.
    /// </summary>
    public void PostScore(int value, string tag = null)
    {
        // Post to all-time high score list.
        if (AllTimeHighScore < value)
        {
            AllTimeHighScore = value;
            SyncedPlayerPrefs.SetInt("Social.AllTimeHighScore", AllTimeHighScore);
        }

        // Post to daily high score list.
        if (!IsDailyHighScoreValid || DailyHighScore < value)
        {
            DailyHighScore = value;
            SyncedPlayerPrefs.SetInt("Social.DailyHighScore", DailyHighScore);
            DailyHighScoreDate = DateTime.Now.Date;
            SyncedPlayerPrefs.SetString("Social.DailyHighScoreDate", DailyHighScoreDate.ToString());
        }

        // Post to pending scores.
        if (!PostPendingScore.HasValue || PostPendingScore.Value.Score < value)
        {
            PostPendingScore = new PendingScore { Score = value, Tag = tag };
            SavePendingScore(PostPendingScore);
        }

        SyncedPlayerPrefs.Save();
    }

    /// <summary>
    /// Writes the score and tag, or deletes both keys for null, then flushes. PostScore calls Save
    /// again afterwards.
    /// </summary>
    private void SavePendingScore(PendingScore? score)
    {
        if (score != null)
        {
            SyncedPlayerPrefs.SetInt("Social.PostPendingScore", score.Value.Score);
            SyncedPlayerPrefs.SetString("Social.PostPendingScore.Tag", score.Value.Tag);
        }
        else
        {
            SyncedPlayerPrefs.DeleteKey("Social.PostPendingScore");
            SyncedPlayerPrefs.DeleteKey("Social.PostPendingScore.Tag");
        }

        SyncedPlayerPrefs.Save();
    }
}
