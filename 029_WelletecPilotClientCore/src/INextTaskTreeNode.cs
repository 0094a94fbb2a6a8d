/*
 * A disposable tree node for a task object, with a title, selection and status flags, traversal
 * helpers and a fluent indent setter.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.ClientCore
{
    public interface INextTaskTreeNode : ITreeNode, IDisposable
    {
        IObject StorageItem { get; }
        string Title { get; }
        bool IsSelected { get; set; }
        bool IsRevoked { get; }
        bool IsCompleted { get; }
        void TraverseTaskTreeWithAction(Action<INextTaskTreeNode> action);
        /// <summary>
        /// Unlike the Action overload, this traversal takes a function that returns a bool for each
        /// node.
        /// </summary>
        void TraverseTaskTreeWithIfFunc(Func<INextTaskTreeNode, bool> func);
        /// <summary>
        /// Returns a node, so a call can be chained after setting the flag.
        /// </summary>
        INextTaskTreeNode WithVerticalIndent(bool flag);

        void InvalidateView();
    }
}
