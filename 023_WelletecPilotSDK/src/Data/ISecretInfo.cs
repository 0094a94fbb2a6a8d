/*
 * Secret status of an object: the IsSecret flag, SecretParentId, the int SecretChangedBy and the
 * change timestamp.
 */
using System;

namespace Welletec.Pilot.SDK.Data
{
    public interface ISecretInfo
    {
        Guid SecretParentId { get; }
        int SecretChangedBy { get; }
        DateTime SecretChangedTimestamp { get; }
        bool IsSecret { get; }
    }
}
