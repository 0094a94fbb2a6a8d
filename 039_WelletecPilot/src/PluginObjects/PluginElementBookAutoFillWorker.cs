/*
 * Passes element book auto-fill requests to the wrapped worker and returns its Task unchanged,
 * exported through MEF as IElementBookAutoFillWorker. Unlike the other wrappers here, it does not
 * derive from MarshalByRefObject and does not override lease lifetime.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [Export(typeof(IElementBookAutoFillWorker))]
    public class PluginElementBookAutoFillWorker : IElementBookAutoFillWorker
    {
        private readonly IElementBookAutoFillWorker _elementBookAutoFillWorker;

        public PluginElementBookAutoFillWorker(IElementBookAutoFillWorker elementBookAutoFillWorker)
        {
            _elementBookAutoFillWorker = elementBookAutoFillWorker;
        }

        public Task<string[]> ComputeElementBookValueAsync(string configuration, Guid triggerObjectId)
        {
            return _elementBookAutoFillWorker.ComputeElementBookValueAsync(configuration, triggerObjectId);
        }
    }
}
