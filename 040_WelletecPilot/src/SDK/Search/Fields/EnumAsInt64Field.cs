using System;
using System.Globalization;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Enum indexed as an Int64 number. T must convert to Int64, or WithPrefix throws.
    /// </summary>
    public class EnumAsInt64Field<T> : EnumField<T>
    {
        public EnumAsInt64Field(string fieldName, FieldComparerType comparerType = FieldComparerType.Default)
            : base(fieldName, comparerType)
        {
        }

        public override string WithPrefix(T value)
        {
            return Int64Value(Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }
    }
}
