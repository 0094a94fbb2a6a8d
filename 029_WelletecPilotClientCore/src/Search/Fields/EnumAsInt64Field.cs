/*
 * The 64-bit counterpart: the shared query methods come from EnumField, and only WithPrefix is
 * forwarded to the SDK EnumAsInt64Field kept here.
 */
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    internal class EnumAsInt64Field<T> : EnumField<T>
    {
        private readonly SDK.Search.Fields.EnumAsInt64Field<T> _field;

        /// <summary>
        /// Because the same field is passed to base, a null argument throws there before _field is
        /// assigned.
        /// </summary>
        public EnumAsInt64Field(SDK.Search.Fields.EnumAsInt64Field<T> field) : base(field)
        {
            _field = field;
        }

        protected override string WithPrefix(T value)
        {
            return _field.WithPrefix(value);
        }
    }
}
