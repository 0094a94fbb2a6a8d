/*
 * Certificate details: issuer, subject, public key OID, and the start and end dates of validity.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface ICertificate
    {
        string Issuer { get; }
        string Subject { get; }
        string PublicKeyOid { get; }
        DateTime ValidFromDate { get; }
        DateTime ValidToDate { get; }
    }
}
