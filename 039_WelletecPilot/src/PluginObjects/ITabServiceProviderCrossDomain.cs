namespace Welletec.Pilot.PluginObjects
{
    using System;
    using System.AddIn.Contract;
    using System.Collections.Generic;

    using Welletec.Pilot.SDK;

    /// <summary>
    /// Tab and card operations a plugin invokes across the domain boundary; views travel as
    /// INativeHandleContract, since WPF elements cannot cross the boundary directly.
    /// </summary>
    public interface ITabServiceProviderCrossDomain : IDisposable
    {
        /// <summary>
        /// Возвращает названия вкладок
        /// </summary>
        List<string> GetTabPageTitles();

        /// <summary>
        /// Возвращает название активной вкладки
        /// </summary>
        string GetActiveTabPageTitle();

        /// <summary>
        /// Возвращает ID активной вкладки
        /// </summary>
        Guid GetActiveTabPageId();

        /// <summary>
        /// Activate tab page by title.
        /// </summary>
        /// <param name="title">
        /// The title.
        /// </param>
        void ActivateTabPage(string title);

        /// <summary>
        /// Активировать вкладку по id.
        /// </summary>
        /// <param name="tabId">Id вкладки.</param>
        void ActivateTabPage(Guid tabId);

        /// <summary>
        /// Открыть вкладку
        /// </summary>
        /// <param name="tabType">Тип вкладки</param>
        void OpenStandardTab(StandardTabType tabType);

        /// <summary>
        /// Открывает новую вкладку.
        /// </summary>
        /// <param name="isInOtherPane">Признак: открыть в другой панели.</param>
        /// <returns>Название новой вкладки.</returns>
        string OpenNewTabPage(bool isInOtherPane = false);

        /// <summary>
        /// Open tab page. If a tab page already exists then it is activated.
        /// </summary>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <param name="view">
        /// The view.
        /// </param>
        /// <param name="isInOtherPane">Признак: открыть в другой панели.</param>
        Guid OpenTabPage(string title, INativeHandleContract view, bool isInOtherPane = false);

        /// <summary>
        /// Close a tab page.
        /// </summary>
        /// <param name="title">
        /// The title.
        /// </param>
        void CloseTabPage(string title);

        /// <summary>
        /// Update tab page content.
        /// </summary>
        /// <param name="oldTitle">
        /// The old title.
        /// </param>
        /// <param name="newTitle">
        /// The new title.
        /// </param>
        /// <param name="view">
        /// The view.
        /// </param>
        void UpdateTabPageContent(string oldTitle, string newTitle, INativeHandleContract view);

        /// <summary>
        /// Обновить содержимое вкладки.
        /// </summary>
        /// <param name="tabId">Id вкладки.</param>
        /// <param name="title">Заголовок.</param>
        /// <param name="view">Новое содержимое.</param>
        void UpdateTabPageContent(Guid tabId, string title, INativeHandleContract view);

        /// <summary>
        /// Update content of the active tab page.
        /// </summary>
        /// <param name="nativeHandle">
        /// The native view.
        /// </param>
        void UpdateActiveTabPageContent(INativeHandleContract nativeHandle);

        /// <summary>
        /// Update title of the active tab page.
        /// </summary>
        /// <param name="title">
        /// The title.
        /// </param>
        void UpdateActiveTabPageTitle(string title);

        /// <summary>
        /// Обновить заголовок вкладки.
        /// </summary>
        /// <param name="tabId">Id вкладки.</param>
        /// <param name="title">Заголовок.</param>
        void UpdateTabPageTitle(Guid tabId, string title);

        /// <summary>
        /// Показывает карточку для требуемого объекта. Если карточки нет, то ом создается и добавляется в отдельную вкладку.
        /// </summary>
        /// <param name="id">Идентификатор объекта, для которого открывается карточка.</param>
        void ShowElement(Guid id);

        /// <summary>
        /// Показывает карточку для требуемого объекта. Если карточки нет, то она создается и добавляется в отдельную вкладку.
        /// </summary>
        /// <param name="id">Идентификатор объекта, для которого открывается карточка.</param>
        void ShowElement(Guid id, bool openNewTab);

        /// <summary>
        /// Показывает карточку для требуемого объекта конкретной версии. Если карточки нет, то она создается и добавляется в отдельную вкладку.
        /// </summary>
        /// <param name="id">Идентификатор объекта, для которого открывается карточка.</param>
        /// <param name="version">Версия объекта.</param>
        void ShowElement(Guid id, DateTime version);

        /// <summary>
        /// Like the version overload above, with extra arguments handed to the card; they must
        /// cross the domain boundary.
        /// </summary>
        void ShowElement(Guid id, DateTime version, object[] args);
        
        /// <summary>
        /// Показывает карточку для требуемого объекта конкретной версии c переданными параметрами.
        /// Если карточки нет, то она создается и добавляется в отдельную вкладку.
        /// </summary>
        /// <param name="id">Идентификатор объекта, для которого открывается карточка.</param>
        /// <param name="version">Версия объекта.</param>
        /// <param name="parameters">Параметры, которые передаются в карточку</param>
        void ShowElement(Guid id, DateTime version, Dictionary<string, string> parameters);
    }
}
