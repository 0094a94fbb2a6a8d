/*
 * Base for report value formatters. The object serves as its own ICustomFormatter, and a null
 * argument gives an empty string before the typed Format override is called.
 */
using System;

namespace Welletec.Pilot.Pilot.Reports
{
    abstract class FormatProvider<T> : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType)
        {
            return this;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // An argument of another type makes the cast throw InvalidCastException.
            var value = (T)arg;
            if (value == null)
                return string.Empty;

            var result = Format(value);

            return result;
        }

        protected abstract string Format(T value);
    }
}
