/*
 * Enum field stored as a 32-bit integer: the base class handles Be, Exists and BeAnyOf, while
 * WithPrefix defers to the typed SDK field.
 */
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    internal class EnumAsInt32Field<T> : EnumField<T>
    {
        private readonly SDK.Search.Fields.EnumAsInt32Field<T> _field;

        /// <summary>
        /// The base constructor null-checks field before _field is assigned.
        /// </summary>
        public EnumAsInt32Field(SDK.Search.Fields.EnumAsInt32Field<T> field) : base(field)
        {
            _field = field;
        }

        protected override string WithPrefix(T value)
        {
            return _field.WithPrefix(value);
        }
    }
}
