/*
 * Describes one node of an export tree: its storage object, names, location and index page paths,
 * file names, mutable parent and child links, and whether it is a folder and has been created.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces
{
    interface IExportObject
    {
        string LocationPath { get; }
        string IndexPagePath { get; }
        IList<string> FileNames { get; }
        IObject StorageItem { get; }
        string Name { get; set; }
        string DisplayName { get; }
        List<IExportObject> Children { get; set; }
        IExportObject Parent { get; set; }
        bool IsFolder { get; set; }
        Guid Id { get; }
        bool IsFolderCreated { get; }
    }
}
