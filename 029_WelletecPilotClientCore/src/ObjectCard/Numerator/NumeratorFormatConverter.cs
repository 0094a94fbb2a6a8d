using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Numerators;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier.Numerators;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore.ObjectCard.Numerator
{
    /// <summary>
    /// The number of an object not created yet, as its labels show it: the numerator's format
    /// with the current date and the object's attribute values filled in. Counters are the
    /// server's: their keywords stay as they are. A deferred number is left as it is (the labels
    /// hide it until it is registered).
    /// </summary>
    public static class NumeratorFormatConverter
    {
        public static string Convert(string value, string configuration, IReadOnlyDictionary<string, DValue> values, INType type, IProjectionsRepository repository)
        {
            if (string.IsNullOrEmpty(value) || value.StartsWith(NumeratorDescription.Deferred))
                return value;

            var obj = new DObject { TypeId = type.Id };
            foreach (var attributeValue in values)
                obj.Attributes[attributeValue.Key] = attributeValue.Value;

            var formatter = new Formatter<INObject>(new NumeratorKeywordProviderAggregator<INObject>(new INumeratorKeywordProvider<INObject>[]
            {
                new CurrentDateProvider(false),
                new AsyncAttributeKeywordProvider(repository.AsBackend(), repository.AsSyncObjectLoader()).AsSync()
            }));
            return formatter.Format(obj, value);
        }

        /// <summary>
        /// Convert for an object of the type with the given id.
        /// </summary>
        public static string FillAttributeKeywords(string value, IReadOnlyDictionary<string, DValue> values, int typeId, IProjectionsRepository repository)
        {
            return Convert(value, null, values, repository.GetType(typeId), repository);
        }
    }
}
