/*
 * Fills numerator attributes of an object during a change. For each attribute of numerator type
 * whose value changed and needs registration, the new value's string goes through a formatter
 * whose keywords come from the current date, storage-backed counters and other attributes of the
 * object.
 */
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Numerators;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataModifier.Numerators;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal class NumeratorChangeHandler : ISpecificChangeHandler
    {
        private readonly AsyncFormatter<INObject> _formatter;

        public NumeratorChangeHandler(IServerStorage storage, IModifierBackend backend)
        {
            var provider = new AsyncNumeratorKeywordProviderAggregator<INObject>(new IAsyncNumeratorKeywordProvider<INObject>[]
            {
                new CurrentDateProvider(), new CounterProvider(storage), new AsyncAttributeKeywordProvider(backend)
            });
            _formatter = new AsyncFormatter<INObject>(provider);
        }

        public async Task HandleAsync(DObject obj, INChange change, IMetadataStorage metadataStorage, INChangesetData changesetData)
        {
            // An object whose type is not in the metadata cache is left untouched.
            if (!metadataStorage.TypesCache.Types.TryGetValue(obj.TypeId, out INType type)) return;

            var attrs = type.Attributes.Where(x => x.Type == MAttrType.attrNumerator);
            foreach (var attr in attrs)
            {
                DValue oldValue = null;
                change.Old?.Attributes.TryGetValue(attr.Name, out oldValue);
                DValue newValue = null;
                change.New?.Attributes.TryGetValue(attr.Name, out newValue);

                // Both values missing counts as equal and is skipped. So is a new value that is
                // absent, has no string, or starts with the deferred prefix.
                if (Equals(oldValue, newValue) || !RegistrationRequired(oldValue, newValue)) continue;

                // StrValue is non-null here because RegistrationRequired checked it.
                obj.Attributes[attr.Name] = await _formatter.FormatAsync(obj, newValue.StrValue);
            }
        }

        public static bool RegistrationRequired(DValue oldValue, DValue newValue)
        {
            // Example: null StrValue gives false; a string starting with
            // NumeratorDescription.Deferred gives false; any other string gives true.
            return newValue?.StrValue != null && !newValue.StrValue.StartsWith(NumeratorDescription.Deferred);
        }
    }
}
