/*
 * View-model contract behind annotation display in the document viewer. It inherits filtering and
 * property-change notification, and it exposes the annotation manager, handler, chat manager,
 * filters, commands, document viewer and markups toolbar as properties. Selection, visibility,
 * edit-mode, reload, sort and drawing-mode operations are declared here, along with WPF commands
 * for the annotation list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.Common.States;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.XpsRender.Annotations.InlineObjectCard;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationViewModel : IFilteredViewModel, INotifyPropertyChanged
    {
        bool AnnotationsVisible { get; }
        bool IsAnnotationServiceStarted { get; }
        bool HasAnnotations { get; }
        /// <summary>
        /// The id is nullable and pairs with IsInAnnotationEditMode;
        /// ApplyChangedMarkupInAnnotationEditMode returns a bool that reports whether a markup
        /// change made in that mode was taken.
        /// </summary>
        Guid? EditModeAnnotationId { get; }
        bool IsInAnnotationEditMode { get; }
        bool ApplyChangedMarkupInAnnotationEditMode(AnnotationContainer markup);
        bool IsXpsViewerProxy { get; }
        bool CanShowInActual { get; }
        bool CanCopyToActual { get; }
        void OnRenderModeChanged();
        bool HasMarkupEditAccess(Guid annotationId);
        List<AnnotationDisplayParam> SelectedAnnotations { get; }
        event EventHandler OnAnnotationsEnabledFromDataGrid;
        IAnnotationProxy AnnotationProxy { get; }
        void SelectAnnotation(Guid annotationId);
        List<AnnotationContainerWithAttributes> GetAnnotations();
        void OnContextMenuOpening();
        void ShowAnnotations();
        void HideAnnotations();
        void ReloadAnnotations(DocumentContext context);
        IAnnotationChatManager AnnotationChatManager { get; }
        IAnnotationManager AnnotationManager { get; }
        IAnnotationFilters AnnotationFilters { get; }
        IAnnotationCommands AnnotationCommands { get; }
        IDocumentViewer DocumentViewer { get; }
        IAnnotationHandler AnnotationHandler { get; }
        IMarkupsToolbarHost MarkupsToolbarHost { get; }
        event EventHandler OnSelectedAnnotationChanged;

        /// <summary>
        /// Has the (object, EventArgs) shape of an event handler, so it can be subscribed directly
        /// to an event that raises AddedPathEventArgs.
        /// </summary>
        void RedPencilStrokeAdded(object o, AddedPathEventArgs eventArgs);
        void OnWindowsLocationChanged();
        void UnselectAllAnnotations();
        void UnselectAllMarkups();
        void SelectAnnotationById(Guid annotationId);
        void SelectMarkup(Guid annotationId, int markupId);
        void OnLeftMouseUp();
        void RaiseCommands();
        /// <summary>
        /// Receives the viewer, the annotation proxy and the document context in one call;
        /// ReloadAnnotations later takes only a new context.
        /// </summary>
        void Load(IDocumentViewer documentViewer, IAnnotationProxy annotationProxy, DocumentContext context);
        void UpdateAnnotations();
        void Clear();

        void SetLineEndings(LineEndingType lineEndings);
        void SetDrawingMode(GeometryKind drawingMode);


        /// <summary>
        /// The sort state is both readable and writable here, separately from SortCommand.
        /// </summary>
        SortStateS SortState { get; set; }
        /// <summary>
        /// These ICommand properties let WPF controls bind to sorting, link copying, sharing
        /// settings, editing, markup deletion and the two new-annotation actions, for a point or
        /// for text.
        /// </summary>
        System.Windows.Input.ICommand SortCommand { get; }
        System.Windows.Input.ICommand CopyLinkCommand { get; }
        System.Windows.Input.ICommand ShowSharingSettingsCommand { get; }
        System.Windows.Input.ICommand EditAnnotationCommand { get; }
        System.Windows.Input.ICommand DeleteMarkupCommand { get; }
        System.Windows.Input.ICommand NewAnnotationForPointCommand { get; }
        System.Windows.Input.ICommand NewAnnotationForTextCommand { get; }


        /// <summary>
        /// These per-annotation queries are keyed by Guid: the state info for the selected
        /// annotation, and two version checks that each return a bool.
        /// </summary>
        AnnotationStatesInfo GetAnnotationStatesInfo(Guid selectedAnnotationId);
        bool IsAnnotationActualForAnotherVersion(Guid annotationId);
        bool IsAnnotationNotExistInCurrentVersion(Guid annotationId);

        /// <summary>
        /// The menu builder is typed as object, so this signature names no builder type; the
        /// selected ids tell the implementer which annotations the menu entries apply to.
        /// </summary>
        void ExtendAnnotationsListContextMenu(object iContextMenuBuilder, IEnumerable<Guid> selectedAnnotationsIds);
        /// <summary>
        /// The bring-into-view step comes in as a delegate, so the implementer decides when, and
        /// whether, to run it.
        /// </summary>
        void PreventChangesLost(Action bringIntoView);
    }
}
