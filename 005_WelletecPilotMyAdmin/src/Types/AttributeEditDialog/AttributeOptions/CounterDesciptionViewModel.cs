/*
 * Backs one counter row in the counter list. A new row gets a generated name that is unique among
 * the manager's counters, while an existing row copies its name, reset period and value from a
 * DCounter. Validity and the row's position are read live from the manager's Counters list, which
 * this row must belong to, so both change as other rows are added, removed or renamed. Numerator
 * descriptions and org unit ids start empty and are only ever replaced whole.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.AttributeOptions
{
    /// <summary>
    /// A counter of a numbering attribute: its name, reset period and value (the database's counter
    /// of that name), the numerator descriptions that use it and the org units it is shown to. Valid
    /// with a name no other counter of the manager has.
    /// </summary>
    internal class CounterDesciptionViewModel : PropertyChangedBase
    {
        private readonly ICountersManager _manager;
        private string _name;
        private CounterResetPeriod _period;
        private long _value;
        private List<NumeratorDescription> _numeratorDescriptions = new List<NumeratorDescription>();
        private List<int> _visibleToOrgUnitsIds = new List<int>();

        /// <summary>
        /// The name is picked before this row joins the manager, so it is checked only against rows
        /// that are already there.
        /// </summary>
        public CounterDesciptionViewModel(ICountersManager manager)
            : this(new DCounter(GetNewName(manager)), manager)
        {
        }

        /// <summary>
        /// Only the name, reset period and value are copied; the descriptions and org units keep
        /// their empty lists.
        /// </summary>
        public CounterDesciptionViewModel(DCounter counter, ICountersManager manager)
        {
            _manager = manager;
            _name = counter.Name;
            _period = counter.ResetPeriod;
            _value = counter.Value;
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyOfPropertyChange(nameof(Name));
                // IsValid depends on Name, so bindings on it are told to read it again.
                NotifyOfPropertyChange(nameof(IsValid));
            }
        }

        public CounterResetPeriod Period
        {
            get => _period;
            set
            {
                _period = value;
                NotifyOfPropertyChange(nameof(Period));
            }
        }

        public long Value
        {
            get => _value;
            set
            {
                _value = value;
                NotifyOfPropertyChange(nameof(Value));
            }
        }

        public List<NumeratorDescription> NumeratorDescriptions => _numeratorDescriptions;

        public List<int> VisibleToOrgUnitsIds
        {
            get => _visibleToOrgUnitsIds;
            set
            {
                // Null becomes an empty list, so readers never see null.
                _visibleToOrgUnitsIds = value ?? new List<int>();
                NotifyOfPropertyChange(nameof(VisibleToOrgUnitsIds));
            }
        }

        /// <summary>
        /// The row itself sits in Counters, so a count of exactly one means no other row shares the
        /// name. Two rows named "a" are both invalid until one of them is renamed. A blank or
        /// whitespace name is always invalid.
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(Name) && _manager.Counters.Count(x => x.Name == Name) == 1;

        /// <summary>
        /// Gives -1 when this row is not in the manager's list.
        /// </summary>
        public int Index => _manager.Counters.IndexOf(this);

        public void UpdateDescriptions(List<NumeratorDescription> descriptions)
        {
            // Null is stored as an empty list.
            _numeratorDescriptions = descriptions ?? new List<NumeratorDescription>();
            NotifyOfPropertyChange(nameof(NumeratorDescriptions));
        }

        /// <summary>
        /// Starts one past the current count and steps up past names already taken. With counters
        /// named "counter3" and "x", number starts at 3; "counter3" is taken, so "counter4" is
        /// returned.
        /// </summary>
        private static string GetNewName(ICountersManager manager)
        {
            var number = manager.Counters.Count + 1;
            while (manager.Counters.Any(x => x.Name == "counter" + number))
                number++;
            return "counter" + number;
        }
    }
}
