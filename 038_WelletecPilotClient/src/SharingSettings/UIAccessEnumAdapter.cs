/*
 * Supplies the fixed list of single and combined AccessLevel values the sharing UI works with, as
 * a new list on every call.
 */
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
        /// The order matters to GetAccessLevelDisplay, which appends flag names in this sequence;
        /// the combined entries add nothing there because they have no flag name.
        /// </summary>
        public static List<AccessLevel> GetAccessLevelValues()
        {
            return new List<AccessLevel>
            {
                AccessLevel.None,
                AccessLevel.View,
                AccessLevel.Create,                
                AccessLevel.Agreement,
                AccessLevel.Edit,
                AccessLevel.Freeze,
                AccessLevel.View | AccessLevel.Create,
                AccessLevel.View | AccessLevel.Create | AccessLevel.Edit,
                AccessLevel.View | AccessLevel.Create | AccessLevel.Edit | AccessLevel.Agreement,                
                AccessLevel.Full,
            };
        }
    }
}
