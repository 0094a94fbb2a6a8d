/*
 * Null-object boolean field. Be and Exists both return the shared EmptySearchTerm, whose null text
 * QueryBuilderFactory skips, so the condition drops out of the query.
 */
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    internal class EmptyBoolField : BoolField
    {
        public override ISearchTerm Be(bool value)
        {
            return EmptySearchTerm.Instanse;
        }

        public override ISearchTerm Exists()
        {
            return EmptySearchTerm.Instanse;
        }
    }
}
