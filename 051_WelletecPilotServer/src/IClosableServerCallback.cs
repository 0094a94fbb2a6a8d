/*
 * Adds a Closed event to the server callback contract.
 */
using System;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    public interface IClosableServerCallback : IServerCallback
    {
        event EventHandler Closed;
    }
}
