namespace DORDETEC
{
    /// <summary>
    /// Ids that the social features look up, such as the leaderboard that scores are posted to.
    /// </summary>
    public static class SocialConfig
    {
        public class Names
        {
            public string Leaderboard = "Main";
        }

        private static readonly Names names = new Names();

        public static Names GetNames()
        {
            return names;
        }
    }
}
