/*
 * Carries the folder paths that could not be unmounted because of their state. It exposes them
 * unchanged through Paths and takes the dialog title from the warning title resource.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.Client.Dialogs.ActionDialogs
{
    internal class UnableToUnmountDueToStateDialog : ITitleProvider
    {
        private readonly IEnumerable<string> _ununmountableFoldersPaths;

        public UnableToUnmountDueToStateDialog(IEnumerable<string> ununmountableFoldersPaths)
        {
            // A null list fails here rather than later, when the dialog enumerates Paths.
            if (ununmountableFoldersPaths == null)
                throw new ArgumentNullException(nameof(ununmountableFoldersPaths));

            _ununmountableFoldersPaths = ununmountableFoldersPaths;
        }

        public IEnumerable<string> Paths => _ununmountableFoldersPaths;

        public string Title => Resources.UnmountViolationWarningTitle; //не RU_ok
    }
}
