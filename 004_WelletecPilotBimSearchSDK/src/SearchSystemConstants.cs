/*
 * Shared static strings: the search element label and a category separator marked obsolete.
 */
using System;

namespace Welletec.Pilot.Bim.Search.SDK
{
    public static class SearchSystemConstants
    {
        #region Text constants
        public static string SearchElement = "Element";
        #endregion
        #region Other constants

        [Obsolete("Use you're own splitter if needed")]
        public static string CategorySplitter = "###";
        #endregion
    }
}
