/*
 * Reads and writes an integer priority through a getter and setter method.
 */
namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    public interface IPriorityProvider
    {
        int GetPriority();
        void SetPriority(int priority);
    }
}
