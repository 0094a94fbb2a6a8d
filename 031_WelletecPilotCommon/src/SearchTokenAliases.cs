/*
 * Defines the literal tokens of a text search query language, grouped into query structure,
 * people, dates, object kind and state, tasks and sorting, plus preset and context keywords. Most
 * field tokens begin with an arrow character, while plain words such as today or yes carry none.
 * The fields are static but not readonly, so a reassignment anywhere changes the token for the
 * whole process.
 */
namespace Welletec.Pilot.Common
{
    public static class SearchTokenAliases
    {
        public static string SearchModeAlias  = "→searchmode";

        public static string EndAlias = ";";
        public static string SeparatorAlias = ",";
        /// <summary>
        /// SeparatorAlias and SeparatorAliasChar hold the same comma as string and char, so a
        /// change to one must be mirrored in the other.
        /// </summary>
        public static char SeparatorAliasChar = ',';
        public static string WhitespaceAlias = " ";
        public static string MustNotAlias = "-";
        public static string AttributeWhitespaceAlias = ": ";
        public static string ContextSearchAlias = "→context";
        public static string DoubleQuotesAlias = "\"";

        public static string AuthorTokenAlias = "→author";
        public static string ChangedByTokenAlias = "→changedby";
        public static string DeletedByTokenAlias = "→deletedby";
        public static string SignatureAwaitingTokenAlias = "→signawait";
        public static string SignedTokenAlias = "→signed";
        /// <summary>
        /// These two have no arrow prefix, unlike the people tokens above them.
        /// </summary>
        public static string OrgUnitMeTokenAlias = "me";
        public static string OrgUnitMyMainPositionTokenAlias = "mymainposition";
        public static string BelongsToAlias = "&belongsTo";

        public static string CreatedTokenAlias = "→created";
        public static string DeletedTokenAlias = "→deleted";
        public static string ChangedTokenAlias = "→changed";
        /// <summary>
        /// The dd, MM and yyyy strings below match the .NET custom date format specifiers for day,
        /// month and year.
        /// </summary>
        public static string DateRangeTokenAlias = "..";
        public static string TodayAlias = "today";
        public static string YesterdayAlias = "yesterday";
        public static string ThisWeekAlias = "thisweek";
        public static string LastWeekAlias = "lastweek";
        public static string ThisMonthAlias = "thismonth";
        public static string LastMonthAlias = "lastmonth";
        public static string ThisYearAlias = "thisyear";
        public static string LastYearAlias = "lastyear";
        /// <summary>
        /// Both separators are a hyphen, the same text as MustNotAlias.
        /// </summary>
        public static string YearMonthSeparatorAlias = "-";
        public static string MonthDaySeparatorAlias = "-";
        public static string DayTokenAlias = "dd";
        public static string MonthTokenAlias = "MM";
        public static string YearTokenAlias = "yyyy";


        public static string FileTypeTokenAlias = "→filetype";
        public static string TypeTokenAlias = "→type";
        public static string IdTokenAlias = "→id";
        public static string LevelTokenAlias = "→level";
        /// <summary>
        /// AllMyTokenAlias and NoFiltrationTokenAlias include a trailing semicolon, the same text
        /// as EndAlias, inside the string.
        /// </summary>
        public static string AllMyTokenAlias = "my;";

        public static string AttributeTokenAlias = "→attribute";
        public static string SnapshotReasonAlias = "→snapshotsreason";
        public static string SnapshotCreatedTokenAlias = "→snapshotscreated";
        public static string StateTokenAlias = "→state";
        public static string UserStateTokenAlias = "→userstate";
        /// <summary>
        /// No arrow and no semicolon here; SearchContextItemAliases.CurrentVersion wraps the same
        /// word in a leading space and a trailing semicolon.
        /// </summary>
        public static string CurrentVersionTokenAlias = "currentVersion";
        public static string YesTokenAlias = "yes";
        public static string NoTokenAlias = "no";
        public static string NoFiltrationTokenAlias = "nofiltration;";

        public static string TaskInitiatorTokenAlias = "→initiator";
        public static string TaskExecutorTokenAlias = "→executor";
        public static string TaskAuditorTokenAlias = "→auditor";
        public static string TaskIssuedTokenAlias = "→taskissued";
        public static string TaskStartedTokenAlias = "→taskstarted";
        public static string TaskCompletedTokenAlias = "→taskcompleted";
        public static string TaskDeadlineTokenAlias = "→taskdeadline";
        public static string TaskStateTokenAlias = "→taskstate";
        public static string TaskKindTokenAlias = "→taskskind";
        public static string SetTokenAlias = "→set";
        public static string UnsetTokenAlias = "→unset";

        /// <summary>
        /// Sort field values begin with an ampersand, like BelongsToAlias, and the direction is
        /// given by arrow symbols.
        /// </summary>
        public static string SortByTokenAlias = "→sortby";
        public static string SortByCreatedDateAlias = "&createdDate";
        public static string SortByModifiedDateAlias = "&modifiedDate";
        public static string SortByDeletedDateAlias = "&deletedDate";

        public static string SortAscendingTokenAlias = "↑";
        public static string SortDescendingTokenAlias = "↓";
    }

    /// <summary>
    /// FilesAndAttributes is the other two names joined by an ampersand.
    /// </summary>
    public static class SearchPresetItemAliases
    {
        public static string Attributes = "attributes";
        public static string Files = "files";
        public static string FilesAndAttributes = "files&attributes";
    }

    /// <summary>
    /// CurrentVersion and AllVersions include a leading space and a trailing semicolon inside the
    /// string, unlike the folder and database entries.
    /// </summary>
    public static class SearchContextItemAliases
    {
        public static string CurrentFolder = "currentFolder";
        public static string EntireDatabase = "entireDatabase";
        public static string CurrentVersion = " currentVersion;";
        public static string AllVersions = " allVersions;";
    }
}
