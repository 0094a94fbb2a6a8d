/*
 * Drives MyAdmin's server administration against the running test server provided by
 * ServerTestBase. Each test makes an AdminContextOwner through Owner, connects it, and works
 * through its ServerAdministrator: listing or creating databases, opening one, and changing its
 * types, attributes, scripts, archives, state machines and settings. Most tests first create the
 * test database with CreateDatabaseWithPersonAsync, then find it by name in GetDatabaseList and
 * open it by name and id. The administrator calls are synchronous, so the tests wrap them in
 * Task.Run. Server notices are awaited through TaskCompletionSource objects raced against a
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin;
using Welletec.Pilot.MyAdmin.AttributeEditDialog;
using Welletec.Pilot.MyAdmin.Automation;
using Welletec.Pilot.MyAdmin.ServerSettings.AdminActionJournal;
using Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.UserStateMachines;
using Welletec.Pilot.Transport;
using Welletec.Pilot.VisualElements.Tools;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // MyAdmin's start: the admin context owner connects to the server as a server administrator
    // and its server administration lists and changes the server's databases.
    public class MyAdminJobTests : ServerTestBase
    {
        /// <summary>
        /// Builds an owner that signs in with the admin login and the given password; the owner is
        /// added to _toDispose with the test's other disposables.
        /// </summary>
        private AdminContextOwner Owner(string password)
        {
            var settings = new ConnectionParams { Server = _url, UserName = AdminLogin, Password = password.ConvertToSecureString() };
            var owner = new AdminContextOwner(new ConnectionSettingsStore(settings));
            _toDispose.Add(owner);
            return owner;
        }

        [Fact]
        public async Task Admin_context_connects_and_lists_the_created_database()
        {
            var owner = Owner(AdminPassword);
            await owner.ConnectAsync();
            var administrator = owner.Context.ServerAdministrator;
            // Continuations run asynchronously, so completing the task on the callback thread does
            // not run the rest of the test on that thread.
            var updated = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Subscribed before CreateDatabase so the notice cannot arrive unheard.
            administrator.UpdatedDatabases += (s, e) => updated.TrySetResult(true);

            await Task.Run(() => administrator.CreateDatabase(Database, Path.Combine(_folder, "Databases"), new[] { ArchiveFolder }));

            Assert.Contains(await Task.Run(() => administrator.GetDatabaseList()), d => d.Name == Database);
            // The server's notice of the new database comes back over the admin callback.
            Assert.Same(updated.Task, await Task.WhenAny(updated.Task, Task.Delay(10000)));
        }

        [Fact]
        public async Task Opened_database_lists_its_org_structure_and_keeps_a_changed_type()
        {
            var person = await CreateDatabaseWithPersonAsync();
            var owner = Owner(AdminPassword);
            await owner.ConnectAsync();
            var administrator = owner.Context.ServerAdministrator;
            var info = (await Task.Run(() => administrator.GetDatabaseList())).Single(d => d.Name == Database);

            // The database is opened by both the name and the id that the list returned.
            var database = await Task.Run(() => administrator.OpenDatabase(info.Name, info.Id));

            var root = await Task.Run(() => database.GetOrganisationUnit(DOrganisationUnit.ROOT_ID));
            // Each child id of the root is resolved to its unit to compare titles.
            Assert.Contains("Design", root.Children.Select(id => database.GetOrganisationUnit(id).Title));
            Assert.Equal(PersonLogin, database.LoadPeople()[person.Id].Login);
            // A type changed in the opened database is written back with the database's metadata.
            var type = database.GetMetadata().Types.First(t => t.Id > 0);
            type.Title = "Renamed by admin";
            database.UpdateType(type);
            // GetMetadata is read again, so the title checked is the one written by UpdateType.
            Assert.Equal("Renamed by admin", database.GetMetadata().Types.Single(t => t.Id == type.Id).Title);
            database.UpdateCounter(new DCounter("admin-counter") { Value = 7 });
            // The counter round trip is checked the same way, through GetCounters.
            Assert.Equal(7, database.GetCounters().Single(c => c.Name == "admin-counter").Value);
        }

        [Fact]
        public async Task Automation_scripts_of_an_opened_database_are_created_renamed_paused_and_deleted()
        {
            await CreateDatabaseWithPersonAsync();
            var owner = Owner(AdminPassword);
            await owner.ConnectAsync();
            var administrator = owner.Context.ServerAdministrator;
            var info = (await Task.Run(() => administrator.GetDatabaseList())).Single(d => d.Name == Database);
            var modifier = new AutomationModifier(await Task.Run(() => administrator.OpenDatabase(info.Name, info.Id)));

            // The created script object is not needed, so it is discarded.
            await Task.Run(() => modifier.Create("On change", out _).Apply());
            // Rename and pause are chained and sent by one Apply.
            await Task.Run(() => modifier.Modify("On change").Rename("On create").SetPaused(true).Apply());
            // The filter on "On " keeps other scripts in the database out of the Single check.
            var script = Assert.Single(modifier.GetCurrentScripts(), x => x.Name.StartsWith("On "));
            Assert.Equal("On create", script.Name);
            Assert.True(script.IsPaused);
            // A second script of a taken name is refused; an unknown script cannot be changed.
            Assert.Throws<InvalidOperationException>(() => modifier.Create("On create", out _).Apply());
            // After the rename no script is called "On change", so changing it throws.
            Assert.Throws<InvalidOperationException>(() => modifier.Modify("On change").SetPaused(false).Apply());

            // Delete takes effect without an Apply, as the next assertion shows.
            modifier.Delete("On create");
            Assert.DoesNotContain(modifier.GetCurrentScripts(), x => x.Name == "On create");
        }

        [Fact]
        public async Task New_attribute_is_added_to_a_type_at_its_place_and_a_taken_name_is_refused()
        {
            await CreateDatabaseWithPersonAsync();
            var owner = Owner(AdminPassword);
            await owner.ConnectAsync();
            var administrator = owner.Context.ServerAdministrator;
            var info = (await Task.Run(() => administrator.GetDatabaseList())).Single(d => d.Name == Database);
            var database = await Task.Run(() => administrator.OpenDatabase(info.Name, info.Id));
            // System types keep their attributes' places; a user type's attributes move.
            var type = database.GetMetadata().Types.First(t => t.Kind != TypeKind.System && t.Attributes.Count >= 1);
            var first = type.Attributes.OrderBy(a => a.DisplaySortOrder).First();
            var sort = first.DisplaySortOrder;

            // The last argument puts the new attribute at the display place of the type's first
            // attribute.
            var create = new AttributeCreateViewModel(database, null, type, null, sort);
            create.Attribute.Name = "admin_code";
            create.Attribute.Title = "Code";
            create.Configuration = "<Options />";
            // Accept writes the attribute and its configuration into the database's metadata.
            await Task.Run(() => create.Accept());

            var stored = database.GetMetadata().Types.Single(t => t.Id == type.Id).Attributes;
            var added = stored.Single(a => a.Name == "admin_code");
            Assert.Equal(sort, added.DisplaySortOrder);
            Assert.Equal("<Options />", added.Configuration);
            // The attribute that stood at that place moves down one.
            Assert.Equal(sort + 1, stored.Single(a => a.Name == first.Name).DisplaySortOrder);
            // Names are compared ignoring case; the type is not written.
            var again = new AttributeCreateViewModel(database, null, type, null);
            again.Attribute.Name = "ADMIN_CODE";
            Assert.ThrowsAny<Exception>(() => again.Accept());
            // Exactly one attribute still matches ignoring case, so the refused Accept wrote
            // nothing.
            Assert.Single(database.GetMetadata().Types.Single(t => t.Id == type.Id).Attributes, a => a.Name.Equals("admin_code", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void Org_structure_titles_sort_in_natural_order()
        {
            // The tree's siblings of one kind sort by title as people read numbers in them.
            var titles = new List<string> { "Unit 10", "unit 2", null, "Unit 02b", "Unit 1" };
            titles.Sort(NaturalComparer.Compare);
            // Null sorts first; case is ignored; digit runs compare by value, so "Unit 02b"
            // follows "unit 2" as 02 equals 2 and the b comes after, and 10 comes last.
            Assert.Equal(new[] { null, "Unit 1", "unit 2", "Unit 02b", "Unit 10" }, titles);
        }

        [Fact]
        public async Task Lost_connection_is_restored_with_a_new_server_administration()
        {
            var owner = Owner(AdminPassword);
            await owner.ConnectAsync();
            var first = owner.Context.ServerAdministrator;
            var restored = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            owner.ConnectionRestored += (s, e) => restored.TrySetResult(true);

            // The server's HTTP host goes down and a new one comes up on the same address.
            _server.Dispose();
            // The pause lets the old host finish closing before the new one binds the address.
            await Task.Delay(1000);
            _server = _factory.CreateHttpServer();
            _server.Start(new[] { _url });

            // ConnectionRestored has 30 seconds to fire.
            Assert.Same(restored.Task, await Task.WhenAny(restored.Task, Task.Delay(30000)));
            // A connection made while the old host was still closing is lost again and followed
            // by another; the administration of the connection that holds answers.
            for (var i = 0; ; i++)
            {
                try
                {
                    // A failing NotSame is not caught by the filter, so a kept administration
                    // fails the test at once.
                    Assert.NotSame(first, owner.Context.ServerAdministrator);
                    Assert.NotNull(await Task.Run(() => owner.Context.ServerAdministrator.GetDatabaseList()));
                    return;
                }
                catch (Exception e) when ((e is ObjectDisposedException || e is TransportException) && i < 100)
                {
                    await Task.Delay(300);
                }
            }
        }

        [Fact]
        public async Task Wrong_password_fails_the_first_connection()
        {
            var owner = Owner("wrong-password");

            await Assert.ThrowsAnyAsync<Exception>(() => owner.ConnectAsync());
            // A failed first connection leaves no ServerAdministrator.
            Assert.Null(owner.Context.ServerAdministrator);
        }

        [Fact]
        public async Task File_archive_added_to_an_opened_database_is_listed_and_made_writable()
        {
            await CreateDatabaseWithPersonAsync();
            var owner = Owner(AdminPassword);
            await owner.ConnectAsync();
            var administrator = owner.Context.ServerAdministrator;
            var info = (await Task.Run(() => administrator.GetDatabaseList())).Single(d => d.Name == Database);
            var database = await Task.Run(() => administrator.OpenDatabase(info.Name, info.Id));
            // The database starts with exactly one archive, which Single enforces.
            var first = database.GetFileArchivesInfo().Single();

            // The call returns the new archive's id, used to find it in the list below.
            var id = await Task.Run(() => database.AddFileArchiveToDatabase("Second", new FileArchiveRecord(Path.Combine(_folder, "FileArchive2"))));
            await Task.Run(() => database.SetFileArchiveAsWritable(id));

            var archives = database.GetFileArchivesInfo().ToList();
            // The list is read again after SetFileArchiveAsWritable, so the flags are the stored
            // ones.
            Assert.True(archives.Single(a => a.Id == id).IsWritable);
            // One archive takes new files: the first one no longer does.
            Assert.False(archives.Single(a => a.Id == first.Id).IsWritable);
        }

        [Fact]
        public async Task Admin_journal_shows_the_sign_in_and_the_failed_one_with_its_error()
        {
            // The failed sign-in comes first so the journal holds both kinds of entry.
            await Assert.ThrowsAnyAsync<Exception>(() => Owner("wrong-password").ConnectAsync());
            var owner = Owner(AdminPassword);
            await owner.ConnectAsync();

            // The request is sent with Count set to 100.
            var actions = await Task.Run(() => owner.Context.ServerAdministrator.GetAdminJournalItems(new AdminJournalRequest { Count = 100 }));

            // Each raw action is wrapped in AdminJournalItem, whose Login, Action and Note are
            // what MyAdmin's journal shows.
            var items = actions.Select(a => new AdminJournalItem(a)).ToList();
            // Action holds the event kind's name, hence the comparison with nameof.
            Assert.Contains(items, i => i.Login == AdminLogin && i.Action == nameof(AdminEventKind.Login));
            // The failed sign-in must carry a non-empty note with its error.
            Assert.Contains(items, i => i.Action == nameof(AdminEventKind.FailedLogin) && !string.IsNullOrEmpty(i.Note));
        }

        [Fact]
        public async Task Ad_attribute_mapping_written_through_the_admin_api_is_read_back()
        {
            var owner = Owner(AdminPassword);
            await owner.ConnectAsync();
            var administrator = owner.Context.ServerAdministrator;
            // The calls MyAdmin's AD attribute settings read and submit through.
            var mapping = new ActiveDirectoryAttributesMapping
            {
                AccountName = "sAMAccountName", FullName = "cn", Mail = "userPrincipalName", AccountLock = "userAccountControl"
            };

            await Task.Run(() => administrator.SetActiveDirectoryAttributesMapping(mapping));

            var read = await Task.Run(() => administrator.GetActiveDirectoryAttributesMapping());
            // All four mapped names are compared at once as a tuple.
            Assert.Equal(("sAMAccountName", "cn", "userPrincipalName", "userAccountControl"), (read.AccountName, read.FullName, read.Mail, read.AccountLock));
        }

        [Fact]
        public async Task State_machine_is_created_with_its_states_and_transitions_and_a_taken_title_is_refused()
        {
            await CreateDatabaseWithPersonAsync();
            var owner = Owner(AdminPassword);
            await owner.ConnectAsync();
            var administrator = owner.Context.ServerAdministrator;
            var info = (await Task.Run(() => administrator.GetDatabaseList())).Single(d => d.Name == Database);
            var database = await Task.Run(() => administrator.OpenDatabase(info.Name, info.Id));
            // The two user states are added and stored first, so the machine below refers to
            // states the server knows.
            var metadata = database.GetMetadata();
            var draft = new MUserState { Id = Guid.NewGuid(), Name = "admin_draft", Title = "Draft" };
            var signed = new MUserState { Id = Guid.NewGuid(), Name = "admin_signed", Title = "Signed" };
            metadata.UserStates.AddRange(new[] { draft, signed });
            await database.ServerAdminAsyncApi.UpdateMetadataAsync(database.DatabaseName, metadata);
            var modifier = new StateMachineModifier(database);
            var changed = new MetadataListener();
            // The listener is subscribed for this database's name before any change, so the notice
            // for the new machine is not missed.
            new DatabaseAdministrationEventsAdapter(info.Name, (IAdministrationEvents)administrator).Subscribe(changed);

            // The machine variable is not used; the stored machine is found by its title
            // afterwards.
            await Task.Run(() => modifier.Create(out var machine).Rename("Review").AddStates(new[] { draft, signed })
                .SetTransitions(draft.Id, new[] { new MTransition { StateTo = signed.Id, DisplayName = "Sign" } }).Apply());
            var stored = database.GetMetadata().StateMachines.Single(m => m.Title == "Review");
            // The keys keep the order of AddStates: draft, then signed.
            Assert.Equal(new[] { draft.Id, signed.Id }, stored.StateTransitions.Keys);
            Assert.Equal(signed.Id, Assert.Single(stored.StateTransitions[draft.Id]).StateTo);
            // The server's notice of the changed metadata reaches the database's listener.
            Assert.Same(changed.Heard.Task, await Task.WhenAny(changed.Heard.Task, Task.Delay(10000)));

            // Moved and removed: the transitions into a removed state go with it.
            await Task.Run(() => modifier.Edit(stored).MoveState(0, 1).Apply());
            Assert.Equal(new[] { signed.Id, draft.Id }, database.GetMetadata().StateMachines.Single(m => m.Id == stored.Id).StateTransitions.Keys);
            await Task.Run(() => modifier.Edit(stored).RemoveStates(new[] { signed }).Apply());
            var edited = database.GetMetadata().StateMachines.Single(m => m.Id == stored.Id);
            Assert.Equal(new[] { draft.Id }, edited.StateTransitions.Keys);
            // Draft stays, but its only transition led to the removed state and is gone.
            Assert.Empty(edited.StateTransitions[draft.Id]);

            // The server refuses a second machine of a taken title.
            Assert.ThrowsAny<Exception>(() => modifier.Create(out _).Rename("Review").Apply());
            // Delete takes effect without an Apply.
            modifier.Delete(stored);
            Assert.DoesNotContain(database.GetMetadata().StateMachines, m => m.Id == stored.Id);
        }

        /// <summary>
        /// Completes Heard on the first batch of metadata notices, whatever they hold.
        /// </summary>
        private class MetadataListener : Welletec.Pilot.Common.IListener<DMetadataChanged>
        {
            public TaskCompletionSource<bool> Heard { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            /// <summary>
            /// TrySetResult makes every later notice a no-op.
            /// </summary>
            public void Notify(IEnumerable<DMetadataChanged> e) => Heard.TrySetResult(true);
        }
    }
}
