/*
 * Edits the settings of a numerator attribute as a list of counter view models that round-trip
 * through a serialized configuration string. Setting Configuration clears the list, deserializes
 * the string, pairs each described counter with the database context's counter of the same name
 * (or a new one), and then applies descriptions and org-unit visibility in a second pass. Reading
 * Configuration serializes the current list back. Adding or deleting a counter, or any property
 * change on one, raises the options-changed notification. Apply writes each counter's name, reset
 * period and value to the database context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme;
using Welletec.Pilot.MyAdmin.Properties;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.AttributeOptions
{
    /// <summary>
    /// Each counter view model is built with this instance as its manager, which is why the dialog
    /// service, database context and index lookup are exposed publicly.
    /// </summary>
    class NumeratorAttributeOptions : AttributeOptionsViewModel, ICountersManager
    {
        private readonly DelegateCommand _addCounterCommand;
        private readonly DelegateCommand<CounterDesciptionViewModel> _deleteCounterCommand;
        private readonly ObservableCollection<CounterDesciptionViewModel> _counters;
        private bool _deferredRegistration;
        /// <summary>
        /// Keeps the resource default when a null configuration is loaded, because the draft text
        /// is only overwritten for non-null input.
        /// </summary>
        private string _draftText = Resources.Draft;

        public NumeratorAttributeOptions(IDatabaseContext databaseContext, IDialogService dialogService, string configuration, MType type) : base(databaseContext, dialogService, type, true, true)
        {
            _addCounterCommand = new DelegateCommand(() => AddCounter())
            {
                Icon = Icons.Instance.AddIcon,
                Caption = Resources.AddCounter,
            };
            _deleteCounterCommand = new DelegateCommand<CounterDesciptionViewModel>(DeleteCounter);
            _counters = new ObservableCollection<CounterDesciptionViewModel>();
            // Runs before binding, so the list already holds at least one counter when the dialog
            // opens.
            InitCountersFromConfiguration(configuration);
            IsObligatory = false;
        }

        public IDialogService DialogService => _dialogService;

        public IDatabaseContext DatabaseContext => _databaseContext;
        public override void Apply()
        {
            foreach (var vm in Counters)
            {
                // Only name, reset period and value reach the database; descriptions and
                // visibility exist only in the configuration string.
                _databaseContext.UpdateCounter(new DCounter(vm.Name) { ResetPeriod = vm.Period, Value = vm.Value });
            }
        }

        public override string Configuration
        {
            get => BuildConfigurationFromCounters();
            set => InitCountersFromConfiguration(value);
        }

        private string BuildConfigurationFromCounters()
        {
            var list = new CounterDescriptionList { DeferredRegistration = DeferredRegistration };
            // Draft text is stored only while deferred registration is on; otherwise the
            // serialized list keeps its own default.
            if (DeferredRegistration)
            {
                list.DraftText = DraftText;
            }
            foreach (var counter in Counters)
            {
                // The period is cast to int for the serialized form.
                var desc = new CounterDescription() { CounterName = counter.Name, Descriptions = counter.NumeratorDescriptions, ResetPeriod = (int)counter.Period, VisibleToOrgUnitsIds = counter.VisibleToOrgUnitsIds };
                list.Descriptions.Add(desc);
            }
            return NumeratorDeclarationListSerializer.Serialize(list);
        }

        public ICommand AddCounterCommand => _addCounterCommand;

        public ICommand DeleteCounterCommand => _deleteCounterCommand;

        public ObservableCollection<CounterDesciptionViewModel> Counters => _counters;

        public override bool IsValid
        {
            get { return Counters.All(x => x.IsValid); }
        }

        public int CountersCount
        {
            get
            {
                return _counters.Count;
            }
        }
        public bool DeferredRegistration
        {
            get => _deferredRegistration;
            set
            {
                _deferredRegistration = value;
                NotifyOfPropertyChange("DeferredRegistration");
            }
        }
        public string DraftText
        {
            get => _draftText;
            set
            {
                _draftText = value;
                NotifyOfPropertyChange("DraftText");
            }
        }
        private void AddCounter(CounterDesciptionViewModel counter = null)
        {
            if (counter == null)
            {
                counter = new CounterDesciptionViewModel(this);
            }
            // Lets edits inside a counter mark the options as changed; DeleteCounter detaches the
            // same handler.
            counter.PropertyChanged += OnCounterPropertyChanged;
            _counters.Add(counter);
            RaiseOptionsChanged();
            NotifyOfPropertyChange("CountersCount");
        }

        private void OnCounterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseOptionsChanged();
        }

        private void DeleteCounter(CounterDesciptionViewModel counterToDelete)
        {
            if (counterToDelete == null)
            {
                return;
            }

            bool? deleteResult = _dialogService.AskDeleteConfirmation(Resources.CounterDeleteConfirmation);
            // Only an explicit "no" cancels; a null answer still deletes the counter.
            if (deleteResult.HasValue && !deleteResult.Value)
            {
                return;
            }

            counterToDelete.PropertyChanged -= OnCounterPropertyChanged;
            _counters.Remove(counterToDelete);
            RaiseOptionsChanged();
            NotifyOfPropertyChange("CountersCount");
        }

        private void InitCountersFromConfiguration(string configuration)
        {
            // Clearing first makes a repeated Configuration set replace the list instead of
            // appending to it.
            Counters.Clear();
            var contextCounters = _databaseContext.GetCounters().ToList();

            var list = NumeratorDeclarationListSerializer.Deserialize(configuration);
            // For a null configuration, DeferredRegistration and DraftText keep their current
            // values.
            if (configuration != null)
            {
                DeferredRegistration = list.DeferredRegistration;
                DraftText = list.DraftText;
            }
            foreach (var counterDescription in list.Descriptions)
            {
                // An existing database counter with the same exact name supplies current state;
                // otherwise a counter carrying only the name is created.
                var counter = contextCounters.FirstOrDefault(x => x.Name == counterDescription.CounterName) ?? new DCounter(counterDescription.CounterName);
                AddCounter(new CounterDesciptionViewModel(counter, this));
            }
            // Runs after every counter is added, and each name searched here was added above, so
            // First finds a match.
            foreach (var counterDescription in list.Descriptions)
            {
                var counterVm = Counters.First(x => x.Name == counterDescription.CounterName);
                counterVm.UpdateDescriptions(counterDescription.Descriptions);
                counterVm.VisibleToOrgUnitsIds = counterDescription.VisibleToOrgUnitsIds;
            }
            // Guarantees at least one counter, e.g. an empty description list yields a single
            // blank counter.
            if (!Counters.Any())
            {
                AddCounter();
            }
        }

        public int GetCounterIndexByName(string counterName)
        {
            var counter = Counters.FirstOrDefault(x => x.Name == counterName);
            // Returns -1 when no counter has that name; otherwise the index the view model
            // reports.
            return counter == null ? -1 : counter.Index;
        }
    }
}
