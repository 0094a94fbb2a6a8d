/*
 * Converts an LdapScope to the string its ToString returns for display. Because ProvideValue
 * returns the instance itself, XAML can use it inline as a markup extension. Other input, and any
 * back conversion, throw NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
	class ScopeToScopeNameValueConverter : MarkupExtension, IValueConverter	
    {
		public object Convert(object value, Type targetType, object parameter
            , System.Globalization.CultureInfo culture)
		{
			LdapScope scope;
			// A null value also fails this test and throws.
			if (value is LdapScope)
				scope = (LdapScope) value;
            else
			    throw new NotSupportedException();

            return scope.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}
    }
}
