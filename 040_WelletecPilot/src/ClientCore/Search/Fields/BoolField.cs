/*
 * Base type that hides how a boolean is stored, so callers build Be and Exists terms the same way
 * for every encoding.
 */
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public abstract class BoolField : IField<bool>
    {
        public abstract ISearchTerm Be(bool value);

        public abstract ISearchTerm Exists();
    }
}
