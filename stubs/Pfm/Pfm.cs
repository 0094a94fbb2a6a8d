// Stand-in for the Pfm class of Pismo File Mount's .NET API (a Windows-only driver served by no
// registry): its install check, factories and pipe calls. No Pismo File Mount exists here, so
// InstallCheck answers "not installed" (the callers then throw PfmIsNotInstalledException, which
// they handle) and the factories and pipe calls fail with ErrorNotInstalled: nothing is mounted.
using System;

public static partial class Pfm
{
    // The answers of InstallCheck.
    private const int InstallCheckNotInstalled = 3;

    // The error the factories and pipe calls answer: the driver they would reach is not here.
    private const int ErrorNotInstalled = 4;

    // A FlushFile op's FileFlags() when the caller leaves the file flags as they are.
    public const int fileFlagsInvalid = 0xFF;

    public static int InstallCheck()
    {
        return InstallCheckNotInstalled;
    }

    public static int ApiFactory(out Api api)
    {
        api = null;
        return ErrorNotInstalled;
    }

    public static int MarshallerFactory(out Marshaller marshaller)
    {
        marshaller = null;
        return ErrorNotInstalled;
    }

    public static int SystemCreatePipe(out IntPtr read, out IntPtr write)
    {
        read = IntPtr.Zero;
        write = IntPtr.Zero;
        return ErrorNotInstalled;
    }

    public static void SystemCloseFd(IntPtr fd)
    {
    }
}

// The same calls with ref arguments, the form other callers use (C# 14 static extension members).
public static class PfmRefForms
{
    extension(Pfm)
    {
        public static int ApiFactory(ref Pfm.Api api) => Pfm.ApiFactory(out api);

        public static int MarshallerFactory(ref Pfm.Marshaller marshaller) => Pfm.MarshallerFactory(out marshaller);

        public static int SystemCreatePipe(ref IntPtr read, ref IntPtr write) => Pfm.SystemCreatePipe(out read, out write);
    }

    public static int MountCreate(this Pfm.Api api, Pfm.MountCreateParams mountCreateParams, ref Pfm.Mount mount) => api.MountCreate(mountCreateParams, out mount);
}
