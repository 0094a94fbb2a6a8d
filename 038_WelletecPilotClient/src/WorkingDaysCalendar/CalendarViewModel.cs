/*
 * Backs a year calendar view that highlights working days for a chosen person or organisation
 * unit. Initialize must run after construction. It fills the source list from autocomplete,
 * selects the current person and fills the year list. Changing the selected source raises a
 * DateHighlightProvider change. Each read of that property builds a fresh
 * PersonalWorkingDaysCalculator and detaches the previous one. The new calculator's OnChanged is
 * wired to NotifyChange, so later calendar changes raise the same property change and make the
 * view read the provider again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor;
using Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor.Autocomplete;
using Welletec.Pilot.ClientCore.ObjectCard.ExtendedDateTime.CalendarDateHighlightProvider;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.SDK.Common.WorkingDaysCalendar;
using Welletec.Pilot.Theme.Controls.FullYearCalendar;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.WorkingDaysCalendar
{
    class CalendarViewModel : PropertyChangedBase, ICalendarChangeSubscriber
    {
        #region private fields

        private readonly IViewModelContext _viewModelContext;
        private readonly IProjectionsRepository _repository;
        private ActualForAutocompleteItem _selectedCalendarSource;
        private DateTime _year;
        private DateTime? _selectedDate;
        /// <summary>
        /// Only the most recently created calculator stays subscribed to NotifyChange.
        /// </summary>
        private PersonalWorkingDaysCalculator _personalCalculator;
        private readonly NewActualForItemAutocompleteStrategy _calendarSourceAutocomplete;
        #endregion

        #region public props

        public CalendarViewModel(IViewModelContext viewModelContext)
        {
            _viewModelContext = viewModelContext;
            _repository = viewModelContext.Context.GetRepository();
            _calendarSourceAutocomplete = new NewActualForItemAutocompleteStrategy(new ActualForItemsAutocompleteProvider(_repository), ActualForViewModel.Configuration);
            Years = new ObservableCollection<DateTime>();
        }

        public void Initialize()
        {
            PopulateSourceCalendarItems();
            var personId = _repository.CurrentPerson().Id;
            // Runs after PopulateSourceCalendarItems, because CalendarSourceItems is null until
            // then. First throws if no person item matches the current person's id.
            SelectedCalendarSource = CalendarSourceItems.OfType<ActualForPersonAutocompleteItem>().First(x => x.Id == personId);
            // Adds the current year with ten years before and ten after, 21 entries in all, each
            // set to the first of January.
            for (var i = -10; i <= 10; i++)
            {
                var year = new DateTime(DateTime.Today.Year, 1, 1).AddYears(i);
                Years.Add(year);
            }

            // Selects the current year, which is index 10 of the list built above.
            Year = Years.FirstOrDefault(x => x.Year == DateTime.Today.Year);
        }

        public ObservableCollection<DateTime> Years { get; private set; }
        public DateTime Year
        {
            get { return _year; }
            set
            {
                _year = value;
                NotifyOfPropertyChange(() => Year);
            }
        }

        public ObservableCollection<ActualForAutocompleteItem> CalendarSourceItems { get; set; }

        public ActualForAutocompleteItem SelectedCalendarSource
        {
            get => _selectedCalendarSource;
            set
            {
                _selectedCalendarSource = value;
                NotifyOfPropertyChange(() => SelectedCalendarSource);
                // Passes null event args. NotifyChange only uses the call to raise
                // DateHighlightProvider.
                NotifyChange(this, null);
            }
        }

        public DateTime? SelectedDate
        {
            get => _selectedDate;
            set
            {
                _selectedDate = value;
                NotifyOfPropertyChange(() => SelectedDate);
            }
        }

        /// <summary>
        /// Returns null while no source is selected. Every read constructs a new provider and a new
        /// calculator through GetCachedWorkingDays.
        /// </summary>
        public IDateHighlightProvider DateHighlightProvider
        {
            get
            {
                if (SelectedCalendarSource == null)
                    return null;

                return new DateHighlightProvider(_viewModelContext.ObjectCardContext,
                    GetCachedWorkingDays(SelectedCalendarSource.Id, SelectedCalendarSource is ActualForPersonAutocompleteItem));
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Also subscribed to the current calculator's OnChanged event, so repository-side calendar
        /// changes refresh the highlighting.
        /// </summary>
        public void NotifyChange(object sender, CalendarChangedEventArgs e)
        {
            NotifyOfPropertyChange(nameof(DateHighlightProvider));
        }

        #endregion

        #region private methods

        /// <summary>
        /// Detaches the old calculator before replacing it, so only the newest one can trigger
        /// NotifyChange. isSourcePerson decides whether id is looked up as a person or as an
        /// organisation unit.
        /// </summary>
        private IPersonalWorkingDaysCalculator GetCachedWorkingDays(int id, bool isSourcePerson)
        {
            if (_personalCalculator != null)
            {
                _personalCalculator.OnChanged -= NotifyChange;
                _personalCalculator = null;
            }

            var repository = _viewModelContext.Context.GetRepository();
            _personalCalculator = isSourcePerson
                ? new PersonalWorkingDaysCalculator(repository.AsDatabaseBackend(), repository.GetPerson(id), true)
                : new PersonalWorkingDaysCalculator(repository.AsDatabaseBackend(), repository.GetOrganisationUnit(id), true);
            _personalCalculator.OnChanged += NotifyChange;

            return _personalCalculator;
        }

        private void PopulateSourceCalendarItems()
        {
            // Keeps only ActualForAutocompleteItem results and drops other autocomplete item
            // kinds.
            var result = _calendarSourceAutocomplete.GetAutocompleteItems("").Items.OfType<ActualForAutocompleteItem>();
            CalendarSourceItems = new ObservableCollection<ActualForAutocompleteItem>(result);
            NotifyOfPropertyChange(() => CalendarSourceItems);
        }
        #endregion
    }
}
