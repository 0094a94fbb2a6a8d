/*
 * Disposable contract around a WPF XmlStreamStore. Annotations are added, looked up either by an
 * Annotation or by a Guid, enumerated, and deleted one at a time or all together. Content-change
 * notification goes through a settable handler property, and SubscribeStore wires that
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationsStore : IDisposable
    {
        XmlStreamStore Instance { get; }
        EventHandler<StoreContentChangedEventArgs> AnnotationsStoreContentChanged { get; set; }
        Annotation GetAnnotation(Annotation annotation);
        Annotation GetAnnotation(Guid annotationId);
        IEnumerable<Annotation> GetAnnotations();
        void AddAnnotation(Annotation annotation);
        void DeleteAnnotation(Guid annotationId);
        void DeleteAnnotations();
        void SubscribeStore();
    }
}
