/*
 * Checks whether a runtime package version is installed by reading version strings from the
 * registry through IRegistry. Each enum case looks in its own keys, and the method returns true
 * only when a matching version is found. Unknown values, missing keys and any exception all give
 * false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    internal class RequirementsChecker : IRequirementsChecker
    {
        private readonly IRegistry _registry;

        /// <summary>
        /// A mutable static field; callers obtain a checker through it, and it can be replaced.
        /// </summary>
        public static Func<IRequirementsChecker> RequirementsCheckerFactory = () => new RequirementsChecker(new Registry());

        public RequirementsChecker(IRegistry registry)
        {
            _registry = registry;
        }

        public bool Check(RedistributablePackageVersion redistributableVersion)
        {
            try
            {
                switch (redistributableVersion)
                {
                    case RedistributablePackageVersion.Vc2015To2019X64:
                        // Needs a version string starting with "14" that has at least three parts
                        // and a second part of at least 27; for example, "14.29.30133" passes,
                        // while "14.27" fails because it has only two parts.
                        var versionString1 = (string)_registry.GetValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\DevDiv\VC\Servicing\14.0\RuntimeMinimum", "Version");
                        if (versionString1 != null && versionString1.StartsWith("14"))
                        {
                            var versionNumbers = versionString1.Split('.');
                            if (versionNumbers.Length > 2 && int.Parse(versionNumbers[1]) >= 27)
                                return true;
                        }
                        break;
                    case RedistributablePackageVersion.Vc2017X64:
                        // The two keys are tried in order, and the first version string starting
                        // with "14" returns true.
                        var paths = new List<string>
                        {
                            @"Installer\Dependencies\,,amd64,14.0,bundle",
                            @"Installer\Dependencies\VC,redist.x64,amd64,14.16,bundle"
                        };
                        foreach (var path in paths)
                        {
                            var versionString2 = (string)_registry.GetValue(RegistryHive.ClassesRoot, path, "Version");
                            if (versionString2 != null && versionString2.StartsWith("14"))
                                return true;
                        }
                        break;
                    case RedistributablePackageVersion.Vc2015X64:
                        var versionString3 = (string)_registry.GetValue(RegistryHive.LocalMachine, @"SOFTWARE\Classes\Installer\Dependencies\{d992c12e-cab2-426f-bde3-fb8c53950b0d}", "Version");
                        if (versionString3 != null && versionString3.StartsWith("14"))
                            return true;
                        break;
                }

                return false;
            }
            catch (Exception)
            {
               return false;
            }
        }
    }
}
