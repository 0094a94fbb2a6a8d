/*
 * Exposes a single command that makes a version actual.
 */
using System.Windows.Input;
using Welletec.Pilot.Client.Controls;

namespace Welletec.Pilot.Client.Controls
{
    public interface IObjectVersionsManager
    {
        ICommand MakeActualCommand { get; }
    }
}
