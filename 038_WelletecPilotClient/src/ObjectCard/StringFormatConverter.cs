/*
 * Formats values[0] with the format string in values[1] for a multi-binding. It uses the culture
 * named in an optional values[2], or else the current UI culture.
 */
using System;
using System.Globalization;
using System.Threading;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.ObjectCard
{
	public class StringFormatConverter: BaseValueConverter
	{
		public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values.Length < 2)
				return null;

		    var value = values[0];
            var format = values[1] as string;
		    string additionalFormat = null;
		    if (values.Length > 2)
		        additionalFormat = values[2] as string;

		    if (value == null || String.IsNullOrEmpty(format))
				return null;

			// An unknown culture name or a bad format returns the raw format string. Fewer than
			// two values, a null value or an empty format give null.
			try
			{
                var cultureInfo = !String.IsNullOrEmpty(additionalFormat) ? new CultureInfo(additionalFormat) : Thread.CurrentThread.CurrentUICulture;
			    return String.Format(cultureInfo, format, value);
			}
			catch
			{
				return format;
			}
		}
	}
}
