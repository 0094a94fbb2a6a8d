/*
 * Persistence contract: saves a batch of annotations, deletes one by id through a supplied proxy,
 * and copies annotations, each paired with a bool flag.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IXpsRenderAnnotationModifier
    {
        void SaveToDb(IEnumerable<AnnotationContainerWithAttributes> annotations);
        void DeleteFromDb(Guid annotationId, IAnnotationProxy annotationProxy);
        /// <summary>
        /// versionUtc defaults to null, so callers may leave it out.
        /// </summary>
        void CopyAnnotations(IEnumerable<Tuple<AnnotationContainerWithAttributes, bool>> annotations, DateTime? versionUtc = null);
    }
}
