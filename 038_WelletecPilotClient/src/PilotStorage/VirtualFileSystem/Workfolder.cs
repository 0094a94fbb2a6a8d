/*
 * Works as a root folder whose mounted list comes from the repository's Workfolders setting and
 * whose name is a localized resource string. It hides itself while it has no children: the
 * constructor sets the invisible flag when the collection is empty after the base load, and each
 * AddProject clears the flag before adding. WorkfoldersProvider is a GUID-list setting bound to
 * the system work-folders key.
 */
using System;
using GuidListSettings = Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures.GuidListSettings;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.Queues;
using Welletec.Pilot.VirtualFileSystem.Settings;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK;
using Properties = Welletec.Pilot.Client.Properties;
using SystemSettingsKeys = Welletec.Pilot.Common.SystemSettingsKeys;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public class Workfolder : RootFolder
    {
        /// <summary>
        /// A fixed identifier that other code can use to refer to the work-folder root.
        /// </summary>
        public static readonly Guid Id = new Guid("b3569ff3-7f83-4218-890f-8bb57b879ebe");
        public Workfolder(IVDriveProjectionsRepository repository, IFileStorage fileStorage,
            IObjectsLoader objectsLoader, ICommitQueue commitQueue, IProjectItemStateChangedNotifier itemStateChangedNotifier, ILoadedWatchdog loadedWatchdog,
            ITempFileStorage tempFileStorage, IDownloadQueue downloadQueue, IStorageSettings settings, IContextThreadDispatcher storageDispatcher)
            : base(repository, repository.Workfolders, fileStorage, objectsLoader, commitQueue, itemStateChangedNotifier, loadedWatchdog, tempFileStorage, downloadQueue, settings, storageDispatcher)
        {
            // If the base constructor's load already added projects synchronously, the collection
            // is non-empty and the folder stays visible.
            if(_children.IsEmpty)
            {
                SetHideFlag(HideFlags.Invisible, true, NotificationMode.Notify);
            }
        }
        protected override void AddProject(INObject obj, NotificationTrigger trigger)
        {
            // The flag is cleared before the base adds the child, so the folder is visible when
            // the child's add notification goes out.
            SetHideFlag(HideFlags.Invisible, false, NotificationMode.Notify);
            base.AddProject(obj, trigger);
        }
        public override string GetDesiredName()
        {
            return Properties.Resources.Workfolder;
        }
    }
    
    class WorkfoldersProvider : GuidListSettings
    {
        public WorkfoldersProvider(ISettingsProvider settingsProvider) 
            : base(settingsProvider, SystemSettingsKeys.WorkfoldersList)
        {
        }
    }
}
