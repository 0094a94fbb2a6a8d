/*
 * License details for a product id: expired, cheated and corrupted flags, the expiration date and
 * a maximum license count.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface ILicenseInfo
    {
        int ProductId { get; }
        bool IsExpired { get; }
        bool IsCheated { get; }
        bool IsCorrupted { get; }
        DateTime ExpirationDate { get; }
        int MaxLicensesCount { get; }
    }
}
