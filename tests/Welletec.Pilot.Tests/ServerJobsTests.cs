using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Daemon;
using Welletec.Pilot.Daemon.CommandLine;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Server;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.FileProvider;
using Welletec.Pilot.Server.Host;
using Welletec.Pilot.Server.Pipes;
using Welletec.Pilot.Server.Utils;
using Welletec.Pilot.ServerAdmin;
using Welletec.Pilot.Service.Pipes;
using Welletec.Pilot.Transport;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The server started as the daemon starts it (059 Daemon/Program.cs): a settings file read by
    /// ServerConfiguration, an administrator added by the daemon's own "-a" command, the services
    /// joined by PilotServiceFactory and HttpPilotServer listening on a free loopback port. Clients
    /// talk to it through the client's connection (035 HttpPilotClient, 048 ClientApi) and the API
    /// contracts (035). Each test
    /// gets a fresh PostgreSQL database, created as PostgresMigration (063) creates one, and drops it.
    /// The settings list no database: one listed there is not opened yet (its connection data is
    /// never built from the settings), so the test attaches it through the admin API.
    /// </summary>
    public sealed partial class ServerJobsTests : ServerTestBase
    {
        /// <summary>
        /// The administrator attaches a PostgreSQL database as PostgresMigration (063) leaves a new
        /// one: the server takes it over (its schema renamed for this server version and its id
        /// recorded) and starts it. This one holds no configuration yet, so loading it fails, and
        /// the server must say so rather than leave it updating for good.
        /// </summary>
        [Fact]
        public async Task An_attached_database_is_updated_for_this_server_and_launched()
        {
            var admin = await LoginAdministratorAsync();
            Directory.CreateDirectory(ArchiveFolder);

            await admin.AddDatabase3Async(new AddDatabaseRequest(_name,
                new PostgresConnectionParam(ConnectionStringOf(_name), Path.Combine(_folder, "Index")),
                new[] { new FileArchiveRecord(ArchiveFolder) }));

            Assert.Equal(DatabaseState.Launched, await WaitStartedAsync(admin, _name));
            var info = (await admin.GetDatabaseInfoListAsync()).Single(d => d.Name == _name);
            await using var connection = new NpgsqlConnection(ConnectionStringOf(_name));
            await connection.OpenAsync();
            var schema = new LoadSchema(connection).Load();
            Assert.Equal("dbp" + ServerAssemblyFileVersion.Current, schema);
            await new SetSchemaCommand(connection).ExecuteAsync(schema);
            using var idReader = new Welletec.Pilot.PostgresConnector.DatabaseIdSelector(connection);
            Assert.Equal(info.Id, await idReader.GetIdAsync());
        }

        /// <summary>
        /// The person logs in, opens the database, creates an object by a changeset and loads it back.
        /// </summary>
        [Fact]
        public async Task A_person_created_by_the_administrator_logs_in_creates_an_object_and_loads_it_back()
        {
            var person = await CreateDatabaseWithPersonAsync();

            var client = await ConnectAsync();
            await client.GetAuthenticationAsyncApi().LoginWithIdentityAsync(Database, PersonLogin, PersonPassword.EncryptAes(), null);
            var server = client.GetServerAsyncApi();
            var info = await server.OpenDatabaseAsync();
            Assert.Equal(person.Id, info.Person.Id);

            var root = (await server.GetObjectsAsync(new[] { DObject.RootId })).Single();
            var (created, changeset) = NewProject(await server.GetMetadataAsync(0), root, person.Id, "Project A");
            await server.ChangeAsync(changeset);

            var loaded = (await server.GetObjectsAsync(new[] { created.Id })).Single();
            Assert.Equal(ComparisonChanges.None, Welletec.Pilot.Core.Comparer.Compare(created, loaded, ignoreLastChange: true));
            Assert.Equal("Project A", loaded.Attributes["$Title"].StrValue);
        }

        /// <summary>
        /// The client's api as the local storage (048 Context) builds it: HttpPilotClient from the
        /// credentials of a database address, and ClientApi signing in on Connect.
        /// </summary>
        private ClientApi CreateClientApi(string password, string login = PersonLogin)
        {
            var credentials = ConnectionCredentials.GetConnectionCredentials($"{_url}/{Database}", login, password.ConvertToSecureString());
            var client = new HttpPilotClient(credentials.GetConnectionString(), CallServiceDecorator.Undecorated, credentials.GetConnectionProxy(), true);
            var api = new ClientApi(client, credentials, null, 0, null);
            _toDispose.Add(api);
            return api;
        }

        private sealed class ChangesetListener : IServerCallback
        {
            public readonly TaskCompletionSource<DChangeset> Changeset = new TaskCompletionSource<DChangeset>(TaskCreationOptions.RunContinuationsAsynchronously);
            public void NotifyChangeset(DChangeset changeset) => Changeset.TrySetResult(changeset);
            public void NotifyOrganisationUnitChangeset(OrganisationUnitChangeset changeset) { }
            public void NotifyPersonChangeset(PersonChangeset changeset) { }
            public void NotifyDMetadataChangeset(DMetadataChangeset changeset) { }
            public readonly TaskCompletionSource<DSearchResult> SearchResult = new TaskCompletionSource<DSearchResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            public void NotifySearchResult(DSearchResult searchResult) => SearchResult.TrySetResult(searchResult);
            public void NotifyGeometrySearchResult(DGeometrySearchResult searchResult) { }
            public void NotifyDNotificationChangeset(DNotificationChangeset changeset) { }
            public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result) { }
            public void NotifyChangeAsyncCompleted(DChangeset changeset) { }
            public void NotifyChangeAsyncError(Guid identity, ProtoExceptionInfo exception) { }
            public void NotifyCustomNotification(string name, byte[] data) { }
            public void NotifyAccessChangeset(Guid objectId) { }
            public void NotifySettingsChangeset(string settingKey) { }
        }

        /// <summary>
        /// The person connects as the local storage does (credentials of a database address,
        /// ClientApi signing in); the change the client makes comes back to it through the
        /// server's callback channel.
        /// </summary>
        [Fact]
        public async Task A_client_signed_in_by_its_credentials_gets_its_change_back_on_the_server_callback()
        {
            var person = await CreateDatabaseWithPersonAsync();
            var listener = new ChangesetListener();
            var client = CreateClientApi(PersonPassword);
            client.RegisterServerCallback(listener);
            client.Connect();
            Assert.Equal(person.Id, client.OpenDatabase().Person.Id);

            var (created, changeset) = NewProject(client.GetMetadata(0), client.GetObjects(new[] { DObject.RootId }).Single(), person.Id, "Project B");
            client.Change(changeset);

            var notified = await listener.Changeset.Task.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(changeset.Identity, notified.Identity);
            Assert.Contains(created.Id, notified.Changed);
        }

        [Fact]
        public void A_client_connecting_with_a_wrong_password_is_refused()
        {
            CreateDatabaseWithPersonAsync().GetAwaiter().GetResult();

            Assert.Throws<PilotSecurityAccessDeniedException>(() => CreateClientApi("wrong-pass").Connect());
        }

        /// <summary>
        /// The administrator renames a person's login: the person signs in by the new login, and
        /// the old one is refused as an unknown login.
        /// </summary>
        [Fact]
        public async Task A_person_whose_login_the_administrator_changed_signs_in_by_the_new_login_only()
        {
            var person = await CreateDatabaseWithPersonAsync();
            var admin = await LoginAdministratorAsync();
            person.Login = "petrov";
            await admin.UpdatePersonAsync(Database, person);

            var renamed = CreateClientApi(PersonPassword, "petrov");
            renamed.Connect();
            Assert.Equal(person.Id, renamed.OpenDatabase().Person.Id);
            Assert.Throws<PilotSecurityAccessDeniedException>(() => CreateClientApi(PersonPassword).Connect());
        }

        /// <summary>
        /// The administrator imports a user type, then imports it again with a counter attribute
        /// added: the second import's result carries that attribute's counter.
        /// </summary>
        [Fact]
        public async Task A_configuration_import_adding_a_counter_attribute_to_an_existing_type_returns_its_counter()
        {
            await CreateDatabaseWithPersonAsync();
            var admin = await LoginAdministratorAsync();
            var type = new MType { Id = 1000, Name = "drawing", Title = "Drawing", Kind = TypeKind.User };
            type.Attributes.Add(new MAttribute { Name = "name", Title = "Name", Type = MAttrType.String });
            var imported = new DMetadata();
            imported.Types.Add(type);
            await admin.ImportConfigurationAsync(imported, Database);

            var counters = new CounterDescriptionList();
            counters.Descriptions.Add(new CounterDescription { CounterName = "drawing_number" });
            type.Attributes.Add(new MAttribute { Name = "number", Title = "Number", Type = MAttrType.Numerator, Configuration = NumeratorDeclarationListSerializer.Serialize(counters) });
            var result = await admin.ImportConfigurationAsync(imported, Database);

            Assert.Equal(new[] { "Drawing" }, result.UpdatedTypes);
            Assert.Contains(result.Counters, c => c.Name == "drawing_number");
        }

        /// <summary>
        /// ServerAdmin's "-b DATABASE FILE" over the admin pipe backs up a SQLite database (the kind
        /// the admin API creates) to that file and its messages database beside it; the copy
        /// opens through the server's storage with the root object in it.
        /// </summary>
        [Fact]
        public async Task ServerAdmin_backup_copies_a_sqlite_database_made_by_the_admin_api()
        {
            var admin = await LoginAdministratorAsync();
            const string database = "docs";
            await admin.CreateDatabase2Async(database, Path.Combine(_folder, "Databases"), new FileArchiveRecord(ArchiveFolder));
            Assert.Equal(DatabaseState.Launched, await WaitStartedAsync(admin, database));
            _factory.GetPipeServer().Start();
            var backup = Path.Combine(_folder, "backup", "docs.backup");

            var client = new PipeClient(_pipeName);
            client.Start(5000);
            var answer = client.SendMessage(new PipeCommand
            {
                CommandName = PipeCommandNames.BACKUP_COMMAND_SHORT,
                Args = { [PipeConstants.DB_NAME_PARAM] = database, [PipeConstants.DEST_FOLDER_PARAM] = backup }
            });
            client.Stop();

            Assert.Equal("Backup completed", answer);
            Assert.True(File.Exists(Path.Combine(_folder, "backup", "docs.messages.backup")));
            using var storage = new ServerStorageFactory();
            var root = await storage.GetStoragePool(new SqliteConnectionData(backup, "copy")).Reader.LoadObjectAsync(DObject.RootId);
            Assert.NotEmpty(root.Children);
        }

        /// <summary>
        /// ServerAdmin's file-archive commands over the admin pipe on a PostgreSQL database made as
        /// README says (schema and newDatabase.sql) and attached: a person's project holds two
        /// files; -fama counts them, -fav finds the archive whole, and once one file is deleted
        /// from the archive's folder -fav reports errors and its report names that file.
        /// </summary>
        [Fact]
        public async Task ServerAdmin_file_archive_commands_count_and_verify_the_files_of_a_postgresql_database()
        {
            await using (var connection = new NpgsqlConnection(ConnectionStringOf(_name)))
            {
                await connection.OpenAsync();
                await using var newDatabase = new NpgsqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "newDatabase.sql")), connection);
                await newDatabase.ExecuteNonQueryAsync();
            }
            var admin = await LoginAdministratorAsync();
            Directory.CreateDirectory(ArchiveFolder);
            await admin.AddDatabase3Async(new AddDatabaseRequest(_name,
                new PostgresConnectionParam(ConnectionStringOf(_name), Path.Combine(_folder, "Index")),
                new[] { new FileArchiveRecord(ArchiveFolder) }));
            Assert.Equal(DatabaseState.Launched, await WaitStartedAsync(admin, _name));
            var person = await AddPersonAsync(admin, _name);

            var client = await ConnectAsync();
            await client.GetAuthenticationAsyncApi().LoginWithIdentityAsync(_name, PersonLogin, PersonPassword.EncryptAes(), null);
            var server = client.GetServerAsyncApi();
            await server.OpenDatabaseAsync();
            var root = (await server.GetObjectsAsync(new[] { DObject.RootId })).Single();
            var (created, changeset) = NewProject(await server.GetMetadataAsync(0), root, person.Id, "Project A");
            var files = new[] { Guid.NewGuid(), Guid.NewGuid() };
            foreach (var id in files)
            {
                await client.Get<IFileArchiveAsyncApi>().PutFileChunkAsync(id, new byte[] { 1, 2, 3 }, 0, true);
                created.ActualFileSnapshot.Files.Add(new DFile { Name = id + ".bin", Body = new DFileBody { Id = id, Size = 3, Created = DateTime.UtcNow, Modified = DateTime.UtcNow, Accessed = DateTime.UtcNow } });
            }
            await server.ChangeAsync(changeset);
            _factory.GetPipeServer().Start();

            var archive = Regex.Match(SendAdminCommand(PipeCommandNames.GET_FARCHIVE_INFO_COMMAND_SHORT, ("databaseName", _name)), @"Name: \[(.*?)\]").Groups[1].Value;
            Assert.Equal("2 files will be transferred between file archives with total size 6",
                SendAdminCommand(PipeCommandNames.MIGRATE_ANALYSIS_COMMAND_SHORT, ("databaseName", _name), ("sourcefilearchive", archive), ("documentversion", "all")));
            Assert.Equal("No errors found", SendAdminCommand(PipeCommandNames.VERIFY_ARCHIVE_COMMAND_SHORT, ("databaseName", _name)));

            File.Delete(Directory.GetFiles(ArchiveFolder, files[1] + "*", SearchOption.AllDirectories).Single());
            var answer = SendAdminCommand(PipeCommandNames.VERIFY_ARCHIVE_COMMAND_SHORT, ("databaseName", _name));
            Assert.StartsWith("errors are found, report file is ", answer);
            Assert.Contains(files[1].ToString(), File.ReadAllText(answer.Substring("errors are found, report file is ".Length)));
        }

        /// <summary>
        /// One connection a command, as ServerAdmin makes it. ServerAdmin runs one command a
        /// process; the pipe server opens its pipe anew after each answer (009 PipeServer), and a
        /// client connecting before that is dropped, so the commands are spaced out.
        /// </summary>
        private string SendAdminCommand(string name, params (string Key, string Value)[] args)
        {
            System.Threading.Thread.Sleep(500);
            var command = new PipeCommand { CommandName = name };
            foreach (var (key, value) in args)
                command.Args[key] = value;
            var client = new PipeClient(_pipeName);
            client.Start(5000);
            var answer = client.SendMessage(command);
            client.Stop();
            return answer;
        }

        /// <summary>
        /// A SQLite database as the server makes it, with a rule: a match of the rule is stored (as
        /// ChangeRuleProcessor stores it) and accepted (as DatabaseLogic.AcceptChangeAsync removes
        /// it) through the storage pool's writer; neither write waits for the write lock it holds.
        /// </summary>
        [Fact]
        public async Task A_rule_match_is_stored_and_accepted_in_a_sqlite_database()
        {
            var source = await MigrationSource.CreateAsync(Path.Combine(_folder, "rules"), "rules");
            using var storage = new ServerStorageFactory();
            var pool = storage.GetStoragePool(new SqliteConnectionData(source.DatabaseFile, "rules"));
            var ruleId = Guid.NewGuid();
            await pool.UseWriterAsync(writer => writer.AddRuleAsync(new DRule { Id = ruleId, ChangeType = ChangeType.Update, FileExtension = ".xps" }));
            var changeset = new DChangesetData(Guid.NewGuid(), DateTime.UtcNow, source.Person.Id, "renamed", new[] { new DChange(source.Object, source.Object) });

            await pool.UseWriterAsync(writer => writer.AddChangesetRuleAsync(ruleId, changeset)).WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(changeset.Identity, (await pool.Reader.GetChangesetsByRuleAsync(ruleId)).Single().Identity);

            await pool.UseWriterAsync(writer => writer.DeleteChangesetDataAsync(changeset.Identity, ruleId)).WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Empty(await pool.Reader.GetChangesetsByRuleAsync(ruleId));
        }

        /// <summary>
        /// A SQLite database as the server made it up to 20210921, whose journal has lost an entry
        /// (ids 1 and 3 left). The journal step of 20211005 copies every entry to the end of the
        /// table and deletes the originals: no original is left beside its copy.
        /// </summary>
        [Fact]
        public async Task The_journal_step_of_20211005_leaves_no_original_entry_beside_its_copy_when_the_ids_have_a_gap()
        {
            var source = await MigrationSource.CreateAsync(Path.Combine(_folder, "journal"), "journal", 20210921);
            var journalFile = Welletec.Pilot.Core.DatabaseSettings.GetJournalDatabaseFilename(source.DatabaseFile);
            using (var journal = new Welletec.Pilot.Server.DatabaseConnector().Connect(journalFile))
            {
                using (var writer = new Welletec.Pilot.Server.UpdateScripts.UserActionWriterOld(journal))
                {
                    foreach (var title in new[] { "A-1", "A-2", "A-3" })
                        writer.InsertUserAction(new DUserAction { PersonId = 1, Ip = "127.0.0.1", ServerDateTime = new DateTime(2021, 9, 30, 10, 0, 0, DateTimeKind.Utc), ChangesetId = Guid.NewGuid(), EventKind = EventKind.SessionOpened, ObjectId = Guid.NewGuid(), ObjectTitle = title, ErrorString = string.Empty });
                }
                using var delete = new System.Data.SQLite.SQLiteCommand("DELETE FROM [user_actions] WHERE [object_title] = 'A-2'", journal);
                delete.ExecuteNonQuery();
            }
            System.Data.SQLite.SQLiteConnection.ClearAllPools();

            var fileArchives = new List<Welletec.Pilot.Server.Core.IFileArchiveParameter> { new Welletec.Pilot.Server.Core.FileArchiveParameters { Folder = Path.Combine(_folder, "journal", "archive"), Id = Guid.NewGuid(), IsWritable = true } };
            using (new Welletec.Pilot.Server.DatabaseConnector().Connect(new SqliteConnectionData(source.DatabaseFile, "journal"), fileArchives, 20211005))
            {
            }
            System.Data.SQLite.SQLiteConnection.ClearAllPools();

            var titles = new List<string>();
            using (var journal = new Welletec.Pilot.Server.DatabaseConnector().Connect(journalFile, true))
            using (var select = new System.Data.SQLite.SQLiteCommand("SELECT [object_title] FROM [user_actions] ORDER BY [id]", journal))
            using (var reader = select.ExecuteReader())
            {
                while (reader.Read())
                    titles.Add(reader.GetString(0));
            }
            Assert.Equal(new[] { "A-1", "A-3" }, titles);
        }

        /// <summary>
        /// A SQLite database as the server made it up to 20180717, holding a task whose creator is
        /// also its executor and whose chat has one message. Updated to 20190227 (the step of
        /// 20180811 moves the chat to the messages database), the creator stays the chat's
        /// administrator.
        /// </summary>
        [Fact]
        public async Task The_chat_step_of_20180811_keeps_the_task_creator_as_admin_when_the_creator_is_also_the_executor()
        {
            var source = await MigrationSource.CreateAsync(Path.Combine(_folder, "chats"), "chats", 20180717);
            using (var db = new Welletec.Pilot.Server.DatabaseConnector().Connect(source.DatabaseFile))
            using (var objects = new Welletec.Pilot.Server.UpdateScripts.ObjectUpdaterOld(db))
            using (var people = new Welletec.Pilot.Server.UpdateScripts.PersonUpdaterOld(db))
            using (var metadataSelector = new Welletec.Pilot.Server.MetadataSelector(db.AsConnectionPool()))
            {
                var types = (await metadataSelector.SelectAsync()).Types;
                int TypeId(string name) => types.Single(t => t.Name == name).Id;
                var person = new DPerson { Id = 77, Login = "jsmith" };
                person.Positions.Add(12);
                await people.UpdateAsync(person, string.Empty);
                var created = new DateTime(2018, 8, 1, 10, 0, 0, DateTimeKind.Utc);
                var message = new DObject { Id = Guid.NewGuid(), TypeId = TypeId("Chat_message_type"), CreatorId = 77, Created = created };
                var chat = new DObject { Id = Guid.NewGuid(), TypeId = TypeId("Chat_type"), CreatorId = 77, Created = created };
                chat.Children.Add(new DChild { ObjectId = message.Id, TypeId = message.TypeId });
                var task = new DObject { Id = Guid.NewGuid(), TypeId = TypeId("Task"), ParentId = DObject.RootId, CreatorId = 77, Created = created };
                task.Attributes["Title 578C65E3-A95E-44A5-942A-D3FA04956B82"] = "Check the drawings";
                task.Attributes["Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"] = "12";
                task.Children.Add(new DChild { ObjectId = chat.Id, TypeId = chat.TypeId });
                foreach (var obj in new[] { message, chat, task })
                    await objects.UpdateAsync(obj);
            }
            System.Data.SQLite.SQLiteConnection.ClearAllPools();

            var fileArchives = new List<Welletec.Pilot.Server.Core.IFileArchiveParameter> { new Welletec.Pilot.Server.Core.FileArchiveParameters { Folder = Path.Combine(_folder, "chats", "archive"), Id = Guid.NewGuid(), IsWritable = true } };
            using (new Welletec.Pilot.Server.DatabaseConnector().Connect(new SqliteConnectionData(source.DatabaseFile, "chats"), fileArchives, 20190227))
            {
            }
            System.Data.SQLite.SQLiteConnection.ClearAllPools();

            var messagesFile = Welletec.Pilot.Core.DatabaseSettings.GetMessagesDatabaseFilename(source.DatabaseFile);
            using var messages = new Welletec.Pilot.Server.DatabaseConnector().Connect(messagesFile, true);
            using var select = new System.Data.SQLite.SQLiteCommand("SELECT [is_admin] FROM [chat_members] WHERE [person_id] = 77", messages);
            Assert.True(Convert.ToBoolean(select.ExecuteScalar()));
        }

        [Fact]
        public async Task An_administrator_login_with_a_wrong_password_is_refused_and_leaves_the_session_without_admin_rights()
        {
            var client = await ConnectAsync();
            var auth = client.Get<IAuthenticationAsyncApi>();

            await Assert.ThrowsAsync<PilotSecurityAccessDeniedException>(() => auth.LoginServerAdministratorAsync(AdminLogin, "wrong-pass".EncryptAes()));

            await Assert.ThrowsAnyAsync<PilotServerException>(() => client.Get<IServerAdminAsyncApi>().GetDatabaseInfoListAsync());
            await auth.LoginServerAdministratorAsync(AdminLogin, AdminPassword.EncryptAes());
            Assert.NotNull(await client.Get<IServerAdminAsyncApi>().GetDatabaseInfoListAsync());
        }

        [Fact]
        public async Task The_admin_api_refuses_a_caller_that_has_not_logged_in_as_an_administrator()
        {
            var client = await ConnectAsync();
            var admin = client.Get<IServerAdminAsyncApi>();

            await Assert.ThrowsAnyAsync<PilotServerException>(() => admin.CreateFolderAsync(Path.Combine(_folder, "made-by-a-stranger")));

            Assert.False(Directory.Exists(Path.Combine(_folder, "made-by-a-stranger")));
        }

        [Fact]
        public async Task The_server_api_refuses_a_session_that_has_not_logged_in_to_a_database()
        {
            var client = await ConnectAsync();

            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => client.Get<IServerAsyncApi>().OpenDatabaseAsync());
        }

        /// <summary>
        /// The same login is a person of two databases. The administrator deletes the person of
        /// one of them: the login's session in the other database keeps getting its changes on
        /// the server's callback.
        /// </summary>
        [Fact]
        public async Task Deleting_a_person_in_one_database_leaves_the_same_login_connected_to_another()
        {
            await CreateDatabaseWithPersonAsync();
            var admin = await LoginAdministratorAsync();
            var other = Database + "_b";
            await admin.CreateDatabase2Async(other, Path.Combine(_folder, "Databases"), new FileArchiveRecord(Path.Combine(_folder, "FileArchiveB")));
            Assert.Equal(DatabaseState.Launched, await WaitStartedAsync(admin, other));
            var otherPerson = await AddPersonAsync(admin, other);

            var listener = new ChangesetListener();
            var credentials = ConnectionCredentials.GetConnectionCredentials($"{_url}/{other}", PersonLogin, PersonPassword.ConvertToSecureString());
            var client = new ClientApi(new HttpPilotClient(credentials.GetConnectionString(), CallServiceDecorator.Undecorated, credentials.GetConnectionProxy(), true), credentials, null, 0, null);
            _toDispose.Add(client);
            client.RegisterServerCallback(listener);
            client.Connect();
            Assert.Equal(otherPerson.Id, client.OpenDatabase().Person.Id);

            var deleted = (await admin.LoadPeopleAsync(Database)).Single(p => p.Login == PersonLogin);
            var changed = deleted.Clone();
            changed.IsDeleted = true;
            await admin.ChangePeopleAsync(Database, new DPersonChangeset(new DPersonChangeData(deleted, changed)));

            var (_, changeset) = NewProject(client.GetMetadata(0), client.GetObjects(new[] { DObject.RootId }).Single(), otherPerson.Id, "Project C");
            client.Change(changeset);

            var notified = await listener.Changeset.Task.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(changeset.Identity, notified.Identity);
        }

        /// <summary>
        /// The person creates a group chat, its first message carrying the chat as the client's
        /// MessageModifier sends it; the chat loaded back, alone and in the person's list, names
        /// that message by its id as its last one.
        /// </summary>
        [Fact]
        public async Task A_loaded_chat_names_its_last_message_by_its_id()
        {
            var person = await CreateDatabaseWithPersonAsync();
            var client = CreateClientApi(PersonPassword);
            client.Connect();
            client.OpenDatabase();
            var creation = new DMessage { Id = Guid.NewGuid(), Type = MessageType.ChatCreation, LocalDate = DateTime.UtcNow, CreatorId = person.Id };
            creation.SetChatData(new DChat { Id = Guid.NewGuid(), Name = "Survey", Type = ChatKind.Group, CreatorId = person.Id, CreationDateUtc = DateTime.UtcNow, LastMessageId = creation.Id });
            client.SendMessage(creation);

            Assert.Equal(creation.Id, client.GetChat(creation.ChatId).LastMessage.Id);
            Assert.Equal(creation.Id, client.GetChats(person.Id, DateTime.MinValue, DateTime.MaxValue, 10).Single().LastMessage.Id);
        }

        /// <summary>
        /// Two counts by archive on one counter, asked for two archives while the database
        /// connection is busy, each give the number of files of their own archive.
        /// </summary>
        [Fact]
        public async Task Two_waiting_counts_by_archive_each_count_their_own_archive()
        {
            Directory.CreateDirectory(_folder);
            var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(_folder, "famediator.db"));
            connection.Open();
            using (var creator = new FAMediatorCreator(connection))
                creator.Execute();
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            using (var adder = new Welletec.Pilot.Server.FAMediatorFilesAdder(connection))
            {
                await adder.AddAsync(Guid.NewGuid(), Guid.NewGuid(), first);
                await adder.AddAsync(Guid.NewGuid(), Guid.NewGuid(), second);
                await adder.AddAsync(Guid.NewGuid(), Guid.NewGuid(), second);
            }
            using var pool = connection.AsConnectionPool();
            using var counter = new Welletec.Pilot.Server.FAMediatorFilesCounterByArchive(pool);
            var busy = new TaskCompletionSource();
            var holding = pool.UseConnectionAsync(_ => busy.Task);

            var firstCount = counter.CountAsync(first);
            var secondCount = counter.CountAsync(second);
            busy.SetResult();
            await holding;

            Assert.Equal(new[] { 1L, 2L }, new[] { await firstCount, await secondCount });
        }

        /// <summary>
        /// A member removed from a chat, whose notify flag is still set, is not notified of a text
        /// message in that chat.
        /// </summary>
        [Fact]
        public async Task A_removed_chat_member_is_not_notified_of_a_text_message()
        {
            var member = new DChatMember { PersonId = 5, IsNotifiable = true, IsDeleted = true };
            var message = new DMessage { Id = Guid.NewGuid(), Type = MessageType.TextMessage, CreatorId = 6 };
            message.SetTextData("The drawings are ready");

            var notifiable = await Welletec.Pilot.Server.Messages.ChatMemberExtension.IsNotifiableAsync(member, message,
                _ => Task.FromResult<INMessage>(null), _ => Task.FromResult<INPerson>(new DPerson { Id = 5, Login = "jsmith" }));

            Assert.False(notifiable);
        }

        /// <summary>
        /// A watched folder is moved to the recycle bin while the drawing in it stays unchanged:
        /// the watcher reports the drawing removed.
        /// </summary>
        [Fact]
        public async Task A_watcher_reports_the_leaves_of_a_binned_folder_removed()
        {
            var root = new DObject { Id = Guid.NewGuid() };
            var folder = new DObject { Id = Guid.NewGuid(), TypeId = 1, ParentId = root.Id };
            var drawing = new DObject { Id = Guid.NewGuid(), TypeId = 2, ParentId = folder.Id };
            root.Children.Add(new DChild { ObjectId = folder.Id, TypeId = 1 });
            folder.Children.Add(new DChild { ObjectId = drawing.Id, TypeId = 2 });
            var objects = DispatchProxy.Create<ICachingLayer, ObjectsById>();
            ((ObjectsById)(object)objects).Objects = new[] { root, folder, drawing }.ToDictionary(o => o.Id);
            var types = DispatchProxy.Create<IServerTypesCache, TypesById>();
            ((TypesById)(object)types).Types = new Dictionary<int, INType> { [1] = new MType { Id = 1, Name = "folder" }, [2] = new MType { Id = 2, Name = "drawing" } };
            var notifier = new ChangesetCompletedNotifier();
            using var watcher = new DrawingsWatcher(root.Id, types, notifier, objects);
            await watcher.InitAsync();

            folder.StateInfo.State = ObjectState.InRecycleBin;
            notifier.ChangesetCompleted(new DChangeset(1, Guid.NewGuid(), new[] { folder.Id }));

            Assert.Equal(new[] { drawing.Id }, watcher.Removed);
        }

        /// <summary>
        /// The person's saved notification is queued again when a callback connects, and the last
        /// callback leaves just after that, before the saved rows are cleared: the notification is
        /// saved back and stays saved.
        /// </summary>
        [Fact]
        public async Task A_resent_notification_saved_back_by_a_disconnect_stays_saved()
        {
            var saved = new DNotificationChangeset(Array.Empty<DNotification>(), 3);
            var logic = DispatchProxy.Create<IDatabaseLogic, SavedNotifications>();
            ((SavedNotifications)(object)logic).Saved.Add(saved);
            var queue = new HeldQueue();
            var notifier = new PersonNotifier(7, DispatchProxy.Create<IDatabaseProvider, Nothing>(), new LogicFactory(logic), queue, "docs");
            var callback = DispatchProxy.Create<IServerCallback, Nothing>();
            await notifier.RegisterCallbackAsync(callback);
            queue.OnNotificationQueued = () => notifier.UnregisterCallbackAsync(callback).GetAwaiter().GetResult();

            queue.Items.Single().Action();

            Assert.Equal(new[] { saved }, ((SavedNotifications)(object)logic).Saved);
        }

        private sealed class DrawingsWatcher : Welletec.Pilot.Server.ObjectsWatcher.ServerObjectsWatcher
        {
            public readonly List<Guid> Removed = new List<Guid>();

            public DrawingsWatcher(Guid rootId, IServerTypesCache types, IChangesetCompletedNotifier notifier, ICachingLayer objects)
                : base(rootId, types, notifier, objects)
            {
                SetLeafTypeNames(new[] { "drawing" });
                SetFolderTypeNames(new[] { "folder" });
            }

            protected override void HandleAdded(INObject obj) { }
            protected override void HandleUpdated(INObject obj) { }
            protected override void HandleRemoved(Guid id) => Removed.Add(id);
        }

        public class ObjectsById : DispatchProxy
        {
            public Dictionary<Guid, DObject> Objects;

            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == nameof(ICachingLayer.GetObjectAsync) ? Task.FromResult(Objects.TryGetValue((Guid)args[0], out var found) ? found : null) : null;
        }

        public class TypesById : DispatchProxy
        {
            public IReadOnlyDictionary<int, INType> Types;

            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == "get_Types" ? Types : null;
        }

        public class SavedNotifications : DispatchProxy
        {
            public readonly List<DNotificationChangeset> Saved = new List<DNotificationChangeset>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case nameof(IDatabaseLogic.GetNotificationsAsync):
                        return Task.FromResult<IReadOnlyList<DNotificationChangeset>>(Saved.ToList());
                    case nameof(IDatabaseLogic.SaveNotificationAsync):
                        Saved.Add((DNotificationChangeset)args[1]);
                        return Task.CompletedTask;
                    case nameof(IDatabaseLogic.DeleteNotificationsAsync):
                        Saved.Clear();
                        return Task.CompletedTask;
                }
                return null;
            }
        }

        public class Nothing : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
        }

        private sealed class LogicFactory : IDatabaseLogicFactory
        {
            private readonly IDatabaseLogic _logic;
            public LogicFactory(IDatabaseLogic logic) => _logic = logic;
            public IDatabaseLogic Create(IDatabase database) => _logic;
        }

        /// <summary>
        /// Holds queued items until the test runs them.
        /// </summary>
        private sealed class HeldQueue : INotifierQueue
        {
            public readonly List<(DNotificationChangeset Notification, Action Action)> Items = new List<(DNotificationChangeset, Action)>();
            public Action OnNotificationQueued;

            public void Enqueue(int personId, DNotificationChangeset notification, Action action)
            {
                Items.Add((notification, action));
                if (notification != null)
                    OnNotificationQueued?.Invoke();
            }

            public IEnumerable<DNotificationChangeset> Unregister(int personId)
            {
                var pending = Items.Select(x => x.Notification).Where(x => x != null).ToList();
                Items.Clear();
                return pending;
            }

            public void Dispose() { }
        }
    }
}
