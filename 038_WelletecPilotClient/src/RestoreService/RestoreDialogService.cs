/*
 * Shows restore warnings one at a time: each notification is queued, and the head of the queue
 * stays on screen until its dialog closes, then the next one follows. Setting DoNotShowDialog
 * stops new notifications from being queued and keeps any further dialog from opening.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Controls;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.RestoreService
{
    internal class RestoreDialogService : PropertyChangedBase, IRestoreDialogService
    {
        private readonly IDialogService _dialogService;
        private readonly Queue<RestoreNotification> _notifications;

        private bool _doNotShowDialog;
        /// <summary>
        /// Prevents a second dialog from opening while one is visible.
        /// </summary>
        private bool _isDialogShown;

        public RestoreDialogService(IDialogService dialogService)
        {
            if (dialogService == null)
                throw new ArgumentNullException("dialogService");

            _notifications = new Queue<RestoreNotification>();

            _dialogService = dialogService;
        }

        /// <summary>
        /// The head of the queue, which is the notification being shown; null when the queue is
        /// empty.
        /// </summary>
        public RestoreNotification CurrentNotification => _notifications.Count > 0 ? _notifications.Peek() : null;

        public bool DoNotShowDialog
        {
            get { return _doNotShowDialog; }
            set
            {
                _doNotShowDialog = value;
                NotifyOfPropertyChange("DoNotShowDialog");
            }
        }

        public void NotifyOfRestoredObject(string objectName, string restorePath)
        {
            if (DoNotShowDialog)
                return;

            _notifications.Enqueue(new RestoreNotification(objectName, restorePath));
            // For example, two restores in a row show the first warning and leave the second
            // queued until the first one closes.
            ShowCurrentNotification();
        }

        private void ShowCurrentNotification()
        {
            if (DoNotShowDialog || CurrentNotification == null || _isDialogShown)
                return;

            // Only the object name goes into the message; this service is passed to the dialog
            // together with the close callback.
            _dialogService.ShowStandaloneWarning(string.Format(Resources.InvalidVersionMessageFormatString, CurrentNotification.ObjectName),
                                                 Resources.ReadingDataFromLocalCache, this, OnDialogClose);
            _isDialogShown = true;
        }

        private void OnDialogClose()
        {
            _isDialogShown = false;
            // Removes the notification that was just shown, which is still at the head of the
            // queue.
            _notifications.Dequeue();

            if (CurrentNotification != null)
                ShowCurrentNotification();
        }
    }

    internal class RestoreNotification : PropertyChangedBase
    {
        public RestoreNotification(string objectName, string restorePath)
        {
            ObjectName = objectName;
            RestorePath = restorePath;
        }

        public string ObjectName { get; private set; }
        public string RestorePath { get; private set; }
    }
}
