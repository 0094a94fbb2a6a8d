/*
 * Data for a warning dialog: it holds the folder paths that could not be unmounted and supplies a
 * localised title through ITitleProvider.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.Client.Dialogs.ActionDialogs
{
    internal class UnableToUnmountDialog : ITitleProvider
    {
        private readonly IEnumerable<string> _ununmountableFoldersPaths;

        public UnableToUnmountDialog(IEnumerable<string> ununmountableFoldersPaths)
        {
            // A null path collection is rejected here, so Paths never returns null; an empty
            // collection is accepted. The collection is stored as given, without copying.
            if (ununmountableFoldersPaths == null)
            {
                throw new ArgumentNullException("ununmountableFoldersPaths");
            }

            _ununmountableFoldersPaths = ununmountableFoldersPaths;
        }

        public IEnumerable<string> Paths
        {
            get { return _ununmountableFoldersPaths; }
        }

        public string Title
        {
            get { return LocalizationResources.UnmountViolationWarningTitle; }
        }
    }
}
