/*
 * Fills in the numerator attributes of a changed object with their formatted values. The
 * constructor builds one formatter over three keyword providers: the current date, a counter
 * backed by server storage, and object attributes read through the modifier backend. HandleAsync
 * reuses that formatter for each change. For each numerator attribute of the object's type whose
 * value changed and is not marked deferred, the new value's string is formatted and written back
 * into the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Numerators;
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
            IEnumerable<IAsyncNumeratorKeywordProvider<INObject>> providers = new List<IAsyncNumeratorKeywordProvider<INObject>>
            {
                new CurrentDateProvider(false),
                new CounterProvider(storage),
                new AsyncAttributeKeywordProvider(backend)
            };

            var provider = new AsyncNumeratorKeywordProviderAggregator<INObject>(providers);
            _formatter = new AsyncFormatter<INObject>(provider, null, null);
        }

        public async Task HandleAsync(DObject obj, INChange change, IMetadataStorage metadataStorage, INChangesetData changesetData)
        {
            // An object whose type is not in the metadata cache is left untouched.
            if (!metadataStorage.TypesCache.Types.TryGetValue(obj.TypeId, out var type))
                return;

            foreach (var attribute in type.Attributes.Where(x => x.Type == MAttrType.Numerator))
            {
                DValue oldValue = null;
                // A missing old or new side leaves its value null, so a newly created attribute is
                // compared as null against its new value.
                change.Old?.Attributes.TryGetValue(attribute.Name, out oldValue);
                DValue newValue = null;
                change.New?.Attributes.TryGetValue(attribute.Name, out newValue);

                // object.Equals treats two nulls as equal, so an attribute that is absent on both
                // sides is skipped.
                if (Equals(oldValue, newValue))
                    continue;

                if (RegistrationRequired(oldValue, newValue))
                {
                    obj.Attributes[attribute.Name] = await _formatter.FormatAsync(obj, newValue.StrValue, true, 0);
                }
            }
        }

        public static bool RegistrationRequired(DValue oldValue, DValue newValue)
        {
            // A null new value or a null string returns false, which also keeps HandleAsync from
            // reading StrValue through a null.
            return newValue != null
                   && newValue.StrValue != null
                   && !newValue.StrValue.StartsWith(NumeratorDescription.Deferred);
        }
    }
}
