/*
 * Tells a binding whether a reference-book combo box allows typed text, reading the flag from the
 * bound configuration string.
 */
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Globalization;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
    /// <summary>
    /// Конвертер разрешива ли редактирование текста в комбо-боксе для справочника
    /// </summary>
    public class ReferenceBookComboBoxIsEditableConverter : BaseValueConverter
    {
        /// <summary>
        /// The bound value must be a string, since the cast fails otherwise; it is parsed on every
        /// call.
        /// </summary>
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ReferenceBookConfiguration.Parse((string) value).IsEditable;
        }
    }
}
