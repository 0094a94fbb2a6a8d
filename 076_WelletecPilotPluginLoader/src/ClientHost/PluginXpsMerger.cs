using System;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// Lets an add-in save the merged document; the save runs in the background and its completion
    /// is reported through the listener.
    /// </summary>
    public class PluginXpsMerger : IXpsMerger
    {
        private readonly IDocumentMergerTab _documentMergerTab;

        public PluginXpsMerger(IDocumentMergerTab documentMergerTab)
        {
            _documentMergerTab = documentMergerTab;
        }

        public void SaveMergedXps(string filepath, IXpsMergerSaveListener saveListener)
        {
#pragma warning disable CS4014
            // Deliberately not awaited, so this returns before the file is written.
            SaveMergedXpsAsync(filepath, saveListener);
#pragma warning restore CS4014
        }

        private async void SaveMergedXpsAsync(string filepath, IXpsMergerSaveListener saveListener)
        {
            // If saving throws, OnSaveCompleted is never called and the exception is raised on the
            // caller's synchronization context (the client's dispatcher shows it).
            await _documentMergerTab.SaveToAsync(filepath);
            saveListener.OnSaveCompleted(filepath);
        }

        public void Dispose()
        {
        }
    }
}
