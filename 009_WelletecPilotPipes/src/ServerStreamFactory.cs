using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Welletec.Pilot.Pipes
{
    class ServerStreamFactory
    {
        public NamedPipeServerStream CreateStream(string pipeName, int maxNumberOfServerInstances)
        {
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
            var pipeRule = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                PipeAccessRights.ReadWrite, AccessControlType.Allow);
            pipeSecurity.SetAccessRule(pipeRule);
            return pipeSecurity;
        }
    }
}
