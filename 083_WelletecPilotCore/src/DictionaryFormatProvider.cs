/*
 * Lets string.Format placeholders name a key in a dictionary of DValue entries. GetFormat hands
 * out this instance as the ICustomFormatter. Format then takes the key from the part of the format
 * text before the first colon, and formats that entry's Value with the text after the colon. Any
 * argument that is not such a dictionary is formatted with the wrapped default provider, or with
 * ToString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public class DictionaryFormatProvider : IFormatProvider, ICustomFormatter
    {
        private readonly IFormatProvider _defaulfFormatProvider;

        public DictionaryFormatProvider(IFormatProvider defaulfFormatProvider)
        {
            _defaulfFormatProvider = defaulfFormatProvider;
        }

        public DictionaryFormatProvider()
        {
            _defaulfFormatProvider = CultureInfo.CurrentCulture;
        }

        #region Implementation of IFormatProvider

        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
                return this;

            return null;
        }

        #endregion

        #region Implementation of ICustomFormatter

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // Acts only when this very instance was passed as the provider. A null result makes
            // string.Format fall back to its own formatting of the argument.
            if (!Equals(formatProvider))
                return null;

            if (arg == null)
                return string.Empty;

            var valueList = arg as IDictionary<string, DValue>;

            // If there is no incoming value list, then return just the object.
            if (valueList == null)
            {
                if (arg is IFormattable)
                    return ((IFormattable) arg).ToString(format, _defaulfFormatProvider);
                return arg.ToString();
            }
            
            // With "{0:Depth:F2}" the format is "Depth:F2", so the key is "Depth" and the value
            // format is "F2". A format with three or more parts keeps its key but formats the
            // value with empty text.
            var formatterParams = format.Split(':');
            if (formatterParams.Length == 0)
                return string.Empty;

            // A key missing from the dictionary renders as empty text instead of throwing.
            if (!valueList.ContainsKey(formatterParams[0]))
                return string.Empty;

            var value = valueList[formatterParams[0]].Value;
            var formattedValue = value as IFormattable;
            var valueFormat = formatterParams.Length == 2 ? formatterParams[1] : string.Empty;
            if (formattedValue != null)
                return formattedValue.ToString(valueFormat, _defaulfFormatProvider);

            return value.ToString();
        }

        #endregion
    }
}
