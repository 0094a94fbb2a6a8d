/*
 * Backs the create-database dialog by filling in the hooks of an inherited edit view model.
 * Changing the name refreshes the folder header, browsing asks a server-side folder picker for a
 * location, and submitting asks the server administrator to create the database.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    public class DatabaseCreateViewModel : DatabaseEditViewModelBase
    {
        public override string DatabaseLocationHeader => 
            string.Format(Properties.Resources.DatabaseFolderFormatString, DatabaseName);
        
        public override string Title => Properties.Resources.DatabaseCreateDialogTitle;

        public override bool NeedFillFileArchive => true;

        public DatabaseCreateViewModel(IServerAdministrator admin, IConnectionSettingsStore settings, IDialogService dialogService) 
            : base(admin, settings, dialogService)
        {}

        /// <summary>
        /// The header text embeds DatabaseName, so without this notification the bound header would
        /// keep showing the previous name.
        /// </summary>
        protected override void OnDatabaseNameChanged()
        {
            NotifyOfPropertyChange(nameof(DatabaseLocationHeader));
        }

        protected override void OnSubmit(List<FileArchiveRecord> fileArchives)
        {
            // First() throws if the list is empty; any records after the first are ignored.
            _serverAdministrator.CreateDatabase(DatabaseName, DatabaseLocation, fileArchives.First());
        }

        protected override string BrowseDatabaseLocationCore()
        {
            var initialDirectory = DatabaseLocation;
            var title = string.Format(Properties.Resources.BrowseFoldersOnFormatString, _connectionServerName);
            
            // "!= true" treats both false and null as a cancel, which returns null. Otherwise the
            // picker has written the chosen path back through the ref argument, and the selected
            // node is discarded.
            if (_dialogService.ShowServerFolderPickerDialog(_remoteFileSystem, title, Properties.Resources.BrowseFolders, false, ref initialDirectory, out FileSystemNode _) != true)
                return null;
            
            return initialDirectory;
        }
    }
}
