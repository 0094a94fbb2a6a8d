/*
 * Runs a file through every IFileHandler registered with the extensions service and merges their
 * results. Each handler is invoked synchronously on the WPF application dispatcher. The aggregate
 * reports handled when at least one handler did, and it collects output files only from handlers
 * that returned true with a non-null list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using System.Windows.Threading;

namespace Welletec.Pilot.Client.Extensions
{
    internal class FileHandlerAggregator : IFileHandler
    {
        private readonly IExtensionsService _extensionService;

        internal FileHandlerAggregator(IExtensionsService extensionsService)
        {
            if (extensionsService == null)
            {
                throw new ArgumentNullException("extensionsService");
            }
            _extensionService = extensionsService;
        }

        public bool Handle(string inputFile, out List<string> aggregatedOutputFiles, FileHandlerSource source)
        {
            var fileHandlers = _extensionService.GetService<IFileHandler>();
            aggregatedOutputFiles = new List<string>();
            bool handled = false;

            foreach (var fh in fileHandlers)
            {
                List<string> outputFiles;
                // Every handler runs, even after one has handled the file, and outputs are
                // appended in the order the service returns the handlers.
                if (HandleSync(fh, inputFile, out outputFiles, source))
                {
                    handled = true;
                    if (outputFiles != null)
                    {
                        aggregatedOutputFiles.AddRange(outputFiles);
                    }
                }
            }

            return handled;
        }

        private bool HandleSync(IFileHandler fileHandler, string inputFile, out List<string> outputFiles, FileHandlerSource source)
        {
            bool handled = false;
            List<string> localOutputFiles = null;
            // An out parameter cannot be used inside a lambda, so locals capture the result and
            // are copied out after RunSync returns.
            Application.Current.Dispatcher.RunSync(() => handled = fileHandler.Handle(inputFile, out localOutputFiles, source), DispatcherPriority.Normal);
            outputFiles = localOutputFiles;
            return handled;
        }
    }
}
