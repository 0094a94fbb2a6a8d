/*
 * Each AcceptToken call returns a server token and whether another round is needed.
 */
namespace Welletec.Pilot.Server
{
    public interface IKerberosContext : ISecurityContext
    {
        void AcceptToken(byte[] clientToken, out byte[] serverToken, out bool continueNeeded);
    }
}
