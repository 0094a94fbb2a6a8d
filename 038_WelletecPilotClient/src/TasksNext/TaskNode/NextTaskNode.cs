using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext.TaskNode
{
    /// <summary>
    /// The node of a plain task (neither a workflow nor a stage). A stage shows or hides its
    /// completed and revoked tasks through it; once its sub-task nodes are loaded it has children
    /// only while one of them is shown.
    /// </summary>
    public class NextTaskNode : NextTaskTreeNode
    {
        public NextTaskNode(IObject source, IViewModelContext viewModelContext, INextTaskDetailsOwner taskDetailsManager,
            ITaskNodeFactory taskNodeFactory, IEnumerable<HorizontalIndent> horizontalIndents, ITaskFilterController filterController, bool enablePopupCommands)
            : base(source, viewModelContext, taskDetailsManager, taskNodeFactory, horizontalIndents, filterController, enablePopupCommands)
        {
        }

        public override bool HasChildren => Children.Count > 0 ? Children.Any(x => x.IsVisible) : base.HasChildren;

        public void ToggleTaskVisibility(bool isVisible)
        {
            IsVisible = isVisible;
        }

        public void InvalidateHasChildren()
        {
            NotifyOfPropertyChange(nameof(HasChildren));
        }
    }
}
