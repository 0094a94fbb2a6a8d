/*
 * Checks the access rules in ObjectSecurity and AccessUtils that decide from the person's flags,
 * the object's state and the change itself. Each test builds its person with Person and its object
 * with Obj, so positions and object states are set by single numbers. It then reads either an
 * AccessLevel mask or the boolean in Item1 of the tuple that the demand methods return. The
 * purged-object, recycle-bin and frozen-parent cases show which rule wins when a person's admin or
 * deleted flag points the other way.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // The server joins ObjectSecurity to its access provider; the rules below answer before the
    // provider is asked, so none is given.
    public class AccessRulesTests
    {
        /// <summary>
        /// Id, the only position and the only org unit all equal position, so one number ties a
        /// person to the position recorded on an object; the recycle-bin test relies on this with 7
        /// and 8.
        /// </summary>
        private static DPerson Person(int position, bool admin = false, bool deleted = false)
        {
            var person = new DPerson { Id = position, IsAdmin = admin, IsDeleted = deleted };
            person.Positions.Add(position);
            person.AllOrgUnits.Add(position);
            return person;
        }

        /// <summary>
        /// Every call makes a new Guid, so two Obj calls never give the same object; the given
        /// position is stored with the state, and it is the value the recycle-bin rule compares
        /// with the person's positions.
        /// </summary>
        private static DObject Obj(ObjectState state, int positionId = 0)
        {
            var obj = new DObject { Id = Guid.NewGuid(), TypeId = 5, ParentId = DObject.RootId };
            obj.StateInfo.SetState(state, 1, positionId);
            return obj;
        }

        [Fact]
        public async Task Admins_get_full_access_but_not_when_deleted_and_a_purged_object_is_open_to_all()
        {
            var security = new ObjectSecurity(null);

            Assert.Equal(AccessLevel.Full, await security.CalcAccessAsync(Obj(ObjectState.Alive), AccessSubject.ByPerson(Person(1, admin: true))));
            // IsDeleted outranks IsAdmin: the same admin, once flagged as deleted, drops from Full
            // to None.
            Assert.Equal(AccessLevel.None, await security.CalcAccessAsync(Obj(ObjectState.Alive), AccessSubject.ByPerson(Person(1, admin: true, deleted: true))));
            // A DeletedPermanently object gives Full even to a deleted non-admin person, so the
            // purged state is decided before the person's own flags are looked at.
            Assert.Equal(AccessLevel.Full, await security.CalcAccessAsync(Obj(ObjectState.DeletedPermanently), AccessSubject.ByPerson(Person(1, deleted: true))));
        }

        [Fact]
        public async Task Only_the_position_that_deleted_an_object_works_with_it_in_the_recycle_bin()
        {
            var security = new ObjectSecurity(null);
            var recycled = Obj(ObjectState.InRecycleBin, positionId: 7);

            var deleter = await security.CalcAccessAsync(recycled, AccessSubject.ByPerson(Person(7)));
            var other = await security.CalcAccessAsync(recycled, AccessSubject.ByPerson(Person(8)));

            // The deleter gets exactly these five flags combined, and any other flag of
            // AccessLevel is withheld; a person at another position gets nothing at all.
            Assert.Equal(AccessLevel.View | AccessLevel.Create | AccessLevel.EditAttributes | AccessLevel.EditFiles | AccessLevel.Delete, deleter);
            Assert.Equal(AccessLevel.None, other);
        }

        [Fact]
        public async Task Nothing_is_created_under_a_frozen_parent_even_by_an_admin()
        {
            var security = new ObjectSecurity(null);

            // The admin flag does not lift the frozen rule; the 5 matches the TypeId that Obj
            // gives every object.
            Assert.False(await security.DemandCreateAsync(Obj(ObjectState.Frozen), 5, AccessSubject.ByPerson(Person(1, admin: true))));
        }

        [Fact]
        public async Task A_change_to_an_object_the_server_does_not_hold_is_refused_but_a_creation_passes()
        {
            var security = new ObjectSecurity(null);
            var subject = AccessSubject.ByPerson(Person(3));
            var obj = Obj(ObjectState.Alive);

            // The first call passes null as the server's copy of an edited object and is refused;
            // the second is a DChange with only New set, which passes without any stored object.
            var edit = await security.DemandChangeAsync(null, new DChange(obj, obj.Clone()), subject, null, null);
            var creation = await security.DemandChangeAsync(null, new DChange { New = obj }, subject, null, null);

            Assert.False(edit.Item1);
            Assert.True(creation.Item1);
        }

        [Fact]
        public async Task Without_Share_no_grant_is_added_whether_its_type_list_is_missing_or_empty()
        {
            var security = new ObjectSecurity(new ContextAwareInheritableAccessStorage(new InMemoryInheritableAccessDataStorage()));
            var subject = AccessSubject.ByPerson(Person(3));
            var obj = Obj(ObjectState.Alive);
            // Position 3's own grant holds View and Edit but not Share, and this is what makes the
            // grant added below be refused in both passes.
            obj.Access.Add(new AccessRecord(3, 1, Guid.Empty, new Access(AccessLevel.View | AccessLevel.Edit, DateTime.MaxValue, AccessInheritance.None)));

            // Runs the same check with a null type list and with an empty one, so neither form
            // slips past the Share rule.
            foreach (var typeIds in new[] { null, new int[0] })
            {
                var changed = obj.Clone();
                changed.Access.Add(new AccessRecord(3, 3, Guid.Empty, new Access(AccessLevel.View, DateTime.MaxValue, AccessInheritance.None, AccessType.Allow, typeIds)));

                // The maps of pending changes and org units are empty, so the verdict comes down
                // to the rights in the stored access records.
                var result = await security.DemandChangeAsync(obj, new DChange(obj, changed), subject,
                    new Dictionary<Guid, INChange>(), new Dictionary<int, INOrganisationUnit>());

                Assert.False(result.Item1);
            }
        }

        [Fact]
        public async Task Top_secret_record_belongs_to_the_main_position_never_expires_and_covers_the_subtree()
        {
            var admin = Person(4, admin: true);
            var objId = Guid.NewGuid();

            // The admin's only position is 4 (see Person), so both OrgUnitId and
            // RecordOwnerPosition must come out as 4.
            var record = await AccessUtils.CalculateTopSecretAccessAsync(objId, Obj(ObjectState.Alive), new ObjectSecurity(null), admin);

            Assert.Equal(4, record.OrgUnitId);
            Assert.Equal(4, record.RecordOwnerPosition);
            Assert.Equal(AccessType.Allow, record.Access.Type);
            Assert.Equal(DateTime.MaxValue, record.Access.ValidThrough);
            Assert.Equal(AccessInheritance.InheritWholeSubtree, record.Access.Inheritance);
            // HasFlag with a combined mask is true only when all three flags are set, so a record
            // missing any one of them fails here.
            Assert.True(record.Access.AccessLevel.HasFlag(AccessLevel.View | AccessLevel.Create | AccessLevel.Edit));
        }

        [Fact]
        public void An_object_known_only_by_its_id_is_forbidden_and_the_root_never_is()
        {
            Assert.True(new DObject { Id = Guid.NewGuid() }.IsForbidden());
            Assert.False(new DObject { Id = DObject.RootId }.IsForbidden());
        }
    }
}
