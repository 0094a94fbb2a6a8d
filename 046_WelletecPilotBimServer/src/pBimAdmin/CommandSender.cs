using System;
using System.IO.Pipes;
using Welletec.Pilot.BimServer.Worker.Pipe;
using Newtonsoft.Json;

namespace Welletec.Pilot.BimServer.pBimAdmin
{
    class CommandSender
    {
        public static readonly string SERVER_CONNECTION_TIMEOUT = "Can not connect with Pilot-BIM-Server due to the timeout.";

        /// <summary>
        /// Timeout is in milliseconds, the same unit as the pipe Connect call.
        /// </summary>
        public void SendToServer(PipeCommand command, int timeOut = 1000)
        {
            // One connection a command, as the worker's pipe answers one command and then waits
            // for the next client; the command goes as JSON and the answer is printed.
            try
            {
                using (var pipe = new NamedPipeClientStream(".", PipeName.PIPE_BIM_ADMIN_NAME, PipeDirection.InOut, PipeOptions.Asynchronous))
                {
                    pipe.Connect(timeOut);
                    var stream = new StreamString(pipe);
                    stream.SendCommand(JsonConvert.SerializeObject(command));
                    Console.WriteLine(stream.ReadAnswer());
                }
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
