using Welletec.Pilot.Client;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.XpsMerger.ViewModels;
using Welletec.Pilot.Client.XpsMerger;
using Welletec.Pilot.Client.Services.XpsMergerService;
using System.Windows;
using System.Threading.Tasks;
using System.IO;

namespace Welletec.Pilot.EnterpriseFeatures.XpsMerger
{
    /// <summary>
    /// Saves the merged result of whatever merger tab is active when saving is requested.
    /// </summary>
    public class DocumentMergerTab : IDocumentMergerTab
    {
        private readonly TabHostViewModel _tabHostViewModel;

        public DocumentMergerTab(TabHostViewModel tabHostViewModel)
        {
            _tabHostViewModel = tabHostViewModel;
        }

        public async Task SaveToAsync(string filepath)
        {
            TabView tabView = _tabHostViewModel.GetActiveTab();
            var c = tabView.DataContext as TabViewModel;
            XpsMergerTabViewModel viewModel = c?.ContentViewModel as XpsMergerTabViewModel;
            // Does nothing if the active tab is not a merger tab.
            if (viewModel == null)
            {
                return;
            }

            // The merged document is first written to a temporary path and then copied over the
            // target, replacing any existing file, before the temporary file is removed.
            var tempPath = await viewModel.XpsMergerViewModel.EditViewModel.SaveTo();
            File.Copy(tempPath, filepath, true);
            File.Delete(tempPath);
        }
    }
}
