namespace BelraVex.BlameNotifier
{
    /// <summary>
    /// The patterns Notifier reads the recipients list, the Perforce user list and the blame dates with.
    /// </summary>
    public static class ParsingFormatConstants
    {
        /// <summary>
        /// A recipients list line: "user email". A '*' before the user or before the email marks a
        /// recipient of the full report, e.g. "*John Smith john@example.com".
        /// </summary>
        public const string RecipientPattern =
            @"^\s*(?'userStar'\*)?\s*(?'user'[^\s*][^*]*?)\s+(?'emailStar'\*)?\s*(?'email'[^\s@*]+@[^\s@]+)\s*$";

        public static readonly string[] StarGroupNames = { "userStar", "emailStar" };

        /// <summary>
        /// A line of "p4 users": user &lt;email.some@example.com&gt; (User Name) accessed yyyy/mm/dd
        /// </summary>
        public const string PerforceUserPattern = @"^\s*(?'user'\S+)\s+<";

        public const string PerforceMailPattern = @"<(?'email'[^<>\s]+@[^<>\s]+)>";

        /// <summary>
        /// The dates the blame formats print (git --date=short, hg -q -d, svn -v).
        /// </summary>
        public static readonly string[] DateFormats =
        {
            "yyyy-MM-dd", "yyyy/MM/dd", "yyyy.MM.dd", "dd.MM.yyyy", "dd-MM-yyyy", "MM/dd/yyyy"
        };
    }
}
