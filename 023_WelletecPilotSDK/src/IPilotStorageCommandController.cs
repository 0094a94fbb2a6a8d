/*
 * Checks and runs a storage command on any number of paths. Because of params, paths can be passed
 * one by one or as an array.
 */
namespace Welletec.Pilot.SDK
{
    public interface IPilotStorageCommandController
    {
        bool CanExecute(PilotStorageCommand command, params string[] paths);
        void Execute(PilotStorageCommand command, params string[] paths);
    }
}
