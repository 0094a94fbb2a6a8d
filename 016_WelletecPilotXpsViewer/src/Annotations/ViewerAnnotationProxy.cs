/*
 * Serves annotations in the standalone viewer, where there is no server, no permissions and no
 * object cards. The user name comes from the settings. A missing name opens the settings dialog,
 * and a name that is still missing falls back to the Windows account name. Every edit check
 * returns true. Every card, state or metadata query returns null or zero, and the discussion
 * methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.XpsViewer.Annotations
{
    /// <summary>
    /// The viewer's user for annotations: the user name of the settings (asked through the settings
    /// dialog while none is set, else the system's), who may edit every annotation; the viewer has
    /// no annotation discussions to follow.
    /// </summary>
    internal class ViewerAnnotationProxy : IAnnotationProxy
    {
        private readonly IApplicationSettingsProvider _settingsProvider;
        private readonly IDialogService _dialogService;

        public ViewerAnnotationProxy(IApplicationSettingsProvider settingsProvider, IDialogService dialogService)
        {
            _settingsProvider = settingsProvider;
            _dialogService = dialogService;
        }

        public string GetUserName()
        {
            // The dialog opens on every call while the name is empty, so a user who keeps
            // cancelling is asked each time a name is needed.
            if (string.IsNullOrEmpty(_settingsProvider.Settings.UserName))
                _dialogService.ShowGeneralSettingsDialog();
            // Read again because the dialog may have stored a name in the settings.
            var userName = _settingsProvider.Settings.UserName;
            // An empty or cancelled entry falls back to the Windows account name, so the result is
            // never empty.
            return string.IsNullOrEmpty(userName) ? Environment.UserName : userName;
        }

        public string GetUserMark()
        {
            // The mark and the name are the same text, so a name prompt can also appear here.
            return GetUserName();
        }

        public Guid GetUserId()
        {
            // Every viewer user has the same empty id, so no id tells one author from another.
            return Guid.Empty;
        }

        /// <summary>
        /// The only state this class holds; nothing here reads it.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        public bool CanUserEdit(Collection<string> authors)
        {
            return true;
        }

        public bool CanUserEdit(string attributeName, Guid annotationObjId)
        {
            return true;
        }

        public bool CanUserEdit(int posId)
        {
            return true;
        }

        /// <summary>
        /// The viewer's annotations have no object card, no states and no metadata.
        /// </summary>
        public object GetObjectCard(Guid annotationId, int remarkTypeId, bool isInEditMode, bool showCreatedModifiedBy)
        {
            return null;
        }

        public bool ValidateAttributesBeforeSubmit(object iObjectCard)
        {
            return true;
        }

        public DateTime? CurrentBuilderVersion()
        {
            // No builder version applies, so callers get null.
            return null;
        }

        public bool ShowSaveConfirmationDialog()
        {
            // Returning false means the save confirmation is never shown here.
            return false;
        }

        public object GetAnnotationSearchStates()
        {
            return null;
        }

        public object GetStatesInfo(Guid annotationId)
        {
            return null;
        }

        public long GetMetadataVersion()
        {
            // Always zero, because the viewer has no metadata to version.
            return 0;
        }

        public bool CanUserEdit(Guid guid)
        {
            return true;
        }

        /// <summary>
        /// No discussions exist in the viewer, so subscribing and the history calls below have no
        /// effect.
        /// </summary>
        public void Subscribe(Guid annotationId, object listener)
        {
        }

        public void Unsubscribe(Guid annotationId, object listener)
        {
        }

        public void GetCorrespondenceAnnotationHistoryIds(Guid annotationId)
        {
        }

        public void SetReadedCorrespondenceHistoryForAnnotation(Guid annotationId, IEnumerable<Guid> messageIds)
        {
        }

        public void DeleteCorrespondenceHistoryForAnnotation(Guid annotationId)
        {
        }
    }
}
