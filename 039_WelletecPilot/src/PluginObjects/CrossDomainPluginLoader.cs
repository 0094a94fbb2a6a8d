/*
 * Plugin loader that answers failed assembly loads itself: names containing
 * Welletec.Pilot.PluginObjects get this assembly's own file, and any other name is looked up as a
 * .dll in this assembly's folder.
 */
namespace Welletec.Pilot.PluginObjects
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Threading;

    public class CrossDomainPluginLoader : PluginLoaderBase
    {
        /// <summary>
        /// Hooked here so the handler is already live when LoadPlugin later composes the plugins.
        /// </summary>
        public CrossDomainPluginLoader()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // A substring match, so longer names containing this text are answered too; if the
            // file is missing, control falls through to the trace and null is returned.
            if (args.Name.Contains("Welletec.Pilot.PluginObjects"))
            {
                var thisDomainLocation = Assembly.GetExecutingAssembly().Location;
                if (File.Exists(thisDomainLocation))
                {
                    return Assembly.LoadFile(thisDomainLocation);
                }
            }
            else
            {
                var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (currentDirectory == null)
                {
                    // No folder can be taken from the location, so resolution gives up without
                    // tracing.
                    return null;
                }

                var path = Path.Combine(currentDirectory, args.Name.Split(',').FirstOrDefault() + ".dll");
                if (File.Exists(path))
                {
                    return Assembly.LoadFile(path);
                }
            }

            Trace.TraceError("Error assembly resolve [{0}]", args.Name);
            return null;
        }

        public override void Dispose()
        {
            // CurrentDispatcher belongs to the calling thread, so this shuts down that thread's
            // dispatcher before the base disposes the container.
            var dispatcher = Dispatcher.CurrentDispatcher;
            dispatcher.InvokeShutdown();
            base.Dispose();
        }
    }
}
