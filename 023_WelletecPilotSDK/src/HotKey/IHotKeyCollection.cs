/*
 * Maps a WPF Key plus ModifierKeys to a command id string; the collection is disposable.
 */
using System.Windows.Input;

namespace Welletec.Pilot.SDK.HotKey
{
    public interface IHotKeyCollection : System.IDisposable
    {
        void Add(Key key, ModifierKeys modifierKeys, string commandId);
    }
}
