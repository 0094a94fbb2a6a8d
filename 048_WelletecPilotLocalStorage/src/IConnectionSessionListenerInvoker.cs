/*
 * Lets its holder raise the session-changed event that listeners subscribe to.
 */
namespace Welletec.Pilot.LocalStorage
{
    public interface IConnectionSessionListenerInvoker : IConnectionSessionListener
    {
        void RaiseConnectionSessionChanged();
    }
}
