using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls.Windows;
using System;
using System.Collections.Generic;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;

namespace Welletec.Pilot.Client.Services.XpsMergerService
{
    /// <summary>
    /// Creates and controls the document merger tab.
    /// </summary>
    public interface IDocumentMergerService
    {
        /// <summary>
        /// Builds the tab content; titleChangeProvider lets the tab update its title.
        /// </summary>
        ITabContentVewModel CreateXpsMergerTab(ITitleChangeProvider titleChangeProvider, IContextWrapper context, IDialogService dialogService, IMultiSelectManager multiSelectManager);

        /// <summary>
        /// Gets the merger tab of a tab host.
        /// </summary>
        IDocumentMergerTab GetDocumentMergerTab(TabHostViewModel tabHostViewModel);

        /// <summary>
        /// Устанавливает TabsService для XpsMergerVM - те же действия, что и при создании модели сервисе
        /// </summary>
        /// <param name="tabHost">ViewModel окна, в котором размещается сервис</param>
        void SetTabsService(TabHostViewModel tabHost);

        /// <summary>
        /// Проверяет, активна ли вкладка XpsMerger
        /// </summary>
        bool IsActive();

        /// <summary>
        /// Добавляет документ, выбранный на рабочей области, в objectlist. Если окно неактивно - сперва вызывает TabsService.ShowDocumentMergerTab
        /// </summary>
        /// <param name="document">Документ, который необходимо добавить</param>
        /// <param name="completedCallback">Метод обратного вызова, в котором описаны дополнительные действия, связанные с добавлением документа</param>
        void AddDocument(DocumentInfo document, Action<bool> completedCallback);

        /// <summary>
        /// Добавление документов, выбранных на рабочей области, в ObjectListView
        /// Если laYOUT(окно) - неактивно, отображаем вкладку VkladkuTab.ShowXpsViewerTab
        /// In:Список выбранных документов.
        /// (для каждого выбранного документа нужно сделать AddDocument)
        /// </summary>
        void AddDocuments(IEnumerable<IObject> documents);
    }
}
