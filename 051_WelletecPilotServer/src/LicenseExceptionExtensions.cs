/*
 * Maps licence-check exceptions onto server licence exception types that carry the specific
 * details, with a generic fallback for any other kind.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.JsonConverter;

namespace Welletec.Pilot.Server
{
    internal static class LicenseExceptionExtensions
    {
        public static ServerLicenseException ToServerLicenseException(this LicenseException exception)
        {
            // Checks run top to bottom and the first matching type decides the result; an overflow
            // keeps its type, maximum count and licence type.
            if (exception is OverflowLicenseCountException overflowLicenseCountException)
                return new OverflowCountServerLicenseException(
                    overflowLicenseCountException.Type,
                    overflowLicenseCountException.MaxLicenses,
                    overflowLicenseCountException.LicenseType);

            if (exception is OutOfDateLicenseException outOfDateLicenseException)
                return new OutOfDateServerLicenseException(outOfDateLicenseException.ExpirationDate);

            if (exception is CheatedLicenseException cheatedLicenseException)
                return new CheatedServerLicenseException(cheatedLicenseException.Message);

            // A test-signed licence is reported the same way as a cheated one, keeping only the
            // original message.
            if (exception is SignedByTestLicenseException signedByTestLicenseException)
                return new CheatedServerLicenseException(signedByTestLicenseException.Message);
                
            // Any other LicenseException keeps its message and is attached as the inner exception.
            return new ServerLicenseException(exception.Message, exception);
        }
    }
}
