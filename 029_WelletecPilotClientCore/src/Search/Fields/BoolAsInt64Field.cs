/*
 * Has the same shape as the 32-bit variant, but over the SDK BoolAsInt64Field. Be hands the bool
 * to the SDK field and wraps its result in a SimpleSearchTerm, and Exists builds an SDK ExistsTerm
 * from the field name.
 */
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using CommonSearchTerm = Welletec.Pilot.Common.Search.ISearchTerm;
using SdkExistsTerm = Welletec.Pilot.SDK.Search.SearchTerms.ExistsTerm;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    internal class BoolAsInt64Field : BoolField
    {
        private readonly SDK.Search.Fields.BoolAsInt64Field _field;

        public BoolAsInt64Field(SDK.Search.Fields.BoolAsInt64Field field)
        {
            // Null is refused up front, so later calls never see an unset field.
            if (field == null)
                throw new System.ArgumentNullException(nameof(field));
            _field = field;
        }

        public override CommonSearchTerm Be(bool value)
        {
            return new SimpleSearchTerm(_field.Be(value));
        }

        public override CommonSearchTerm Exists()
        {
            return new ExistsTerm(new SdkExistsTerm(_field.FieldName));
        }
    }
}
