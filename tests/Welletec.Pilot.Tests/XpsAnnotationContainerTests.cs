/*
 * Tests the viewer's annotation container and its access rules. The container picks the attribute
 * that holds its markups, and a clone can be edited without touching the original. Placement
 * rights follow the user's edit right on that markups attribute. The client proxy builds user
 * marks from initials and allows editing when the user is among the authors.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Annotations;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // The viewer's annotation objects (074 AnnotationContainerWithAttributes): which attribute
    // holds the markups (placing them is editing it) and the copy a sticker edits.
    public class XpsAnnotationContainerTests
    {
        /// <summary>
        /// Gives the container one attribute under the given name and a single text note at X 10 on
        /// page 1, so each test varies only which attribute exists.
        /// </summary>
        private static AnnotationContainerWithAttributes Make(string attribute)
        {
            var attributes = new Dictionary<string, ObjectCardAttributeValue>
            {
                [attribute] = new ObjectCardAttributeValue(new DValue(), false, new List<Guid>())
            };
            var markup = new AnnotationContainer { Kind = "TextNote", PositionX = 10, PageNumber = 1 };
            return new AnnotationContainerWithAttributes(Guid.NewGuid(), 3, "A", attributes, new[] { markup }) { Title = "t" };
        }

        [Fact]
        public void Placement_attribute_is_markups_when_the_object_has_it_else_annotation()
        {
            Assert.Equal("markups", Make("markups").AnnotationAttrName);
            Assert.Equal("annotation", Make("annotation").AnnotationAttrName);
        }

        [Fact]
        public void Editing_the_clone_leaves_the_original_as_it_was()
        {
            var original = Make("markups");
            var copy = original.Clone();

            // The copy gets both a field changed on an existing markup and a change to its markup
            // list, so the checks below fail if either is shared with the original.
            copy.Markups[0].PositionX = 50;
            copy.UpdateMarkup(new AnnotationContainer { Kind = "RedPencil" });

            Assert.Equal(10, original.Markups[0].PositionX);
            Assert.Single(original.Markups);
            Assert.Equal(original.Id, copy.Id);
            Assert.Equal("t", copy.Title);
        }

        // A proxy that lets the user edit only the "markups" attribute of any object.
        private class MarkupsOnlyProxy : EmptyAnnotationProxy, IAnnotationProxy
        {
            /// <summary>
            /// The method is declared with new, not override. Because the class lists
            /// IAnnotationProxy again, it re-implements the interface, so calls made through the
            /// interface reach this method.
            /// </summary>
            public new bool CanUserEdit(string attributeName, Guid annotationObjId) => attributeName == "markups";
        }

        [Fact]
        public void Placement_follows_the_right_on_the_attribute_holding_the_markups()
        {
            var proxy = new MarkupsOnlyProxy();

            Assert.True(new AnnotationAccess(Make("markups"), proxy).CanEditPlacement());
            Assert.False(new AnnotationAccess(Make("annotation"), proxy).CanEditPlacement());
            // The right on the markups attribute does not carry over to editing the object as a
            // whole.
            Assert.False(new AnnotationAccess(Make("markups"), proxy).CanEditObject());
        }

        private class NamedProxy : BaseAnnotationProxy
        {
            public override string GetUserName() => "ivanov";
        }

        [Fact]
        public void Client_proxy_marks_users_by_initials_and_lets_authors_edit_older_annotations()
        {
            // There is one initial per word of the full name. The doubled space adds no empty
            // initial, and a blank name gives an empty mark.
            Assert.Equal("IIP", BaseAnnotationProxy.CalcUserMark("Ivanov  Ivan P."));
            Assert.Equal(string.Empty, BaseAnnotationProxy.CalcUserMark(" "));

            var proxy = new NamedProxy();
            // The user may edit when their name appears anywhere among the authors, not only in
            // first place.
            Assert.True(proxy.CanUserEdit(new System.Collections.ObjectModel.Collection<string> { "other", "ivanov" }));
            Assert.False(proxy.CanUserEdit(new System.Collections.ObjectModel.Collection<string> { "other" }));
        }
    }
}
