/*
 * Setters for a chat member change; each returns the builder so that calls can be chained.
 */
namespace Welletec.Pilot.DataModifier
{
    public interface IMemberChangeBuilder
    {
        IMemberChangeBuilder SetIsDeleted(bool isDeleted);
        IMemberChangeBuilder SetIsAdmin(bool isAdmin);
        IMemberChangeBuilder SetNotifications(bool isOn);
        IMemberChangeBuilder SetIsViewerOnly(bool isViewerOnly);
    }
}
