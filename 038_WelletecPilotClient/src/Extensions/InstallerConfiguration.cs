/*
 * Extension methods that build plugin paths: a Plugins folder under the context's archive folder,
 * and inside it one subfolder named after each file id's default Guid string.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;
using Path = Pri.LongPath.Path;

namespace Welletec.Pilot.Client.Extensions
{
    public static class InstallerConfiguration
    {
        public static string GetPluginsFolder(this IContextWrapper context)
        {
            return Path.Combine(context.GetArchiveFolder(), "Plugins");
        }

        public static string GetPluginFolder(this IContextWrapper context, Guid fileId)
        {
            return Path.Combine(context.GetPluginsFolder(), fileId.ToString());
        }
    }
}
