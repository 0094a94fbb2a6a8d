/*
 * Adds a Closed event to the internal server command callback contract.
 */
using System;
using Welletec.Pilot.Server.Api.Contracts;
namespace Welletec.Pilot.Server
{
    internal interface IClosableServerCommandCallback : IServerCommandCallback
    {
        event EventHandler Closed;
    }
}
