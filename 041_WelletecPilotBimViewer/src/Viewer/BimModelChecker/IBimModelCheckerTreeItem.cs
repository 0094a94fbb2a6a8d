/*
 * Tree item with Name, Id and ParentId that is also IDisposable, so whoever removes an item is
 * expected to dispose it.
 */
using System;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public interface IBimModelCheckerTreeItem : ITreeNode, IDisposable
    {
        string Name { get; }
        Guid Id { get; }
        Guid ParentId { get; }
    }
}
