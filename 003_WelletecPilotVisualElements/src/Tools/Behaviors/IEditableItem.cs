namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    /// <summary>
    /// An interface for element that can be edited.
    /// </summary>
    /// <see cref="Welletec.Pilot.VisualElements.Tools.Behaviors.ItemEditBehavior"/>
    public interface IEditableItem
    {
        /// <summary>
        /// Gets value which determins the posibility of editing.
        /// </summary>
        bool IsEditable { get; }
    }
}
