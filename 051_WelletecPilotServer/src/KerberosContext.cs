/*
 * Runs the server side of a Negotiate SSPI handshake and then checks the caller's identity. Each
 * client token is passed to AcceptToken, which returns the reply token and sets IsAccepted once
 * the status is OK. Impersonate then requires the authenticated remote Windows identity's SID to
 * match the user's stored SID, and throws access-denied otherwise. Dispose releases both the
 * context and its credential.
 */
using System.Security.Principal;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using NSspi.Contexts;
using NSspi.Credentials;

namespace Welletec.Pilot.Server
{
	internal class KerberosContext : ISecurityContext, System.IDisposable
	{
		private readonly ServerContext _context;
		private readonly ServerCurrentCredential _credential;

		public KerberosContext()
		{
			_credential = new ServerCurrentCredential("Negotiate");
			_context = new ServerContext(_credential, ContextAttrib.AcceptIntegrity
			                                          | ContextAttrib.Confidentiality
			                                          | ContextAttrib.SequenceDetect
			                                          | ContextAttrib.ReplayDetect
			                                          | ContextAttrib.MutualAuth
			                                          | ContextAttrib.Delegate, true);
		}

		public bool IsAccepted { get; private set; }

		public NSspi.SecurityStatus AcceptToken(byte[] clientToken, out byte[] serverToken)
		{
			var result = _context.AcceptToken(clientToken, out serverToken);
			// Any status other than OK sets IsAccepted to false, so a later failed call clears an
			// earlier success.
			IsAccepted = result == NSspi.SecurityStatus.OK;
			return result;
		}

		public void Impersonate(IAuthUser user)
		{
			var userSid = GetSid();
			if (userSid == null) throw new PilotSecurityAccessDeniedException("SSO failed. No SID provided.");
			// The comparison ignores case, so the same SID written in upper or lower case still
			// matches.
			if (!string.Equals(userSid, user.Sid, System.StringComparison.InvariantCultureIgnoreCase)) throw new PilotSecurityAccessDeniedException("SSO failed. SID mismatch.\nUser SID:" + user.Sid);
		}

		public Task AcceptBearerAsync(string bearerToken, IServerAdminManager manager)
		{
			// This context ignores bearer tokens and completes at once.
			return Task.CompletedTask;
		}

		private string GetSid()
		{
			var windowsIdentity = _context.GetRemoteIdentity() as WindowsIdentity;
			// Null when the remote identity is not a WindowsIdentity or has no user SID, which
			// Impersonate treats as failure.
			return windowsIdentity?.User?.Value;
		}

		public void Dispose()
		{
			_credential?.Dispose();
			_context?.Dispose();
		}
	}
}
