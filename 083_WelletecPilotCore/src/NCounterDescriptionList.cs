/*
 * Builds a read-only form of a counter description list in three levels: the list holds counters,
 * and each counter holds numerator descriptions. Each constructor copies the scalar values of its
 * source and builds the next level down at once, so the properties have getters only.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public class NCounterDescriptionList
    {
        public NCounterDescriptionList(CounterDescriptionList list)
        {
            DeferredRegistration = list.DeferredRegistration;
            DraftText = list.DraftText;
            // ToList runs the conversion once here, so every NCounterDescription is built at
            // construction and the collection is a fixed list rather than a lazy query.
            Descriptions = new ReadOnlyCollection<NCounterDescription>(list.Descriptions
                .Select(d => new NCounterDescription(d)).ToList());
        }

        public bool DeferredRegistration { get; }
        public string DraftText { get; }
        public ReadOnlyCollection<NCounterDescription> Descriptions { get; }
    }

    public class NCounterDescription
    {
        public NCounterDescription(CounterDescription description)
        {
            CounterName = description.CounterName;
            ResetPeriod = description.ResetPeriod;
            // ReadOnlyCollection wraps the source list instead of copying it, so later changes to
            // that list still show here.
            VisibleToOrgUnitsIds = new ReadOnlyCollection<int>(description.VisibleToOrgUnitsIds);
            DescriptionsAsString = description.DescriptionsAsString;
            Descriptions = new ReadOnlyCollection<NNumeratorDescription>(description.Descriptions
                .Select(d => new NNumeratorDescription(d)).ToList());
        }

        public string CounterName { get; }
        public ReadOnlyCollection<NNumeratorDescription> Descriptions { get; }
        public int ResetPeriod { get; }
        public ReadOnlyCollection<int> VisibleToOrgUnitsIds { get; }
        public string DescriptionsAsString { get; }
    }

    public class NNumeratorDescription 
    {
        private readonly NumeratorDescription _description;
        
        public NNumeratorDescription(NumeratorDescription description)
        {
            // The source object is kept so that ToString can defer to it; the two properties are
            // copies.
            _description = description;
            DescriptionName = description.DescriptionName;
            FormatString = description.FormatString;
        }

        public string DescriptionName { get; }
        public string FormatString { get; }

        public override string ToString()
        {
            return _description.ToString();
        }
    }
}
