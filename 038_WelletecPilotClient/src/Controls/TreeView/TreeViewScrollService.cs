using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.Controls.TreeView
{
    /// <summary>
    /// Служба для специального скроллинга в дереве
    /// </summary>
    /// <seealso cref="ITreeViewScrollService"/>
    /// <seealso cref="ScrollViewer"/>
    internal class TreeViewScrollService : ITreeViewScrollService, ITreeViewScrollTarget
    {
        private ITreeViewScrollTarget _target;
        private INodeViewModel _node;
        private bool _setFocus;

        /// <summary>
        /// Выполняет скроллинг для указанного типа вьюмодели
        /// </summary>
        /// <param name="node">Вьюмодель для скроллинга</param>
        public void SelectAndScrollToNode(INodeViewModel node, bool setFocus)
        {
            if (Target != null)
                Target.SelectAndScrollToNode(node, setFocus);
            else
            {
                _node = node;
                _setFocus = setFocus;
            }
        }

        /// <summary>
        /// Получает или задает цель для скролла
        /// </summary>
        public ITreeViewScrollTarget Target 
        { 
            get { return _target; }
            // Setting a target replays a pending request once; setting null keeps it for the next
            // target.
            set 
            { 
                _target = value;
                DelayedScroll();
            }
        }

        /// <summary>
        /// Выполняет отложенный скролл
        /// </summary>
        /// <remarks>
        /// Если присутствуют все необходимые условия для скроллинга - операция выполняется
        /// </remarks>
        private void DelayedScroll()
        {
            if (Target == null || _node == null)
                return;

            Target.SelectAndScrollToNode(_node, _setFocus);
            // The pending node is cleared so a later target change does not scroll again; the
            // stored focus flag is simply overwritten next time.
            _node = null;
        }
    }
}
