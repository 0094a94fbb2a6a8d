/*
 * Holds two shared XmlSerializer instances, one for Annotation and one for DAnnotationMessage.
 * Each is built once through XmlSerializer.FromTypes and reused by every caller.
 */
using Welletec.Pilot.XpsRender.Annotations.Chat;
using System.Windows.Annotations;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Annotations
{
    public static class AnnotationSerializers
    {
        public static readonly XmlSerializer AnnotationSerializer = XmlSerializer.FromTypes(new[] { typeof(Annotation) })[0];

        public static readonly XmlSerializer MessageSerializer = XmlSerializer.FromTypes(new[] { typeof(DAnnotationMessage) })[0];
    }
}
