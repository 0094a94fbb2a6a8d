using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Access levels the search index checks on a found document.
    /// </summary>
    public static class AccessLevels
    {
        /// <summary>
        /// A document is returned to a person only if the effective access gives at least one of
        /// these bits: the View right.
        /// </summary>
        public const AccessLevel Access = AccessLevel.View;
    }
}
