/*
 * Event data for an annotation store change, pairing the StoreContentAction that occurred with the
 * annotation container it affected.
 */
using System;
using Welletec.Pilot.DataClasses;
using System.Windows.Annotations.Storage;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public class BuilderContentChangedEventArgs : EventArgs
    {
        public BuilderContentChangedEventArgs(StoreContentAction action, AnnotationContainerWithAttributes annotation)
        {
            Action = action;
            Annotation = annotation;
        }

        public AnnotationContainerWithAttributes Annotation { get; }

        public StoreContentAction Action { get; }
    }
}
