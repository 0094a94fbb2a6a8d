/*
 * Annotation actions for a viewer. It holds lock and selection-mode flags and commands for
 * copying, deleting, showing, selecting and changing state. It also covers toolbar setup, access
 * refresh, creating and deleting markups and red-pencil annotations, and per-type style settings.
 */
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Welletec.Pilot.Common.SettingsSerialization.Serializable;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Annotations.InlineObjectCard;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationCommands
    {
        bool IsAnnotationsLocked { get; set; }
        bool IsSelectionModeEnabled { get; set; }

        ICommand CopyToActualVersionCommand { get; }
        ICommand DeleteAnnotationCommand { get; }
        ICommand ShowInActualVersionCommand { get; }
        ICommand SelectCommand { get; }
        ICommand SetNewStateCommand { get; }

        void Raise();
        void EnableAnnotations();
        void SetAnnotationsButtons(List<IToolbarButtonItemBuilder> toolbarButtons, ToolbarManager toolbarManager);
        void UpdateSelectionMode(IDocumentViewer documentViewer);
        void InvalidateAccess();
        /// <summary>
        /// The type id may be null.
        /// </summary>
        bool CanAddAnnotation(int? annotationTypeId);
        void SetNoMode();
        AnnotationContainer CreateNewMarkup(NewMarkupEventArgs args);
        /// <summary>
        /// The markup list argument defaults to null, so callers without a list can omit it.
        /// </summary>
        void DeleteMarkup(AnnotationContainerWithAttributes annotation, AnnotationContainer markup, AnnotationMarkupsListViewModel markupsList = null);
        void CreateRedPencilAnnotation(DocumentPageView documentPageView, AddedPathEventArgs addedPathEventArgs);
        /// <summary>
        /// Palette settings are kept per annotation type id.
        /// </summary>
        MarkupPaletteS GetSavedMarkupPalette(int typeId);
        /// <summary>
        /// Each Save method takes a single style value for one type id.
        /// </summary>
        void SaveFillColor(int typeId, System.Windows.Media.Color fillColor);
        void SaveBorderColor(int typeId, System.Windows.Media.Color borderColor);
        void SaveStrokeColor(int typeId, System.Windows.Media.Color strokeColor);
        void SaveStrokeThickness(int typeId, int strokeThickness);
        void SaveTextDecorationKind(int typeId, MarkupTextDecorationKind textDecorationKind);
    }
}
