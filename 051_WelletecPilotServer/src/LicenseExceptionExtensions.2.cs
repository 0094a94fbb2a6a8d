/*
 * Converts license exceptions from the licensing layer into their server-side counterparts,
 * carrying over the details each one holds.
 */
#nullable enable
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.JsonConverter;
using System;

namespace Welletec.Pilot.Server
{
    static class LicenseExceptionExtensions
    {
        public static ServerLicenseException ToServerLicenseException(this LicenseException exception)
        {
            switch (exception)
            {
                case OverflowLicenseCountException overflow:
                    return new OverflowCountServerLicenseException(overflow.Type, overflow.MaxLicenses, overflow.LicenseType);
                case OutOfDateLicenseException outOfDate:
                    return new OutOfDateServerLicenseException(outOfDate.ExpirationDate);
                case CheatedLicenseException cheated:
                    return new CheatedServerLicenseException(cheated.Message);
                // A test-signed license is reported the same way as a cheated one.
                case SignedByTestLicenseException testCert:
                    return new CheatedServerLicenseException(testCert.Message);
                // Any other license exception keeps its message and is attached as the inner
                // exception.
                default:
                    return new ServerLicenseException(exception.Message, exception);
            }
        }
    }
}
