/*
 * Forwards each SDK element-book auto-fill request to the client's attachment-to-task auto-fill
 * worker, which is injected once and held for every call, after turning the raw configuration
 * string into the two typed objects that worker expects.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;
using Welletec.Pilot.SDK;
using IElementBookAutoFillWorker = Welletec.Pilot.SDK.IElementBookAutoFillWorker;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// Хост для SDK-обёртки над автозаполнением реестра замечаний
    /// </summary>
    public class PluginElementBookAutoFillWorkerHost : IElementBookAutoFillWorker
    {
        private readonly IAttachmentToTaskAutoFillWorker _attachmentToTaskAutoFillWorker;

        public PluginElementBookAutoFillWorkerHost(IAttachmentToTaskAutoFillWorker attachmentToTaskAutoFillWorker)
        {
            _attachmentToTaskAutoFillWorker = attachmentToTaskAutoFillWorker;
        }

        public Task<string[]> ComputeElementBookValueAsync(string configuration, Guid triggerObjectId)
        {
            // The same configuration string is parsed twice, once as the book configuration and
            // once as its auto-fill settings. The worker's task is returned unchanged.
            return _attachmentToTaskAutoFillWorker.ComputeElementBookValueAsync(
                ElementBookConfiguration.Parse(configuration),
                ElementBookAutoFill.Parse(configuration),
                triggerObjectId);
        }
    }
}
