// Stand-in for Pismo File Mount's API, mount and marshaller objects (Pfm.Api, Pfm.Mount,
// Pfm.Marshaller and their parameter classes; Windows only, served by no registry). The
// factories in Pfm.cs never hand one out, so a mount is never created here; a call that reaches
// one anyway fails like a missing driver.
using System;

public static partial class Pfm
{
    public class MountCreateParams
    {
        public string mountSourceName;
        public int mountFlags;
        public IntPtr toFormatterWrite;
        public IntPtr fromFormatterRead;
    }

    public class MarshallerServeParams
    {
        public string formatterName;
        public IntPtr toFormatterRead;
        public IntPtr fromFormatterWrite;
        public FormatterDispatch dispatch;
    }

    public sealed class Api : IDisposable
    {
        private Api()
        {
        }

        public int MountCreate(MountCreateParams mountCreateParams, out Mount mount)
        {
            mount = null;
            return ErrorNotInstalled;
        }

        public void Dispose()
        {
        }
    }

    public sealed class Mount : IDisposable
    {
        private Mount()
        {
        }

        public void GetChangeInstance()
        {
        }

        public string GetMountPoint()
        {
            return null;
        }

        public int Unmount(int flags)
        {
            return ErrorNotInstalled;
        }

        public void Dispose()
        {
        }
    }

    public sealed class Marshaller : IDisposable
    {
        private Marshaller()
        {
        }

        public void SetTrace(string traceChannelName)
        {
        }

        public void ServeDispatch(MarshallerServeParams serveParams)
        {
            throw new PlatformNotSupportedException("Pismo File Mount is not installed.");
        }

        public void Dispose()
        {
        }
    }
}
