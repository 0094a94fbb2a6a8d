/*
 * Contracts for an item shown in the browser and for a source of attribute names to ignore.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;

namespace Welletec.Pilot.BimViewer.Viewer.BrowserControl
{
    public interface IBrowserItem
    {
        /// <summary>
        /// Id, Date and TypeId are nullable, so callers must handle items that lack them.
        /// </summary>
        Guid? Id { get; }
        string Name { get; set; }

        DateTime? Date { get; }

        Welletec.Pilot.SDK.IDataObject Source { get; }
        string UserName { get; }
        bool Update(Welletec.Pilot.SDK.IDataObject dataObject);
        bool IsSelectedVM { get; }
        int? TypeId { get; }

        /// <summary>
        /// GetFileds and SetFields exchange the same List&lt;BrowserSettingItemBase&gt; type.
        /// </summary>
        List<BrowserSettingItemBase> GetFileds();
        void SetFields(List<BrowserSettingItemBase> fileds);
    }

    public interface IBrowserTypeSource
    {  
        HashSet<string> GetAttributesToIgnore();
    }
}
