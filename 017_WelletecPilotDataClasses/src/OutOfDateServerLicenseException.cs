using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// The server licence has expired. The message is the expiration date, which the client puts
    /// into its "licence ended" text.
    /// </summary>
    [Serializable]
    public class OutOfDateServerLicenseException : ServerLicenseException
    {
        public OutOfDateServerLicenseException(DateTime expirationDate)
            : base(expirationDate.ToString("d", CultureInfo.CurrentCulture))
        {
        }

        protected OutOfDateServerLicenseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
