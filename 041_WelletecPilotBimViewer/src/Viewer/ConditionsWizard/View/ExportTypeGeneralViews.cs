/*
 * Types shared by the conditions export views: an enum of tab kinds and the tree node interface
 * for exportable items.
 */
using System;
using Welletec.Pilot.Theme.Controls;
using System.ComponentModel;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme;
using System.Windows.Media;
using res = Welletec.Pilot.BimViewer.Properties.Resources;
using Welletec.Pilot.SDK;
using IDataObject = Welletec.Pilot.SDK.IDataObject;
using Application = System.Windows.Application;
using Welletec.Pilot.BimIds;
using System.Windows.Controls;
using System.Windows;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker;
using ICommand = System.Windows.Input.ICommand;
using BimModelCheckerAnalyticSchemaFolder = Welletec.Pilot.BimViewer.Viewer.BimModelChecker.BimModelCheckerAnalyticSchemaFolder;
using System.Windows.Input;
using Welletec.Pilot.BimUtils.BimModelChecker;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.View
{
    /// <summary>
    /// ModelCheck is 0, so it is the default tab kind.
    /// </summary>
    public enum ExportTabType
    {
        ModelCheck,
        Collisions,
        SearchSet
    }

    public interface IExportConditionItem :  ITreeNode
    {  
        Guid Id { get; }

        string Name { get; }

        string Description { get; }

        ImageSource Icon { get; }

        /// <summary>
        /// The type is fully qualified, but it is the same SDK IDataObject that the file's alias
        /// names.
        /// </summary>
        Welletec.Pilot.SDK.IDataObject Source { get; }

        /// <summary>
        /// Takes one bool and applies that single status to all items, not per item.
        /// </summary>
        void ChangeSelectionStatusForAll(bool status);
    }
}
