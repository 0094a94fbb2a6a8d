/*
 * Disposable updater that refreshes issue items for a set of IFC nodes.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Data
{
    public interface IIssueItemsUpdater : IDisposable
    {
        void UpdateIssues(IEnumerable<IfcNode> nodes);
    }
}
