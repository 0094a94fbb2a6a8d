/*
 * Declares what an annotation chat manager exposes: a selectable AnnotationChatModel and a list of
 * all models, lookup of a model by annotation Guid, initialisation from a sequence of annotations,
 * a read-only switch, and WPF views and chat controls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.XpsRender.Annotations.Chat
{
    public interface IAnnotationChatManager
    {
        AnnotationChatModel SelectedAnnotationChatModel { get; set; }
        void InitAnnotations(IEnumerable<AnnotationContainerWithAttributes> annotations);
        bool IsEnabled { get; }
        void SetIsReadOnly(bool isReadOnly);
        AnnotationChatModel GetModel(Guid annotationId);

        List<AnnotationChatModel> AnnotationsChatModels { get; }
        IAnnotationBuilder AnnotationBuilder { get; }

        IChatControlsProvider ChatControlsProvider { get; }
        FrameworkElement GetInitialAnnotationChatView(Guid initialAnnotationId);
    }
}
