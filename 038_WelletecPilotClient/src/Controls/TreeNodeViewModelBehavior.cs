/*
 * Hides a tree node's expander when a child load is cancelled before any child arrived, or when
 * the notification timer ticks. Each instance is tied to one NodeViewModel and is built only
 * through the nested factory exposed as Factory.
 */
using System;
using System.Linq;
using System.Windows.Threading;

namespace Welletec.Pilot.Client.Controls
{
    internal class TreeNodeViewModelBehavior : INodeViewModelBehavior
    {
        public static readonly INodeViewModelBehaviorFactory Factory = new TreeNodeViewModelBehaviorFactory();
        private readonly NodeViewModel _node;

        private TreeNodeViewModelBehavior(NodeViewModel node)
        {
            _node = node;
        }

        public void OnCancelLoadChildren()
        {
            // The hide is delayed by 200 ms through RunAfter rather than applied at once.
            if (_node.IsLoading && !_node.Children.Any())
                //if the user canceled before receiving children, we hide the expander
                RunAfter(TimeSpan.FromMilliseconds(200), () => { _node.ShowChildren = false; });
        }

        public void OnNotificationMessageTimerTick()
        {
            _node.ShowChildren = false;
        }

        private void RunAfter(TimeSpan pause, Action action)
        {
            // The timer ticks on the dispatcher of the thread that creates it, and stopping it in
            // its first tick makes the action run once.
            var timer = new DispatcherTimer();
            timer.Interval = pause;
            timer.Tick += (sender, args) =>
            {
                action();
                timer.Stop();
            };
            timer.Start();
        }

        private class TreeNodeViewModelBehaviorFactory : INodeViewModelBehaviorFactory
        {
            public INodeViewModelBehavior Create(NodeViewModel node)
            {
                return new TreeNodeViewModelBehavior(node);
            }
        }
    }
}
