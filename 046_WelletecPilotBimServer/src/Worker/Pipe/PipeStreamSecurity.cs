using System.Security.Principal;
using System.Diagnostics;
using System;
using System.IO.Pipes;

namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    public class PipeStreamSecurity
    {
        public void CheckPermissions(string userName)
        {
            try
            {
                string currentUser = GetCurrentUserName();
                if (string.IsNullOrEmpty(currentUser))
                {
                    return;
                }

                using (NamedPipeClientStream stream = new NamedPipeClientStream(".", PipeName.PIPE_BIM_ADMIN_NAME,
                PipeDirection.InOut,
                PipeOptions.Asynchronous, TokenImpersonationLevel.Impersonation))
                {
                    StreamString streamString = new StreamString(stream);

                    stream.Connect(1000);

                    streamString.SendCommand(userName);

                    string answer = streamString.ReadAnswer();
#if DEBUG
                    Debug.WriteLine("ANSWER", answer);
#endif
                }
            }
            catch (Exception ex)
            {
                string message = "Exception in PipeStreamSecurity.CheckPermissions(). " + ex.Message;
                Debug.WriteLine(0, message);
                throw;
            }
        }

        private string GetCurrentUserName()
        {
            bool onWindows = OperatingSystem.IsWindows();

            if (onWindows)
            {
                try
                {
                    using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                    {
                        string str = identity.Name;

                        return str;
                    }
                }
                catch (Exception ex)
                {
                    string message = "Exception in GetCurrentUserName(). " + ex.Message;
                    throw ex;
                }
            }
            else
            {
                return Environment.UserName;
            }
        }
    }
}
