/*
 * Int64-backed counterpart of EnumAsInt32Field. The same SDK object goes to the base class for
 * building terms and is also kept here, typed, to answer WithPrefix.
 */
namespace Welletec.Pilot.ClientCore.Search.Fields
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
