/*
 * Lets a listener expose the IContextThreadDispatcher associated with it.
 */
namespace Welletec.Pilot.Common
{
    public interface IDispatchingListener
    {
        IContextThreadDispatcher Dispatcher { get; }
    }
}
