/*
 * Builds the WPF adorners that draw one annotation on a document page, choosing the kind of
 * adorner from the container's Kind string. Each adorner is added to the given adorner layer and
 * also collected into the returned array. Red pencil drawings may get a linked text-note adorner.
 * Markups get one adorner per matching markup on the page. Unknown kinds go to an optional SDK
 * handler.
 */
namespace Welletec.Pilot.XpsRender.Adorners
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using Annotations;
    using Common;
    using DataClasses;
    using Sdk;

    internal static class AdornerFactory
    {
        /// <summary>
        /// Returns null when there is no annotation, and an empty array when nothing could be
        /// built. Otherwise it returns every adorner it just added to the layer, so the caller
        /// holds the same instances the layer shows.
        /// </summary>
        public static Adorner[] Create(AnnotationContainer markupContainer, AnnotationContainerWithAttributes annotation,
            DocumentPageView pageView, AdornerLayer adornerLayer, IAnnotationAccess access, IAnnotationProxy annotationProxy,
            AnnotationsListContextMenuDirector contextMenuDecorator, int redPencilCount, AnnotationServiceHelper serviceHelper,
            ISdkRenderHandler sdkAnnotationHandler, bool populateAllMarkups, bool turboMode = false)
        {
            if (annotation == null)
            {
                return null;
            }

            var adorners = new List<Adorner>();

            // Kind is matched as an exact, case-sensitive string, so any other spelling falls
            // through to the SDK branch.
            switch (markupContainer.Kind)
            {
                case "RedPencil":
                    {
                        var pencilData = markupContainer.ReadData<PencilData>();
                        var geometry = pencilData.GetGeometry(markupContainer.GetPosition());
                        // A missing page view is replaced with a fresh DocumentPageView, so the
                        // pencil adorners always have an element to adorn.
                        if (pageView == null)
                        {
                            pageView = new DocumentPageView();
                        }

                        var existingAdorners = adornerLayer.GetAdorners(pageView);
                        AnnotationAdorner textAdorner = null;
                        // The text adorner is created before the pencil adorner because it is
                        // passed into the pencil adorner's constructor; when the note is hidden,
                        // null is passed instead.
                        if (pencilData.IsTextNoteVisible)
                        {
                            textAdorner = new AnnotationAdorner(pageView, markupContainer, annotation, contextMenuDecorator,
                            access, annotationProxy, isGraphicNote: true, serviceHelper: serviceHelper,
                            canMove: true, turboMode: turboMode);
                            adornerLayer.Add(textAdorner);
                            adorners.Add(textAdorner);
                        }

                        var redPencilAdorner = new RedPencilObjectAdorner(pageView, geometry, markupContainer, annotation, null, access, redPencilCount, contextMenuDecorator.CommandHelper, textAdorner)
                        {
                            Tag = 1
                        };

                        AdornerHelper.AddAdornerToLayer(adornerLayer, redPencilAdorner, 1);
                        adorners.Add(redPencilAdorner);
                        break;
                    }

                // A plain text note may be moved; a sticky note, below, may not. Neither is
                // attached to a drawing.
                case "TextNote":
                    {
                        var textAdorner = new AnnotationAdorner(pageView, markupContainer, annotation, contextMenuDecorator,
                            access, annotationProxy, isGraphicNote: false, serviceHelper: serviceHelper,
                            canMove: true, turboMode: turboMode);
                        adornerLayer.Add(textAdorner);
                        adorners.Add(textAdorner);
                        break;
                    }

                case "TextStickyNote":
                    {
                        var textAdorner = new AnnotationAdorner(pageView, markupContainer, annotation, contextMenuDecorator,
                            access, annotationProxy, isGraphicNote: false, serviceHelper: serviceHelper,
                            canMove: false, turboMode: turboMode);
                        adornerLayer.Add(textAdorner);
                        adorners.Add(textAdorner);
                        break;
                    }

                case "Markup":
                    {
                        // Only markups on this page view's page are used. If populateAllMarkups is
                        // false, the markup must also share the container's Id. For example, with
                        // two markups on page 3 and the flag off, only the one whose Id matches
                        // gets an adorner.
                        var markups = annotation.Markups
                            .Where(x => x.PageNumber == pageView.PageNumber && (populateAllMarkups || x.Id == markupContainer.Id))
                            .ToArray();

                        foreach (var markup in markups)
                        {
                            AnnotationAdorner markupAdorner = new AnnotationAdorner(pageView, markup, annotation, contextMenuDecorator, access, annotationProxy,
                                isGraphicNote: false, serviceHelper: serviceHelper, canMove: true, turboMode: turboMode);
                            adornerLayer.Add(markupAdorner);
                            adorners.Add(markupAdorner);
                        }

                        break;
                    }

                default:
                    {
                        // Without an SDK handler, an unknown kind yields an empty array rather
                        // than null.
                        if (sdkAnnotationHandler == null)
                        {
                            return adorners.ToArray();
                        }

                        // The handler may decline by returning null. In that case nothing is added
                        // and the array stays empty.
                        var sdkAdorner = sdkAnnotationHandler.GetAnnotationAdorner(pageView, annotation,
                            access.CanEditPlacement());
                        if (sdkAdorner != null)
                        {
                            adornerLayer.Add(sdkAdorner);
                            adorners.Add(sdkAdorner);
                        }

                        break;
                    }
            }

            return adorners.ToArray();
        }
    }
}
