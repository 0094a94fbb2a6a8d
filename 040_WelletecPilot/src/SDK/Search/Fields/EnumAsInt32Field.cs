using System;
using System.Globalization;

namespace Welletec.Pilot.SDK.Search.Fields
{
    /// <summary>
    /// Enum indexed as an Int32 number. T must convert to Int32, or WithPrefix throws.
    /// </summary>
    public class EnumAsInt32Field<T> : EnumField<T>
    {
        public EnumAsInt32Field(string fieldName, FieldComparerType comparerType = FieldComparerType.Default)
            : base(fieldName, comparerType)
        {
        }

        public override string WithPrefix(T value)
        {
            return Int32Value(Convert.ToInt32(value, CultureInfo.InvariantCulture));
        }
    }
}
