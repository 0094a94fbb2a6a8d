/*
 * Registers an AssemblyResolve handler that loads pfmclrapi from the x64 or x86 folder under the
 * application base directory, choosing the folder by process bitness.
 */
using System;
using System.IO;
using System.Reflection;

namespace Welletec.Pilot.Client.ProjectFiles
{
    public static class PfmResolver
    {
        public static void Hook()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CustomResolve;
        }

        private static Assembly CustomResolve(object sender, ResolveEventArgs args)
        {
            // Any other assembly, or a missing file, returns null, so normal resolution failure
            // proceeds.
            if (args.Name.StartsWith("pfmclrapi"))
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    Environment.Is64BitProcess ? "x64" : "x86", "pfmclrapi.dll");
                if (File.Exists(path))
                    return Assembly.LoadFile(path);
            }

            return null;
        }
    }
}
