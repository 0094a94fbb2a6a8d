/*
 * Creates the server end of the named pipe in duplex, byte mode with asynchronous I/O, 4096-byte
 * in and out buffers and the caller's instance limit. On Windows the pipe also gets an access list
 * that lets any user read and write, so the admin check in PipeServer is what restricts commands.
 */
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Welletec.Pilot.Pipes
{
    class ServerStreamFactory
    {
        public NamedPipeServerStream CreateStream(string pipeName, int maxNumberOfServerInstances)
        {
            // Pipe ACLs exist only on Windows; elsewhere the socket file's permissions apply.
            if (!System.OperatingSystem.IsWindows())
                return new NamedPipeServerStream(pipeName, PipeDirection.InOut, maxNumberOfServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous, PipeConsts.BufferSize, PipeConsts.BufferSize);
            return NamedPipeServerStreamAcl.Create(
                pipeName, PipeDirection.InOut, 
                maxNumberOfServerInstances, 
                PipeTransmissionMode.Byte, 
                PipeOptions.Asynchronous,
                PipeConsts.BufferSize, 
                PipeConsts.BufferSize, 
                CreatePipeSecurity());
        }

        private PipeSecurity CreatePipeSecurity()
        {
            var pipeSecurity = new PipeSecurity();
            // WorldSid is the Everyone group. SetAccessRule replaces any existing rule for that
            // identity, leaving this single allow rule.
            var pipeRule = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                PipeAccessRights.ReadWrite, AccessControlType.Allow);
            pipeSecurity.SetAccessRule(pipeRule);
            return pipeSecurity;
        }
    }
}
