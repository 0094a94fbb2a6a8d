namespace Welletec.Pilot.Client.Controls.ObjContextMenu
{
    /// <summary>
    /// The current person's subscription to the selected object nodes, as MenuItemsProvider.GetSubscriptionState
    /// reports it: None (subscribe), Subscribed (subscribed to every node: unsubscribe), Child (subscribed through
    /// a node's source only: unsubscribe shown disabled). The list toolbar reads the same states as Mixed and All.
    /// </summary>
    public enum SubscriptionState
    {
        None,
        Subscribed,
        Child,
        Mixed = Subscribed,
        All = Child
    }
}
