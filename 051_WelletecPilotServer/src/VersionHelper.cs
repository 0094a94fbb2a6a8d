/*
 * Turns the running assembly file's ProductVersion into a Version; a non-numeric product version
 * makes the Version constructor throw.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Welletec.Pilot.Server
{
    public class VersionHelper
    {
        public static Version GetAssemblyVersion() =>
            new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);
    }
}
