/*
 * Declares commands on an annotation by its id: delete, attach a file, update from an
 * XpsAnnotation, show its object card.
 */
using Welletec.Pilot.SDK;
using System;

namespace Welletec.Pilot.Camera360
{
    public interface ICamera360PointCommands
    {
        void DeleteAnnotation(Guid annotationId);
        void AddFileToAnnotation(Guid annotationId);
        void UpdateAnnotation(XpsAnnotation annotation);
        bool ShowObjectCard(Guid annotationId);
    }
}
