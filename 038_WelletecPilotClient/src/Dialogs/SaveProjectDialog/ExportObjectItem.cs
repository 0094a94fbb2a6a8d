/*
 * Copies the fields shown for an export object into a plain item with public fields; the
 * parameterless constructor leaves them all at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    public class ExportObjectItem
    {
        internal ExportObjectItem(IExportObject exportObject)
        {
            // FileNames is copied into a new list only when the source has one; otherwise it stays
            // null.
            if (exportObject.FileNames != null)
                FileNames = exportObject.FileNames.ToList();

            DisplayName = exportObject.DisplayName;
            Id = exportObject.Id;
            LocationPath = exportObject.LocationPath;
            IsFolder = exportObject.IsFolder;
        }

        public ExportObjectItem()
        {
        }

        public List<string> FileNames;
        public string DisplayName;
        public bool IsFolder;
        public Guid Id;
        public string LocationPath;
    }
}
