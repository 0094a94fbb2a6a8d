// Stand-in for the older .NET API of Pismo File Mount (PfmStatic and its constant classes; Windows
// only, served by no registry), which 038's ProjectFiles drive calls. No Pismo File Mount exists
// here: InstallCheck answers PfmInst.notInstalled (the caller then throws
// PfmIsNotInstalledException, which it handles) and the factories and the pipe call fail with
// PfmError.failed, so nothing is mounted. The numbers match the ones 073 and 038 spell out for the
// newer API; the mount-flag values are only handed back to this stand-in, which ignores them.
using Microsoft.Win32.SafeHandles;

public static class PfmStatic
{
    public static uint InstallCheck()
    {
        return PfmInst.notInstalled;
    }

    public static uint ApiFactory(out PfmApi api)
    {
        api = null;
        return PfmError.failed;
    }

    public static uint MarshallerFactory(out PfmMarshaller marshaller)
    {
        marshaller = null;
        return PfmError.failed;
    }

    public static uint Win32_CreatePipe(out SafeFileHandle read, out SafeFileHandle write)
    {
        read = null;
        write = null;
        return PfmError.failed;
    }
}

public static class PfmInst
{
    public const uint installed = 0;
    public const uint oldVersion = 2;
    public const uint notInstalled = 3;
}

public static class PfmError
{
    public const int ok = 0;
    public const int invalid = 4;
    public const int accessDenied = 5;
    public const int failed = 7;
    public const int notFound = 8;
    public const int parentNotFound = 9;
    public const int notEmpty = 13;
}

public static class PfmAccessLevel
{
    public const int delete_ = 4;
    public const int writeData = 5;
    public const int owner = 6;
}

public static class PfmFileType
{
    public const int none = 0;
    public const int file = 1;
    public const int folder = 2;
}

public static class PfmFileFlag
{
    public const int readOnly = 1;
    public const int hidden = 2;
    public const int invalid = 0xFF;
}

public static class PfmFlushFlag
{
    public const int open = 1;
}

public static class PfmTime
{
    public const long invalid = 0;
}

public static class PfmMountFlag
{
    public const int forceUnbuffered = 0x8;
    public const int unmountOnRelease = 0x80000;
}

public static class PfmUnmountFlag
{
    public const int background = 1;
}
