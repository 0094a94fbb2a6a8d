/*
 * Reads the product version of the running server assembly's file once, on first access, and
 * returns that cached Version on every later call.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Welletec.Pilot.Server.Utils;

public static class ServerAssemblyFileVersion
{
    private static readonly Lazy<Version> LazyVersion = new(() =>
    {
        var assemly = Assembly.GetExecutingAssembly();
        var fileVersionInfo = FileVersionInfo.GetVersionInfo(assemly.Location);
        return new Version(fileVersionInfo.ProductVersion);
    });
    
    public static Version Current => LazyVersion.Value;
}
