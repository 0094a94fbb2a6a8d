/*
 * Performs server-side Negotiate authentication through the NSspi wrapper over Windows SSPI. The
 * caller passes each client token to AcceptToken and sends the returned server token back,
 * repeating while continueNeeded is true; IsAccepted then shows whether the handshake succeeded.
 * Impersonate afterwards checks that the authenticated remote identity's SID matches the expected
 * user's SID.
 */
using Welletec.Pilot.DataClasses;
using NSspi.Contexts;
using NSspi.Credentials;
using System;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.WindowsOs
{
    public class KerberosContext : IKerberosContext
    {
        private readonly ServerCurrentCredential _credential;
        private readonly ServerContext _context;

        public KerberosContext()
        {
            const ContextAttrib attributes = ContextAttrib.Delegate
                                             | ContextAttrib.MutualAuth
                                             | ContextAttrib.ReplayDetect
                                             | ContextAttrib.SequenceDetect
                                             | ContextAttrib.Confidentiality
                                             | ContextAttrib.AcceptIntegrity;
            // Credential of the account the server process runs under, using the Negotiate
            // package.
            _credential = new ServerCurrentCredential("Negotiate");
            _context = new ServerContext(_credential, attributes, true);
        }

        public bool IsAccepted { get; private set; }

        public void Impersonate(IAuthUser user)
        {
            var sid = GetSid();
            // Throws instead of returning false; nothing here changes the thread's identity, the
            // method only compares SIDs.
            if (sid == null)
                throw new PilotSecurityAccessDeniedException("SSO failed. No SID provided.");
            // Case-insensitive, so SIDs differing only in letter case count as a match.
            if (!string.Equals(sid, user.Sid, StringComparison.InvariantCultureIgnoreCase))
                throw new PilotSecurityAccessDeniedException("SSO failed. SID mismatch.\nUser SID:" + user.Sid);
        }

        public Task AcceptBearerAsync(string bearerToken, IServerAdminManager manager)
        {
            // Completes at once without looking at the token or the manager.
            return Task.CompletedTask;
        }

        public void AcceptToken(byte[] clientToken, out byte[] serverToken, out bool continueNeeded)
        {
            var status = _context.AcceptToken(clientToken, out serverToken);
            // Any status other than OK or ContinueNeeded leaves both flags false.
            IsAccepted = status == NSspi.SecurityStatus.OK;
            continueNeeded = status == NSspi.SecurityStatus.ContinueNeeded;
        }

        private string GetSid()
        {
            // Null when the remote identity is not a WindowsIdentity or carries no user SID, which
            // Impersonate turns into an access-denied error.
            return _context.GetRemoteIdentity() is WindowsIdentity windowsIdentity ? windowsIdentity.User?.Value : null;
        }

        public void Dispose()
        {
            _credential?.Dispose();
            _context?.Dispose();
        }
    }
}
