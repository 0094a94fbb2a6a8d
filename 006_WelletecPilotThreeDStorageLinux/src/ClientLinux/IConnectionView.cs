/*
 * Contract for the client window's connection view, which also carries the authorisation-request
 * members it inherits. The connection state can be read and written, while the status, server,
 * connection-error and license-error texts and the Error are write-only. Callers push these values
 * in and cannot read them back through this contract.
 */
using System;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.ConnectionDialog;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.Tools;
using Welletec.Pilot.ThreeDStorageLinux.Stubs;
using Newtonsoft.Json;
using ReactiveUI;

namespace Welletec.Pilot.ThreeDStorageLinux.ClientLinux
{
    internal interface IConnectionView: IAuthorisationRequest
    {
        ClientConnectionState ClientConnectionState { get; set; }
        string ConnectionStateText { set; }
        string ServerUrlText { set; }
        string ConnectionErrorText { set; }
        string LicenseErrorText { set; }

        void CheatedLicense();
        void CheckClientIsUpToDate();
        void ForceOfflineMode();
        Exception Error { set; }

        void HideUpdatePanel();
    }
}
