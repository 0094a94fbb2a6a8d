/*
 * Gives connection details in two forms: a credentials object whose own method yields a string,
 * and a Uri returned directly.
 */
using System;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface ICredentialsProvider
    {
        IConnectionCredentials GetConnectionCredentials();
        Uri GetConnectionString();
    }
}
