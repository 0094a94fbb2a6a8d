/*
 * Exposes settings through ISettings, starting NotLoaded with an empty source until Init supplies
 * the loaded one.
 */
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    public class PSettings : PropertyChangedBase, ISettings
    {
        private DataState _dataState;
        private INSettings _source = DSettings.Empty;

        public PSettings()
        {
            _dataState = DataState.NotLoaded;
        }
        public DataState DataState
        {
            get { return _dataState; }
        }

        /// <summary>
        /// Passes straight through to the current source, so reads before Init see the empty
        /// source's collections and reads after it see the new ones.
        /// </summary>
        public IReadOnlyDictionary<int, INSettingsCollection> PersonalSettings
        {
            get
            {
                return _source.PersonalSettings;
            }
        }

        public IReadOnlyDictionary<int, INSettingsCollection> CommonSettings
        {
            get
            {
                return _source.CommonSettings;
            }
        }

        public INSettings Source
        {
            get
            {
                return _source;
            }
        }

        //only for initialize properties with server data
        public void Init(INSettings settings)
        {
            // Init may be called again; each call replaces the source and leaves the state Loaded.
            _source = settings;
            _dataState = DataState.Loaded;
        }
    }
}
