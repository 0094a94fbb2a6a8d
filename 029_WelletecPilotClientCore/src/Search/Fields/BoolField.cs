/*
 * Abstract base for boolean search fields; each subclass builds its own equality and exists terms.
 */
using Welletec.Pilot.Common.Search;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    public abstract class BoolField : IField<bool>
    {
        public abstract ISearchTerm Be(bool value);

        public abstract ISearchTerm Exists();
    }
}
