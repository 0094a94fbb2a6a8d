/*
 * Pairs an extension identifier with its object change processor; the constructor sets both once,
 * and they are exposed through read-only properties.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Loader
{
    public class ExtensionObjectChangeProcessor : IExtensionObjectChangeProcessor
    {
        /// <summary>
        /// Arguments are stored exactly as passed, without validation.
        /// </summary>
        public ExtensionObjectChangeProcessor(Guid extensionId, IObjectChangeProcessor changeProcessor) 
        {
            ExtensionId = extensionId;
            ChangeProcessor = changeProcessor;
        }

        public Guid ExtensionId { get; }

        public IObjectChangeProcessor ChangeProcessor { get; }
    }
}
