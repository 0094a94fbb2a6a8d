/*
 * Preview model for compare mode: it toggles InCompare, reports whether it is loaded, raises an
 * exit event, and sets history from the displayed and selected objects or clears it.
 */
using System;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Compare
{
    public interface IComparablePreviewModel
    {
        bool InCompare { get; set; }

        bool IsLoaded { get; }

        event EventHandler ExitFromCompareEventHandler;

        void SetHistory(IObject currentDisplayedObject, IVersionableObjectNodeViewModel selectedObject);
        void ClearHistory();
    }
}
