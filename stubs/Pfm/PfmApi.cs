// Stand-in for the older Pismo File Mount API objects (PfmApi, PfmMount, PfmMarshaller,
// PfmMountCreateParams; Windows only, served by no registry). PfmStatic's factories never hand
// one out, so a mount is never created here; a call that reaches one anyway fails like a missing
// driver.
using System;
using Microsoft.Win32.SafeHandles;

public class PfmMountCreateParams
{
    public string mountSourceName;
    public int mountFlags;
    public SafeFileHandle toFormatterWrite;
    public SafeFileHandle fromFormatterRead;

    // Resets the flags and pipe ends; the source name stays.
    public void Init()
    {
        mountFlags = 0;
        toFormatterWrite = null;
        fromFormatterRead = null;
    }
}

public sealed class PfmApi : IDisposable
{
    private PfmApi()
    {
    }

    public uint MountCreate(PfmMountCreateParams mountCreateParams, out PfmMount mount)
    {
        mount = null;
        return PfmError.failed;
    }

    public void Dispose()
    {
    }
}

public sealed class PfmMount : IDisposable
{
    private PfmMount()
    {
    }

    public void GetChangeInstance()
    {
    }

    public string GetMountPoint()
    {
        return null;
    }

    public void Unmount(int unmountFlags)
    {
    }

    public void Dispose()
    {
    }
}

public sealed class PfmMarshaller : IDisposable
{
    private PfmMarshaller()
    {
    }

    public void Serve(PfmFormatterOps formatterOps, int marshallerFlags, string formatterName, SafeFileHandle toFormatterRead, SafeFileHandle fromFormatterWrite)
    {
        throw new PlatformNotSupportedException("Pismo File Mount is not installed.");
    }

    public void Dispose()
    {
    }
}
