/*
 * Gives the disposable CommandsController a constant naming the server application.
 */
using System;

namespace Welletec.Pilot.BimServer.pBimAdmin
{
    partial class CommandsController: IDisposable
    {
        public const string SERVER_APP_NAME = @"Pilot-BIM-Server";
    }
}
