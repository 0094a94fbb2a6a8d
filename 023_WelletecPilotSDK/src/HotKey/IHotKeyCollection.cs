using System.Windows.Input;

namespace Welletec.Pilot.SDK.HotKey
{
    public interface IHotKeyCollection
    {
        void Add(Key key, ModifierKeys modifierKeys, string commandId);
    }
}
