/*
 * Adapts an SDK boolean field that is stored as a string attribute to the BoolField API, wrapping
 * each SDK term in a client search term.
 */
using Welletec.Pilot.ClientCore.Search.SearchTerms;
using Welletec.Pilot.Common.Search;
using SDK = Welletec.Pilot.SDK.Search;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    internal class BoolAsStringAttributeField : BoolField
    {
        private readonly SDK.Fields.BoolAsStringAttributeField _field;

        public BoolAsStringAttributeField(SDK.Fields.BoolAsStringAttributeField field)
        {
            // A null field is rejected here, so _field is never null in Be or Exists.
            if (field == null)
                throw new System.ArgumentNullException(nameof(field));

            _field = field;
        }

        public override Common.Search.ISearchTerm Be(bool value)
        {
            return new SimpleSearchTerm(_field.Be(value));
        }

        /// <summary>
        /// The exists check is built from the field's name alone and wrapped as an ExistsTerm.
        /// </summary>
        public override Common.Search.ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.SearchTerms.ExistsTerm(_field.FieldName));
        }
    }
}
