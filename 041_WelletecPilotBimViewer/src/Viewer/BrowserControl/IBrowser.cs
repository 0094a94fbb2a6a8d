/*
 * Contracts for a browser's clipboard service and for its command host.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;

namespace Welletec.Pilot.BimViewer.Viewer.BrowserControl
{
    public interface IBrowserClipboardService
    {
        Task PasteItems(Welletec.Pilot.SDK.IDataObject parentDirectory);
        void AddItemToClipBoard(IEnumerable<IBrowserItem> items, bool isCut, Guid coordinationModelId);

        (Guid, int)[] GetItemsFromClipboard(out bool isCut, out Guid coordinationModelId);
        void GetLink(IBrowserItem item);
    }

    public interface IBrowserCommandSource
    {
        ICommand OpenSelectedItemCommand { get; }
        ICommand SaveChangesCommand { get; }
        void OnSelectedItemChanged();
        bool IsEditing { get; }
    }
}
