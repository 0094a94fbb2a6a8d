/*
 * Tests that applying a change (an old and a new snapshot of one object) to a stored object
 * carries over only what the change altered, and that the change rules refuse some edits. Each
 * test builds a base object with Stored(), clones it into diverging versions, and applies a
 * DChange to it. The last two tests drive the modifier through the Backend proxy. That proxy
 * answers GetObject with a fixed object and CurrentPerson with person 2, and returns null for
 * every other member.
 */
using System;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataModifier.NextTasks;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public class ChangeApplyTests
    {
        /// <summary>
        /// Gives every test its own object with a fresh id and a fixed UTC creation time. The other
        /// tests copy or compare that Created value.
        /// </summary>
        private static DObject Stored()
        {
            return new DObject { Id = Guid.NewGuid(), TypeId = 5, ParentId = DObject.RootId, CreatorId = 2, Created = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc) };
        }

        [Fact]
        public void Only_the_difference_is_applied_so_edits_made_meanwhile_survive()
        {
            // Three-way setup: old is the base, stored is what was saved meanwhile (c dropped, d
            // and another child added), and edited is an edit of old.
            var old = Stored();
            old.Attributes["a"] = 1;
            old.Attributes["b"] = 1;
            old.Attributes["c"] = 1;
            var stored = old.Clone();
            stored.Attributes.Remove("c");
            stored.Attributes["d"] = 9;
            var otherChild = new DChild { ObjectId = Guid.NewGuid(), TypeId = 6 };
            stored.Children.Add(otherChild);
            var edited = old.Clone();
            edited.Attributes["a"] = 2;
            edited.Attributes.Remove("b");
            edited.Attributes["c"] = 2;
            edited.Attributes["e"] = "new";
            var newChild = new DChild { ObjectId = Guid.NewGuid(), TypeId = 6 };
            edited.Children.Add(newChild);

            // The old→edited difference is: a changed, b removed, c changed, e added, newChild
            // added. Applied to stored, a becomes 2, b goes, e and newChild arrive, and stored's
            // own d and otherChild remain. Stored has no c, so the change to c does not bring it
            // back.
            var result = stored.ApplyTo(new DChange(old, edited));

            Assert.Equal(new[] { "a", "d", "e" }, result.Attributes.Keys.OrderBy(k => k));
            Assert.Equal(2L, result.Attributes["a"].IntValue);
            Assert.Equal(new[] { otherChild, newChild }, result.Children);
            // Stored still lacks e, so ApplyTo builds a separate result and leaves the object it
            // is called on untouched.
            Assert.False(stored.Attributes.ContainsKey("e"));
        }

        [Fact]
        public void Identity_and_a_set_creation_date_cannot_be_changed()
        {
            var old = Stored();
            var otherId = old.Clone();
            otherId.Id = Guid.NewGuid();
            var otherDate = old.Clone();
            otherDate.Created = otherDate.Created.AddDays(1);

            // Either a different Id or a moved Created between the change's two snapshots must
            // raise ArgumentException.
            Assert.Throws<ArgumentException>(() => old.ApplyTo(new DChange(old, otherId)));
            Assert.Throws<ArgumentException>(() => old.ApplyTo(new DChange(old, otherDate)));
        }

        [Fact]
        public void Removing_a_signed_file_is_refused()
        {
            var old = Stored();
            var file = new DFile { Name = "a.pdf", Body = new DFileBody { Id = Guid.NewGuid(), Size = 10 } };
            var request = new DSignatureRequest { Id = Guid.NewGuid(), PositionId = 3 };
            // One sign on the request is what makes the file count as signed.
            request.Signs.Add("signature");
            file.SignatureRequests.Add(request);
            old.ActualFileSnapshot.Created = old.Created;
            old.ActualFileSnapshot.AddFile(file, 2);
            var edited = old.Clone();
            // Clearing the edited snapshot's files drops the signed file, and the test expects the
            // change to throw for that.
            edited.ActualFileSnapshot.Files.Clear();

            Assert.Throws<PilotChangeException>(() => old.ApplyTo(new DChange(old, edited)));
        }

        [Fact]
        public void A_file_body_edited_under_the_same_id_is_written_to_the_result()
        {
            var old = Stored();
            var file = new DFile { Name = "a.pdf", Body = new DFileBody { Id = Guid.NewGuid(), Size = 10 } };
            old.ActualFileSnapshot.Created = old.Created;
            old.ActualFileSnapshot.AddFile(file, 2);
            var edited = old.Clone();
            // Only the size changes while the body keeps its id. The result still shows 20, so the
            // body's contents are compared, not only its id.
            edited.ActualFileSnapshot.Files[0].Body.Size = 20;

            var result = old.ApplyTo(new DChange(old, edited));

            Assert.Equal(20L, result.ActualFileSnapshot.Files.Single().Body.Size);
        }

        [Fact]
        public void History_is_replayed_from_its_creation_record_and_an_edit_without_a_base_gives_nothing()
        {
            var created = Stored();
            created.Attributes["name"] = "Draft";
            var renamed = created.Clone();
            renamed.Attributes["name"] = "Final";
            var rename = new DChange(created.Clone(), renamed);

            // The first entry has no Old, so it acts as the creation record and builds the object
            // from the null base. The rename is then applied on top of it.
            var replayed = Change.ApplyTo(null, new INChange[] { new DChange { New = created }, rename });

            Assert.Equal("Final", replayed.Attributes["name"].StrValue);
            // With no creation record, the rename has no base, and the replay gives null rather
            // than an object.
            Assert.Null(Change.ApplyTo(null, new INChange[] { rename }));
        }

        [Fact]
        public void A_stage_added_to_an_edited_workflow_is_ordered_after_its_stages()
        {
            var workflow = Stored();
            workflow.Children.Add(new DChild { ObjectId = Guid.NewGuid(), TypeId = 11 });
            workflow.Children.Add(new DChild { ObjectId = Guid.NewGuid(), TypeId = 11 });
            // The modifier reads the workflow only through this proxy, so the stored workflow with
            // its two type-11 children is what it sees.
            var backend = DispatchProxy.Create<IModifierBackend, Backend>();
            ((Backend)(object)backend).Stored = workflow;
            var modifier = new TaskModifierBase(backend);

            var stage = modifier.EditWorkflow(workflow.Id).AddStage(new MType { Id = 11, Name = "stage_common" });

            // Two existing stages of the same type lead to an order of 3 for the added stage.
            Assert.Equal(3L, modifier.Changes[stage.Id].New.Attributes["order"].IntValue);
        }

        [Fact]
        public void Markups_saved_without_a_position_update_keep_the_stored_versions()
        {
            var stored = Stored();
            // The stored markups hold a single version, numbered 1.
            stored.Attributes["markups"] = MarkupSerializer.Serialize(new MarkupCollection(new[] { new MarkupVersion(1, null) }));
            var builder = ObjectChangeBuilder.EditExisting(stored, DispatchProxy.Create<IModifierBackend, Backend>(), null);

            builder.SetMarkupAttribute(new DateTime(2, DateTimeKind.Utc), Array.Empty<Markup>(), stored, updatePosition: false);

            var saved = MarkupSerializer.Deserialize(((IChangeHost)builder).Change.New.Attributes["markups"].ArrayByteValue);
            // Without a position update the stored version 1 stays, and the save adds version 2
            // beside it.
            Assert.Equal(new[] { 1L, 2L }, saved.Versions.Select(v => v.Version));
        }

        public class Backend : DispatchProxy
        {
            public DObject Stored;

            /// <summary>
            /// Dispatches by member name only, so every GetObject call returns the same object
            /// whatever id it is given.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == nameof(IModifierBackend.GetObject) ? Stored
                : targetMethod.Name == nameof(IModifierBackend.CurrentPerson) ? new DPerson { Id = 2 } : null;
        }
    }
}
