using System;
using Welletec.Pilot.Common.SettingsSerialization.Serializable;
using Welletec.Pilot.XpsRender.Annotations.InlineObjectCard;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// A markup to add to an annotation (AnnotationInlineObjectCardViewModel.CreateNewMarkup hands it
    /// to the annotation commands): the annotation being edited, the markup tool chosen, the markup
    /// palette saved for the annotation's type and the stroke drawn on the page (empty when the markup
    /// starts without one).
    /// </summary>
    public class NewMarkupEventArgs : EventArgs
    {
        public NewMarkupEventArgs(AnnotationContainerWithAttributes annotation, MarkupCommandType markupType,
            MarkupPaletteS palette, AddedPathEventArgs addedPath)
        {
            Annotation = annotation;
            MarkupType = markupType;
            Palette = palette;
            AddedPath = addedPath;
        }

        public AnnotationContainerWithAttributes Annotation { get; }

        public MarkupCommandType MarkupType { get; }

        public MarkupPaletteS Palette { get; }

        public AddedPathEventArgs AddedPath { get; }
    }
}
