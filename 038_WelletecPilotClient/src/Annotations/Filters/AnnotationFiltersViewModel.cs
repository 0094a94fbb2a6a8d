/*
 * Holds the annotation filters offered to the user and applies the selected one to the annotation
 * handler as a search string. The list joins three parts in order: common filters delivered
 * through FilterLoaded, personal filters parsed from a '|'-delimited settings value, and filters
 * added through SetFilter. Selecting a filter stores its caption through the settings serializer.
 * When the common or personal part changes, UpdateSelectedFilter reselects the filter with that
 * caption, or falls back to the first filter. StartFilterListening passes this object to the
 * handler's filter loader and sets IsVisible from the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.SettingsEditors;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.TasksNext.TaskFilters;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Annotations.Filter;
using Welletec.Pilot.XpsRender.Annotations.Search;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Annotations.Filters
{
    public class AnnotationFiltersViewModel : PropertyChangedBase, IAnnotationFilters, ISupportSettingsSerialization
    {
        /// <summary>
        /// Filters added through SetFilter; they always come last in Filters and nothing here
        /// clears them.
        /// </summary>
        private readonly List<IAnnotationFilterItem> _otherFilters;
        private IAnnotationFilterItem _selectedFilter;
        private readonly List<IAnnotationFilterItem> _personalFilters;
        private readonly List<IAnnotationFilterItem> _commonFilters;
        private readonly IAnnotationHandlerBase _annotationHandler;
        private bool _isVisible;
        private readonly ICsvToDictionaryConverter _fromCsvConverter;
        private readonly SettingsItem _settingsItem;
        /// <summary>
        /// Caption of the last non-null selection. UpdateSelectedFilter reselects by it, and while
        /// it is set the SerializedFilterName setter ignores restored values.
        /// </summary>
        private string _selectedFilterCapture;

        public AnnotationFiltersViewModel(IAnnotationHandlerBase annotationHandler, IDialogService dialogService,
            IContextWrapper contextWrapper, IFilterSettings filterSettings, IFilterEditorFactory filterEditorFactory)
        {
            _annotationHandler = annotationHandler;
            // Each personal filter is one row of caption and search string separated by '|'.
            _fromCsvConverter = new CsvToDictionaryConverter().WithColumnDelimiter('|');
            _commonFilters = new List<IAnnotationFilterItem>();
            _otherFilters = new List<IAnnotationFilterItem>();
            _personalFilters = new List<IAnnotationFilterItem>();
            SearchExpressionContext = new RemarksSearchExpressionContext();
            SearchExpressionFactory = new RemarksSearchExpressionFactory();

            EditPersonalFiltersCommand = new DelegateCommand(EditPersonalFilters)
                { Caption = Resources.EditPersonalFiltersCommandCaption };


            // The feature wraps the personal-filter editor; its settings item holds the raw text
            // that InvalidatePersonalFilters parses.
            var feature = filterEditorFactory.GetSettingsFeature(dialogService, contextWrapper);
            _settingsItem = filterSettings.GetPersonalSettingsItem(feature);

            // Personal filters are loaded here, so Filters holds them before any common filters
            // arrive.
            InvalidatePersonalFilters();
        }

        public void StartFilterListening()
        {
            IsVisible = _annotationHandler.GetFilterLoader(this);
        }

        public IEnumerable<IAnnotationFilterItem> Filters =>
            _commonFilters.Concat(_personalFilters).Concat(_otherFilters);

        public ICommand EditPersonalFiltersCommand { get; }

        public IAnnotationFilterItem SelectedFilter
        {
            get { return _selectedFilter; }
            set
            {
                // Reselecting the same instance neither saves again nor re-applies the filter
                // string.
                if (_selectedFilter == value)
                    return;
                _selectedFilter = value;
                // Only non-null selections are captured and saved, so clearing the selection keeps
                // the previous caption for later reselection.
                if (_selectedFilter != null)
                {
                    _selectedFilterCapture = _selectedFilter.Caption;
                    SettingsSerializer.Current.Save(this);
                }

                // A null selection sends an empty filter string to the handler.
                var filterString = _selectedFilter != null ? _selectedFilter.SearchString : string.Empty;
                _annotationHandler.SetAnnotationsFilter(filterString);
                NotifyOfPropertyChange(() => SelectedFilter);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public RemarksSearchExpressionContext SearchExpressionContext { get; }
        public ISearchExpressionFactory SearchExpressionFactory { get; }


        [SerializableSetting]
        public string SerializedFilterName
        {
            get
            {
                // The stored form is the personal-filter mark followed by the caption, whichever
                // list the filter came from; it is null when nothing is selected.
                if (SelectedFilter != null) return NextTaskFiltersViewModel.PersonalFilterMark + SelectedFilter.Caption;
                return null;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // Once a caption has been captured, restored values are ignored, so the current
                // choice wins over stored settings.
                if (_selectedFilterCapture != null)
                {
                    return;
                }

                // A value made of the mark and "Open" splits into an empty part and "Open". A
                // value without the mark, or with the mark twice, gives a different count and is
                // skipped.
                string[] personalFilterName = value.Split(new[]
                {
                    NextTaskFiltersViewModel.PersonalFilterMark
                }, StringSplitOptions.None);

                if (personalFilterName.Length == 2)
                {
                    // The caption is looked up in all three lists, not only in the personal ones.
                    var personalFilter = Filters.FirstOrDefault(x => x.Caption == personalFilterName[1]);
                    if (personalFilter != null)
                    {
                        SelectedFilter = personalFilter;
                    }
                }

            }
        }

        public void Search(string searchString)
        {
            _annotationHandler.SetAnnotationsFilter(searchString);
        }


        public void FilterLoaded(IEnumerable<IAnnotationFilterItem> filterItems)
        {
            // The common list is replaced as a whole; the current selection may no longer be in
            // it, so selection is redone afterwards.
            _commonFilters.Clear();
            foreach (var filterItem in filterItems)
                _commonFilters.Add(filterItem);
            NotifyOfPropertyChange(() => Filters);
            UpdateSelectedFilter();
        }

        public void SetFilter(IAnnotationFilterItem filter)
        {
            // Duplicates are judged by caption and search string, so repeated calls add a filter
            // once but still select the passed instance.
            if (_otherFilters.FirstOrDefault(x => x.Caption == filter.Caption && x.SearchString == filter.SearchString) == null)
                _otherFilters.Add(filter);
            SelectedFilter = filter;
            NotifyOfPropertyChange(() => Filters);
        }

        private void EditPersonalFilters()
        {
            // The settings value is read again after the editor returns, whatever happened in the
            // editor.
            _settingsItem.SettingsGroup.EditSettingsItem(_settingsItem);

            InvalidatePersonalFilters();
            UpdateSelectedFilter();
        }

        private void InvalidatePersonalFilters()
        {
            _personalFilters.Clear();
            // Rows become dictionary entries of caption and search string. For rows "Mine|a" and
            // "All|b", "Mine" becomes an AnnotationBorderFilterItem and "All" an
            // AnnotationCommonFilterItem.
            var dictionary = _fromCsvConverter.ParseCsvSync(_settingsItem.Value.Value);
            for (var i = 0; i < dictionary.Count; i++)
            {
                var item = dictionary.ElementAt(i);
                if (i == 0)
                {
                    _personalFilters.Add(new AnnotationBorderFilterItem
                    {
                        Caption = item.Key,
                        SearchString = item.Value
                    });
                }
                else
                {
                    _personalFilters.Add(new AnnotationCommonFilterItem
                    {
                        Caption = item.Key,
                        SearchString = item.Value
                    });
                }
            }

            NotifyOfPropertyChange(() => Filters);
        }

        private void UpdateSelectedFilter()
        {
            // Restore can pass a stored value to SerializedFilterName, which selects a filter only
            // while no caption has been captured.
            SettingsSerializer.Current.Restore(this);
            if (_selectedFilterCapture == null)
            {
                // With no captured caption the first filter is chosen. When all lists are empty
                // this is null, which clears the handler's filter.
                SelectedFilter = Filters.FirstOrDefault();
                return;
            }

            // The match is by caption only, so the first match in common, personal, then other
            // order wins.
            var selectedFilter = Filters.FirstOrDefault(x => x.Caption == _selectedFilterCapture);
            if (selectedFilter == null)
            {
                SelectedFilter = Filters.FirstOrDefault();
                return;
            }

            SelectedFilter = selectedFilter;

        }

        #region ISupportSettingsSerialization Members

        bool ISupportSettingsSerialization.Convert(ref object value, int version)
        {
            // Stored values are never converted between versions.
            return false;
        }

        /// <summary>
        /// Fixed name under which this object's settings are stored.
        /// </summary>
        string ISupportSettingsSerialization.UniqueName => "AnnotationFiltersViewModel";

        /// <summary>
        /// No default values are supplied.
        /// </summary>
        void ISupportSettingsSerialization.FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }
        #endregion
    }
}
