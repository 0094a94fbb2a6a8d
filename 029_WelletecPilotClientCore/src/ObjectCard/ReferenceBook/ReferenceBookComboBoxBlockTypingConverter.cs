/*
 * Maps a reference-book configuration string to the BlockTyping flag: the string is parsed and the
 * result is true exactly when the book is not editable.
 */
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Globalization;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook
{
    public class ReferenceBookComboBoxBlockTypingConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isReferenceBookEditable = ReferenceBookConfiguration.Parse((string)value).IsEditable;
            return !isReferenceBookEditable;
        }
    }
}
