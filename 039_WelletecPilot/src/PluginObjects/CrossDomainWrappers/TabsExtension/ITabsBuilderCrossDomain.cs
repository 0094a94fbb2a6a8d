namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers.TabsExtension
{
    using System;
    using System.AddIn.Contract;

    using Welletec.Pilot.SDK.Tabs;

    /// <summary>
    /// Builds tabs inside an element view, where each tab is keyed by a Guid passed to AddTab and
    /// RemoveTab.
    /// </summary>
    public interface ITabsBuilderCrossDomain : IDisposable
    {
        /// <summary>
        /// Получить все вкладки
        /// </summary>
        /// <returns>Вкладки</returns>
        ITab[] GetTabs();

        /// <summary>
        /// Добавить вкладку
        /// </summary>
        /// <param name="title">Заголовок</param>
        /// <param name="id">Идентификатор элемента</param>
        /// <param name="view">Представление</param>
        void AddTab(Guid id, string title, INativeHandleContract view);

        /// <summary>
        /// Удалить вкладку
        /// </summary>
        /// <param name="id">Идентификатор</param>
        void RemoveTab(Guid id);
    }
}
