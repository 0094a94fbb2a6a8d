/*
 * Top of the task tree: it has no storage object or helpers, reports itself as root and always
 * claims children.
 */
namespace Welletec.Pilot.Client.TasksNext.TaskNode
{
    using Welletec.Pilot.Client.Common;

    internal class RootNextTaskTreeNode : NextTaskTreeNode
    {
        public override bool IsRoot => true;
        public override bool HasChildren => true;

        public RootNextTaskTreeNode(IViewModelContext viewModelContext) : base(null, viewModelContext, null, null, null, null, false)
        {
        }
    }
}
