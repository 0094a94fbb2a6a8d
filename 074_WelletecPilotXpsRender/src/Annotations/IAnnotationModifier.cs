/*
 * Declares storage operations for annotations and their chat messages: saving, deleting and
 * copying annotations, saving a message, and deleting messages singly by Guid or all of one
 * annotation's at once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Annotations;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public interface IAnnotationModifier
    {
        void SaveToDb(IEnumerable<Annotation> annotations);

        void SaveMessage(DAnnotationMessage annotationMessage);

        void DeleteMessage(Guid messageGuid);

        void DeleteFromDb(Annotation annotation);

        void DeleteAllMessagesFromAnnotation(Annotation annotation);

        void CopyAnnotations(IEnumerable<Annotation> annotations);
    }
}
