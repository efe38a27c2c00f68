/*
 * Leaderboard menu whose score tags hold key:value pairs separated by '|'; ScoreMetadata.Parse
 * reads the animal from key A and the theme from key T.
 */
using DORDETEC;
using UnityEngine;

public class PlaytomicLeaderboards : ContentMenu
{
    public struct ScoreMetadata
    {
        public string Animal;
        public string Theme;

        /// <summary>
        /// Returns the text from index up to the next c, or to the end of the string, and moves
        /// index past that separator; adjacent separators give an empty string.
        /// </summary>
        static string ReadTo(string val, char c, ref int index)
        {
            int start = index;
            int end = val.IndexOf(c, index);
            if (end == -1) end = val.Length;
            index = end < val.Length ? end + 1 : end;
            return end > start ? val.Substring(start, end - start) : string.Empty;
        }
        /// <summary>
        /// Unknown keys are skipped, a later duplicate key overwrites an earlier one, and null
        /// gives empty metadata. Example: "A:cat|T:snow" gives Animal "cat" and Theme "snow", while
        /// a bare trailing "A" with no colon sets Animal to empty.
        /// </summary>
        public static ScoreMetadata Parse(string tag)
        {
            var metadata = new ScoreMetadata();
            if (tag == null) return metadata;
            for (int i = 0; i < tag.Length;)
            {
                string key = ReadTo(tag, ':', ref i);
                string val = ReadTo(tag, '|', ref i);
                switch (key)
                {
                    case "A":
                        metadata.Animal = val;
                        break;
                    case "T":
                        metadata.Theme = val;
                        break;
                }
            }
            return metadata;
        }
    }

    public UIStyle TitleStyle;
    public UIStyle ToggleStyle;
    public UIStyle EntryStyle;

    public Texture2D ParadiseBar;
    public Texture2D WinterBar;
    public Texture2D InfurnoBar;

    /// <summary>
    /// Defaults to today's scores.
    /// </summary>
    public LeaderboardTimeScopes TimeScope = LeaderboardTimeScopes.Today;
    public LeaderboardPlayerScopes PlayerScope;
    public UnlocksManager UnlocksManager;

    private UISwipeyPanel<LeaderboardTimeScopes> swipeypanel;
}
