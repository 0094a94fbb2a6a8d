/*
 * A boolean field that yields no condition: Be and Exists both return the shared EmptySearchTerm
 * instance, whatever the argument.
 */
using Welletec.Pilot.Common.Search;
using CommonSearchTerm = Welletec.Pilot.Common.Search.ISearchTerm;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    internal class EmptyBoolField : BoolField
    {
        public override CommonSearchTerm Be(bool value)
        {
            return EmptySearchTerm.Instanse;
        }

        public override CommonSearchTerm Exists()
        {
            return EmptySearchTerm.Instanse;
        }
    }
}
