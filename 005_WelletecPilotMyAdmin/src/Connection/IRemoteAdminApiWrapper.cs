/*
 * Exposes an IUpdateServerApi instance through a disposable wrapper.
 */
using System;
using Welletec.Pilot.MyAdmin.PilotUpdate;

namespace Welletec.Pilot.MyAdmin.Connection
{
    public interface IRemoteAdminApiWrapper : IDisposable
    {
        IUpdateServerApi UpdateServerApi { get; }
    }
}
