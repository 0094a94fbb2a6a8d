/*
 * Declares a single-method contract that hands an action to an implementer to run.
 */
namespace Welletec.Pilot.ClientCore
{
    public interface IContextThreadDispatcher
    {
        void BeginInvoke(System.Action action);
    }
}
