/*
 * Builds element-book links for a storage item from the given items and popup commands, and
 * returns disposables for the caller to dispose later.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.ObjectCard.ElementBook;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Data
{
    public interface IElementBookUtils
    {
        IList<IDisposable> CreateElementBookLinks(IDataObject storageItem, IList<DelegateCommand<object>> popupCommands, IList<ElementBookLinkItem> items);
    }
}
