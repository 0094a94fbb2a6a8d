/*
 * Contract for showing model versions and for toggling the version panel.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.ViewModel.BimObjectVersions
{
    public interface IVersionLoader 
    {
        /// <summary>
        /// revisionFrom may be null while revisionTo is required. modelPartContext is null when
        /// omitted.
        /// </summary>
        void ShowVersion(DateTime? revisionFrom, DateTime revisionTo, List<Guid> modelPartContext = null);
        void ShowVersionPanel();
        void HideVersionPanel();
        void OnVersionAdded(DateTime version);
    }
}
