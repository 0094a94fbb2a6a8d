/*
 * Declares the read-write client settings: interface language, connection parameters,
 * notifications, autoimport folder, theme, message-sending key scheme, stamp display, printer
 * output and PDF printer name, cache-size checking, traffic compression and double-click opening.
 * An instance is reached through IApplicationSettingsProvider.Settings.
 */
using System;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.Client
{
    public interface IApplicationSettings
    {
        String Language { get; set; }

        ConnectionParams ConnectionSettings { get; set; }

        bool ShowNotifications { get; set; }

        string AutoimportDirectory { get; set; }

        ThemeNames Theme { get; set; }

        KeyGestureSchemeNames KeySchemeForSendMessage { get; set; }

        bool DisplayStampsByDefault { get; set; }

        /// <summary>
        /// The folder the client's XPS and PDF printers write to; empty means the common printer
        /// folder.
        /// </summary>
        string PrinterOutputFolder { get; set; }

        string PilotPdfPrinterName { get; set; }

        bool NeedCheckCacheSize { get; set; }

        int CacheMaxSize { get; set; }

        int CheckInterval { get; set; }

        DateTime LastDateCacheCheck { get; set; }

        bool CompressTraffic { get; set; }

        bool OpenDocumentInExternalSoftwareOnDblClick { get; set; }
    }
}
