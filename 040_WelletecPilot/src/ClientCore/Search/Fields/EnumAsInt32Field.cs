/*
 * Int32-backed enum field. The base class builds the Be, BeAnyOf and Exists terms, and this
 * subclass only forwards WithPrefix to its typed SDK field.
 */
namespace Welletec.Pilot.ClientCore.Search.Fields
{
    internal class EnumAsInt32Field<T> : EnumField<T>
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.EnumAsInt32Field<T> _field;

        public EnumAsInt32Field(Welletec.Pilot.SDK.Search.Fields.EnumAsInt32Field<T> field) : base(field)
        {
            _field = field;
        }

        protected override string WithPrefix(T value)
        {
            return _field.WithPrefix(value);
        }
    }
}
