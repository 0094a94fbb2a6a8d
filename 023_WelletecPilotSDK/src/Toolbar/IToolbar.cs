/*
 * Toolbar extension: builds the items for a context, then handles clicks on those items by name.
 */
namespace Welletec.Pilot.SDK.Toolbar
{
    public interface IToolbar<TToolbarContext>
    {
        void Build(IToolbarBuilder builder, TToolbarContext context);
        void OnToolbarItemClick(string itemName, TToolbarContext context);
    }
}
