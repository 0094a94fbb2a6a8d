namespace Welletec.Pilot.Client.TasksNext.TaskNode
{
    /// <summary>
    /// One step of a task node's indent in the list: a child node carries its parent's steps and
    /// one more. Two steps are equal when they are of the same kind, so equal indents compare
    /// equal and the node does not redraw them.
    /// </summary>
    public sealed class HorizontalIndent
    {
        public override bool Equals(object obj)
        {
            return obj is HorizontalIndent;
        }

        public override int GetHashCode()
        {
            return 0;
        }
    }
}
