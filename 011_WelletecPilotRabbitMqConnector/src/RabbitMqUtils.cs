/*
 * Checks that a RabbitMQ broker accepts a connection with the given credentials, then closes that
 * connection.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.RabbitMqConnector
{
    public static class RabbitMqUtils
    {
        public static async Task ValidateRabbitMqConnectionAsync(string hostname, int port, string username, string password)
        {
            try
            {
                var factory = new ConnectionFactory
                {
                    UserName = username,
                    Password = password,
                    HostName = hostname,
                    Port = port
                };

                var connection = await factory.CreateConnectionAsync();
                // A connection that is created but not open raises the same exception type as an
                // unreachable broker.
                if (!connection.IsOpen)
                {
                    throw new PilotServerException("Failed to connect to RabbitMQ: connection is not open");
                }

                connection.Dispose();
            }
            catch (BrokerUnreachableException ex)
            {
                throw new PilotServerException("Failed to connect to RabbitMQ: " + ex.Message);
            }
        }
    }
}
