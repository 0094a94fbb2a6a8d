namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// Keeps the selection of a tree of node view models; the org-structure pickers' selection
    /// managers derive from it.
    /// </summary>
    public interface INodeSelectionManager
    {
    }
}
