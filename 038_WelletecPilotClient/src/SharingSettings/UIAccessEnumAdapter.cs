using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.SharingSettings
{
    /// <summary>
    /// Адаптер/конвертер для значений AccessLevel которые следует отображать в форме
    /// </summary>
    internal static class UiAccessEnumAdapter
    {
        /// <summary>
        /// The order of this list sets the order of flag names in generated titles.
        /// </summary>
        public static List<AccessLevel> GetAccessLevelValues()
        {
            return new List<AccessLevel>
            {
                AccessLevel.None,
                AccessLevel.Read,
                AccessLevel.Create,                
                AccessLevel.Agreement,
                AccessLevel.Edit,
                AccessLevel.Freeze,
                AccessLevel.Read | AccessLevel.Create,
                AccessLevel.Read | AccessLevel.Create | AccessLevel.Edit,
                AccessLevel.Read | AccessLevel.Create | AccessLevel.Edit | AccessLevel.Agreement,                
                AccessLevel.FullAccess,
            };
        }
    }
}
