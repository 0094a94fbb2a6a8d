using System;
using Welletec.Pilot.Common.Connection;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Client preferences for interface language, server connection, notifications and automatic
    /// import.
    /// </summary>
    public interface IApplicationSettings
    {
        String Language { get; set; }

        ConnectionParams ConnectionSettings { get; set; }

        bool ShowNotifications { get; set; }

        string AutoimportDirectory { get; set; }
    }
}
