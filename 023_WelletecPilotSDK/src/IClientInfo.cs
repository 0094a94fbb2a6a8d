/*
 * Client kind, a settable auto-import directory and the connection Uri.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface IClientInfo
    {
        ClientType GetClientType();
        string AutoimportDirectory { get; set; }
        Uri ConnectionString { get; }
    }
}
