/*
 * Holds a settings snapshot. It starts as DSettings.Empty with DataState Unknown, and Init swaps
 * in a source and marks it Loaded. The personal and common dictionaries are read straight through
 * from whichever source is current.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class PSettings : INotifyPropertyChanged, ISettings
    {
        private DataState _dataState;
        private INSettings _source = DSettings.Empty;

        #region ISettings

        public PSettings()
        {
            _dataState = DataState.Unknown;
        }

        public DataState DataState => _dataState;

        public IReadOnlyDictionary<int, INSettingsCollection> PersonalSettings => _source.PersonalSettings;

        public IReadOnlyDictionary<int, INSettingsCollection> CommonSettings => _source.CommonSettings;
        public INSettings Source => _source;

        #endregion

        public void Init(INSettings settings)
        {
            // Every call replaces the source, and no member sets the state back to Unknown.
            _source = settings;
            _dataState = DataState.Loaded;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
