/*
 * Exports the storage command controller to MEF and forwards both checking and running a storage
 * command over a set of paths to the wrapped controller.
 */
using Welletec.Pilot.SDK;
using System.ComponentModel.Composition;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(IPilotStorageCommandController))]
  public class PilotStorageCommandController : IPilotStorageCommandController
  {
    private readonly IPilotStorageCommandController _controller;

    public PilotStorageCommandController(IPilotStorageCommandController controller)
    {
      _controller = controller;
    }
    public bool CanExecute(PilotStorageCommand command, params string[] paths)
    {
      // The params array reaches the inner call as one array, so calling with no paths passes an
      // empty array.
      return _controller.CanExecute(command, paths);
    }

    public void Execute(PilotStorageCommand command, params string[] paths)
    {
      _controller.Execute(command, paths);
    }
  }
}
