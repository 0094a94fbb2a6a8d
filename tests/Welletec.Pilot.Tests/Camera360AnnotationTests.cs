/*
 * Serializes one XpsAnnotation with XpsAnnotationSerializers, then reads it back two ways. The
 * common AnnotationSerializer must see a list holding one container with the same id.
 * XpsAnnotationSerializers.Deserialize must return every field for a date after the annotation's
 * Version, and null for an earlier date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Camera360;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // 007 Camera360: a capture point's or remark's "annotation" attribute, written in the form the
    // client's XPS viewer reads and read back for a document version.
    public class Camera360AnnotationTests
    {
        [Fact]
        public void Annotation_round_trips_through_the_viewers_form_for_its_version_and_later_only()
        {
            var version = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            var annotation = new XpsAnnotation
            {
                AnnotationId = Guid.NewGuid(), Kind = "Photo360", Version = version,
                PageNumber = 2, PositionX = 12.5, PositionY = 40, Data = "<Point3D />"
            };

            var xml = XpsAnnotationSerializers.Serialize(annotation);

            using (var reader = new StringReader(xml))
            {
                // The common serializer returns an object that is cast to
                // List<AnnotationContainer>. The cast throws if the XML deserializes to anything
                // else.
                var containers = (List<AnnotationContainer>)Common.Annotations.AnnotationSerializers.AnnotationSerializer.Deserialize(reader);
                Assert.Equal(annotation.AnnotationId, Assert.Single(containers).AnnotationId);
            }

            // One hour after the version the annotation comes back whole. One hour before it,
            // Deserialize gives null.
            var read = XpsAnnotationSerializers.Deserialize(xml, version.AddHours(1));
            Assert.Equal((annotation.AnnotationId, "Photo360", version, 2, 12.5, 40.0, "<Point3D />"),
                (read.AnnotationId, read.Kind, read.Version, read.PageNumber, read.PositionX, read.PositionY, read.Data));
            Assert.Null(XpsAnnotationSerializers.Deserialize(xml, version.AddHours(-1)));
        }
    }
}
