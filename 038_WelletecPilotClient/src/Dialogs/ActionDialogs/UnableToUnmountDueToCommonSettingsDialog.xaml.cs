/*
 * Holds the folder paths that could not be unmounted, for a dialog titled with the product name; a
 * null list is rejected at construction.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.Client.Dialogs.ActionDialogs
{
    internal class UnableToUnmountDueToCommonSettingsDialog : ITitleProvider
    {
        public UnableToUnmountDueToCommonSettingsDialog(IEnumerable<string> ununmountableFoldersPaths)
        {
            Paths = ununmountableFoldersPaths ?? throw new ArgumentNullException(nameof(ununmountableFoldersPaths));
        }

        public IEnumerable<string> Paths { get; }

        public string Title => SpecialDirectoryProvider.ProductName; //не RU_ok
    }
}
