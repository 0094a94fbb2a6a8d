/*
 * Restores an object's file into the user folder and tells the user where it was written.
 */
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.RestoreService;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client
{
    class InvalidVersionRestorer : IInvalidVersionRestorer
    {
        private readonly ContextWrapper _contextWrapper;
        private readonly IUserFolderProvider _userFolderProvider;
        private readonly IDialogService _dialogService;
        private readonly IRestoreDialogService _restoreDialogService;

        public InvalidVersionRestorer(ContextWrapper contextWrapper,
             IUserFolderProvider userFolderProvider,
             IDialogService dialogService,
             IRestoreDialogService restoreDialogService)
        {
            _contextWrapper = contextWrapper;
            _userFolderProvider = userFolderProvider;
            _dialogService = dialogService;
            _restoreDialogService = restoreDialogService;
        }

        /// <summary>
        /// The whole restore is passed to OnUiThreadAsync as one action. It looks up the object's
        /// type from its TypeId, lets Restorer.Save copy the file, and notifies the user with the
        /// object's title and output path only when Save returns true. A failed save shows nothing.
        /// </summary>
        public void Restore(Core.NObject obj)
        {
            _dialogService.OnUiThreadAsync(() =>
            {
                var repository = _contextWrapper.GetRepository();
                var type = repository.GetType(obj.TypeId);
                string outputFilePath;
                var saved = Restorer.Save(obj, type, _contextWrapper.GetFileStorage(), _userFolderProvider.GetUserFolder(), out outputFilePath);
                if (saved)
                {
                    _restoreDialogService.NotifyOfRestoredObject(ObjectClassHelper.GetTitle(obj, type), outputFilePath);
                }
            });
        }
    }
}
