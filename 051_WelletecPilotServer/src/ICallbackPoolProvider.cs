/*
 * Exposes the regular and admin callback pools through one provider.
 */
namespace Welletec.Pilot.Server
{
    public interface ICallbackPoolProvider
    {
        ICallbackPool CallbackPool { get; }
        IAdminCallbackPool AdminCallbackPool { get; }
    }
}
