using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Interface of builder director
    /// </summary>
    public interface IContextMenuDirector
    {
        /// <summary>
        /// Menu name
        /// </summary>
        string MenuName { get; }
        /// <summary>
        /// Method of constructor for building menu
        /// </summary>
        /// <param name="contextMenu">Menu context</param>
        /// <param name="target">Target framework element</param>
        void Construct(ContextMenuBuilder contextMenu, FrameworkElement target);
    }
}
