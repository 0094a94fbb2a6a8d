/*
 * Puts three SDK boolean field kinds (as-string attribute, as-Int32 and as-Int64) behind one
 * abstract BoolField. Callers only call Be or Exists. Each internal subclass holds one SDK field,
 * which encodes the bool into a term that is wrapped in a SimpleSearchTerm, and Exists builds an
 * SDK ExistsTerm from that field's name. The subclasses differ only in which SDK type they accept,
 * so the storage form is fixed where the field is constructed.
 */
using System;
using Welletec.Pilot.Client.Search.QueryBuilder.SearchTerms;
using Welletec.Pilot.SDK.Search.Fields;

namespace Welletec.Pilot.Client.Search
{
    /// <summary>
    /// Abstract, so callers never depend on which SDK encoding backs a field; the instances are of
    /// the internal subclasses below.
    /// </summary>
    public abstract class BoolField : IField<bool>
    {
        public abstract ISearchTerm Be(bool value);

        public abstract ISearchTerm Exists();
    }

    internal class BoolAsStringAttributeField : BoolField
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.BoolAsStringAttributeField _field;

        public BoolAsStringAttributeField(Welletec.Pilot.SDK.Search.Fields.BoolAsStringAttributeField field)
        {
            // A null SDK field is rejected at construction, so Be and Exists never dereference
            // null later; the other two subclasses make the same check.
            if (field == null)
            {
                throw new ArgumentNullException(nameof(field));
            }

            _field = field;
        }

        public override ISearchTerm Be(bool value)
        {
            return new SimpleSearchTerm(_field.Be(value));
        }

        public override ISearchTerm Exists()
        {
            // Built from the field name alone, so no bool value is involved; the Int32 and Int64
            // variants do the same.
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_field.FieldName));
        }
    }

    internal class BoolAsInt32Field : BoolField
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.BoolAsInt32Field _int32Field;

        public BoolAsInt32Field(Welletec.Pilot.SDK.Search.Fields.BoolAsInt32Field int32Field)
        {
            if (int32Field == null)
            {
                throw new ArgumentNullException(nameof(int32Field));
            }

            _int32Field = int32Field;
        }

        public override ISearchTerm Be(bool value)
        {
            return new SimpleSearchTerm(_int32Field.Be(value));
        }

        public override ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_int32Field.FieldName));
        }
    }

    internal class BoolAsInt64Field : BoolField
    {
        private readonly Welletec.Pilot.SDK.Search.Fields.BoolAsInt64Field _field;

        public BoolAsInt64Field(Welletec.Pilot.SDK.Search.Fields.BoolAsInt64Field field)
        {
            if (field == null)
            {
                throw new ArgumentNullException(nameof(field));
            }

            _field = field;
        }

        public override ISearchTerm Be(bool value)
        {
            return new SimpleSearchTerm(_field.Be(value));
        }

        public override ISearchTerm Exists()
        {
            return new ExistsTerm(new SDK.Search.SearchTerms.ExistsTerm(_field.FieldName));
        }
    }
}
