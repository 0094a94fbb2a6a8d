/*
 * Exposes a read-only list of annotation display parameters and a plain EventHandler event for
 * changes to that collection.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationsProvider
    {
        IReadOnlyList<AnnotationDisplayParam> AnnotationCollection { get;}
        event EventHandler AnnotationCollectionChanged;
    }
}
