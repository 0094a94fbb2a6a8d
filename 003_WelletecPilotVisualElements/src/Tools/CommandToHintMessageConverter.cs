/*
 * This converter turns a command into tooltip text made from its hint and, when there is one, its
 * input gesture. Any value that is not a DelegateCommandBase yields null.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Welletec.Pilot.Theme.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class CommandToHintMessageConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var cmd = value as DelegateCommandBase;
            if (cmd == null)
            {
                return null;
            }
            // Every underscore is removed. Hint "_Save" with gesture "Ctrl+S" gives "Save
            // (Ctrl+S)". A null hint with that gesture gives " (Ctrl+S)".
            var cmdHint = cmd.Hint != null ? Regex.Replace(cmd.Hint, "[_]", "") : null;
            if (string.IsNullOrEmpty(cmd.InputGestureText))
            {
                return cmdHint;
            }
            return string.Format("{0} ({1})", cmdHint, cmd.InputGestureText);
        }
    }
}
