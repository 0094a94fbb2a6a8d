namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// Exposes an identifier of any kind (a Guid for objects and tasks, a string for named items)
    /// used to find this node again in a list.
    /// </summary>
    public interface INavigationAwareNode<out T>
    {
        T NavigationId { get; }
    }
}
