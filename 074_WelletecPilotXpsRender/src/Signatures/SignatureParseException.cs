/*
 * Signals a failure to parse signature data, keeping the message and the exception that caused it.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.XpsRender.Signatures
{
	public class SignatureParseException : SignatureException
	{
		public SignatureParseException(string message, System.Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
