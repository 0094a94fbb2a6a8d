/*
 * AssignHotKeys registers keys with command ids in a collection, and OnHotKeyPressed receives a
 * command id with a context of type THotKeyContext.
 */
namespace Welletec.Pilot.SDK.HotKey
{
    public interface IHotKey<THotKeyContext>
    {
        void AssignHotKeys(IHotKeyCollection hotKeyCollection);
        void OnHotKeyPressed(string commandId, THotKeyContext context);
    }
}
