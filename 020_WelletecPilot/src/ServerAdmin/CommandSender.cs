/*
 * Sends one command over the named pipe per call and prints the reply or an error to the console;
 * every exception is caught and printed, so the caller always continues.
 */
using System;
using Welletec.Pilot.Pipes;

namespace Welletec.Pilot.ServerAdmin
{
    internal class CommandSender
    {
        public static readonly string SERVER_CONNECTION_TIMEOUT = "Can not connect with the Server due to the timeout.";

        /// <summary>
        /// timeOut goes only to PipeClient.Start; a TimeoutException from any step prints the fixed
        /// timeout message.
        /// </summary>
        public void SendToServer(PipeCommand command, int timeOut = 1000)
        {
            try
            {
                var client = new PipeClient("pilot_server_admin");
                client.Start(timeOut);
                Console.WriteLine(client.SendMessage(command));
                client.Stop();
            }
            catch (TimeoutException)
            {
                Console.WriteLine(SERVER_CONNECTION_TIMEOUT);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Error: [" + ex.Source + "] " + ex.Message);
            }
        }
    }
}
