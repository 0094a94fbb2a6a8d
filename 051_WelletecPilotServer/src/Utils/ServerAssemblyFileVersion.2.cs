/*
 * Exposes the executing assembly's product version, parsed from its file version info on first
 * access and cached by Lazy.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Welletec.Pilot.Server.Utils;

public static class ServerAssemblyFileVersion
{
    public static Version Current => LazyVersion.Value;

    private static readonly Lazy<Version> LazyVersion = new(() =>
            new Version(FileVersionInfo
                .GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion)
    );
}
