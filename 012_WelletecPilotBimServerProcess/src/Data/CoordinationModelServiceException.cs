/*
 * Defines the exception type for coordination model service errors; it only carries a message to
 * the base Exception.
 */
using System;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.BimServer.Process.Data
{
    public class CoordinationModelServiceException : Exception
    {
        public CoordinationModelServiceException(string message) : base(message)
        {
        }
    }
}
