/*
 * Enum search field that hands prefixing of a value to an SDK EnumAsInt64Field. The same SDK
 * object goes to the EnumField base, which uses it for Be, BeAnyOf and Exists.
 */
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.Client.Search
{
    internal class EnumAsInt64Field<T> : EnumField<T>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.EnumAsInt64Field<T> _field;

        public EnumAsInt64Field(Welletec.Pilot.SDK.Search.Fields.EnumAsInt64Field<T> field) : base(field)
        {
            _field = field;
        }

        protected override string WithPrefix(T value)
        {
            return _field.WithPrefix(value);
        }
    }
}
