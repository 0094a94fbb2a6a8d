/*
 * Sends one request over a local named pipe and reads one reply. The public methods choose how the
 * request is written and how the reply is read. The private Request connects, writes, waits for
 * the server to drain the pipe, then reads. A failed connection yields the default response
 * instead of an exception.
 */
using System;
using System.IO;
using System.IO.Pipes;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.VirtualFileSystem.ShellServer;

namespace Welletec.Pilot.Client.PilotStorage
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ShellClient
    {
        /// <summary>
        /// Connect takes its timeout in milliseconds, so each attempt waits at most 10 ms.
        /// </summary>
        private const int CONNECT_TIMEOUT = 10;

        public static TResponse Request<TRequest, TResponse>(TRequest request, string address)
            where TRequest : class where TResponse : class
        {
            return Request<TRequest, TResponse>(
                request,
                (s, r) => s.SerializeAndWrite(r),
                s => s.ReadAndDeserialize<TResponse>(),
                address);
        }

        public static PilotStorageIcon RequestIcon(string path, string address)
        {
            var iconAsInt = Request(path,
                (s, p) => s.WriteString(p),
                s => s.ReadByteSafe(),
                address);
            // -1 becomes the default icon. A failed connection returns the int default 0, and
            // (PilotStorageIcon)(byte)0 is that same zero value, so both failures give the same
            // icon.
            if (iconAsInt == -1)
                return default(PilotStorageIcon);

            return (PilotStorageIcon) (byte) iconAsInt;
        }

        private static TResponse Request<TRequest, TResponse>(TRequest request, Action<PipeStream, TRequest> write, Func<PipeStream, TResponse> read, string address)
        {
            using (var ckc = new NamedPipeClientStream(".", address, PipeDirection.InOut))
            {
                try
                {
                    // One retry follows a timeout or IO error. If the retry also fails, or any
                    // other connect exception occurs, the outer catch returns default. Errors
                    // while writing or reading are not caught.
                    try
                    {
                        ckc.Connect(CONNECT_TIMEOUT);
                    }
                    catch (TimeoutException)
                    {
                        ckc.Connect(CONNECT_TIMEOUT);
                    }
                    catch (IOException)
                    {
                        ckc.Connect(CONNECT_TIMEOUT);
                    }
                }
                catch
                {
                    return default(TResponse);
                }

                write(ckc, request);
                // Waits until the server has read everything written before trying to read the
                // reply.
                ckc.WaitForPipeDrain();

                return read(ckc);
            }
        }
    }
}
