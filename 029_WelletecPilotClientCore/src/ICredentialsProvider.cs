/*
 * Gives the connection credentials, and the connection address as a Uri rather than as text.
 */
using System;

namespace Welletec.Pilot.ClientCore
{
    public interface ICredentialsProvider
    {
        IConnectionCredentials GetConnectionCredentials();
        Uri GetConnectionString();
    }
}
