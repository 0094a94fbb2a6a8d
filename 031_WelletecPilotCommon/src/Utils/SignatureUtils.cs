/*
 * Creates a random GUID whose first four bytes are forced to 0xFF, so its string form always
 * begins with "ffffffff".
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common.Utils
{
    public static class SignatureUtils
    {
        public static Guid NewSpotId()
        {
            var guid = Guid.NewGuid();
            var rawBytes = guid.ToByteArray();

            rawBytes[0] = 0xFF;
            rawBytes[1] = 0xFF;
            rawBytes[2] = 0xFF;
            rawBytes[3] = 0xFF;

            return new Guid(rawBytes);
        }
    }
}
