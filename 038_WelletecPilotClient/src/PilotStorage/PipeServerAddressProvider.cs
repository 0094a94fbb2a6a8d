/*
 * Supplies named pipe addresses for shell requests. The private constructor fixes one pipe name
 * per instance, and the two static instances cover the info pipe and the command pipe.
 */
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Client.PilotStorage
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PipeServerAddressProvider : IPipeServerAddressProvider
    {
        private readonly string _pipeName;

        private PipeServerAddressProvider(string pipeName)
        {
            _pipeName = pipeName;
        }
        
        public static IPipeServerAddressProvider IconAddressProvider = new PipeServerAddressProvider("PilotInfoPipe");
        public static IPipeServerAddressProvider CommandsAddressProvider = new PipeServerAddressProvider("PilotCommandPipe");

        /// <summary>
        /// The address comes from combining the requested path with this instance's pipe name
        /// through ShellClientConstants.
        /// </summary>
        public string GetAddress(string path)
        {
            return ShellClientConstants.GetPilotPipeServerAddress(path, _pipeName);
        }
    }
}
