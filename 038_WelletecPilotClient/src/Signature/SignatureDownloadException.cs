using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Signature
{
	/// <summary>
	/// Exception raised when a signature file cannot be downloaded; it keeps the underlying cause
	/// as the inner exception.
	/// </summary>
	public class SignatureDownloadException : SignatureException
	{
		public SignatureDownloadException(string message, System.Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
