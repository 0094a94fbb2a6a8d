/*
 * Menu item builder that also takes a version's creation date, creator and reason, each as text.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    public interface IVersionableMenuItemBuilder : IMenuItemBuilder
    {
        IVersionableMenuItemBuilder WithCreatedDate(string createdDate);
        IVersionableMenuItemBuilder WithCreator(string creator);
        IVersionableMenuItemBuilder WithReason(string reason);
    }
}
