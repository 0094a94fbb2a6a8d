using System;
using System.AddIn.Contract;
using System.Collections.Generic;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    /// <summary>
    /// Интерфейс, доступный между доменом клиента и доменом плагина, 
    /// для предоставления сервиса создания контролов во вкладках
    /// </summary>
    public interface ITabServiceProviderCrossDomain
    {
        /// <summary>
        /// Tabs are identified by their title strings in every method of this interface.
        /// </summary>
        List<String> GetTabPageTitles();

        String GetActiveTabPageTitle();

        void ActivateTabPage(String title);

        /// <summary>
        /// Returns the title of the opened page, by which later calls refer to it.
        /// </summary>
        String OpenNewTabPage(bool isInOtherPane = false);

        /// <summary>
        /// The view arrives as a native handle contract so a control from the add-on's domain can
        /// be shown in the client.
        /// </summary>
        void OpenTabPage(String title, INativeHandleContract view, bool isInOtherPane = false);

        void CloseTabPage(String title);

        void UpdateTabPageContent(String oldTitle, String newTitle, INativeHandleContract view);
    }
}
