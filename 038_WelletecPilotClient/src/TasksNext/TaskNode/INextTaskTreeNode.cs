/*
 * Defines a node of the task tree that wraps a stored object and raises property-change notices.
 * It is IDisposable, so whoever creates a node should dispose it when done.
 */
using System;
using System.ComponentModel;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.TasksNext.TaskNode {
    public interface INextTaskTreeNode : ITreeNode, INotifyPropertyChanged, IDisposable {
        IObject StorageItem { get; }
        string Title { get; }
        bool IsSelected { get; set; }
        bool IsRevoked { get; }
        void TraverseTaskTreeWithAction(Action<INextTaskTreeNode> action);
        /// <summary>
        /// Returns an INextTaskTreeNode, so the call can be chained where the node is built.
        /// </summary>
        INextTaskTreeNode WithVerticalIndent(bool flag);
        void InvalidateView();
    }
}
