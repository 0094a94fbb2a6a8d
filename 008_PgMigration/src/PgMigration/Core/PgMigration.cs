/*
 * Copies one SQLite database, plus its companion messages database, into a PostgreSQL connection,
 * one group of tables at a time. Migrate first checks that the source's stored version equals
 * CurrentVersion, then runs the private Migrate* steps one after another in a fixed order. Each
 * step reads rows with a selector on the SQLite side and writes them with an updater, inserter or
 * creator on the PostgreSQL side. Most steps take a fresh progress reporter from the supplied
 * factory and report a fraction between 0 and 1 per copied row, while console lines mark the
 * stages. Steps for the messages database run synchronously and skip rows rejected for foreign key
 * violations through SafeExecute, and the nested ChangesetUpdaterOld writes changesets as
 * serialized blobs with an upsert.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server;
using Npgsql;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.UpdateScripts;
using PostgresMigration;
// The SQLite source is read with the server's selectors, the target written with the PostgreSQL connector's.
using DatabaseConnector = Welletec.Pilot.Server.DatabaseConnector;
using DatabaseVersionSelector = Welletec.Pilot.Server.DatabaseVersionSelector;
using FAListSelector = Welletec.Pilot.Server.FAListSelector;
using InheritableAccessAllSelector = Welletec.Pilot.Server.InheritableAccessAllSelector;
using ObjectsAllGuidsSelector = Welletec.Pilot.Server.ObjectsAllGuidsSelector;
using ObjectsAllSelectorLimit = Welletec.Pilot.Server.ObjectsAllSelectorLimit;
using ObjectsCountSelector = Welletec.Pilot.Server.ObjectsCountSelector;
using DatabaseIdSelector = Welletec.Pilot.Server.DatabaseIdSelector;
using CounterAllSelector = Welletec.Pilot.Server.CounterAllSelector;
using SettingsAllKeysSelector = Welletec.Pilot.Server.SettingsAllKeysSelector;
using SettingsSelector = Welletec.Pilot.Server.SettingsSelector;
using OrganizationUnitSelector = Welletec.Pilot.Server.OrganizationUnitSelector;
using PersonSelector = Welletec.Pilot.Server.PersonSelector;
using PersonFinder = Welletec.Pilot.Server.PersonFinder;
using RulesAllSelector = Welletec.Pilot.Server.RulesAllSelector;
using ChangesetDataByRuleIdSelector = Welletec.Pilot.Server.ChangesetDataByRuleIdSelector;
using ChangesetSelector = Welletec.Pilot.Server.ChangesetSelector;
using MetadataSelector = Welletec.Pilot.Server.MetadataSelector;
using DisposableCommandBase = Welletec.Pilot.PostgresConnector.DisposableCommandBase;
using FAListEntryInserter = Welletec.Pilot.PostgresConnector.FAListEntryInserter;
using FAMediatorFilesAdder = Welletec.Pilot.PostgresConnector.FAMediatorFilesAdder;
using HistoryItemUpdater = Welletec.Pilot.PostgresConnector.HistoryItemUpdater;
using InheritableAccessUpdater = Welletec.Pilot.PostgresConnector.InheritableAccessUpdater;
using SubscriptionsUpdater = Welletec.Pilot.PostgresConnector.SubscriptionsUpdater;
using DatabaseIdUpdater = Welletec.Pilot.PostgresConnector.DatabaseIdUpdater;
using CounterUpdater = Welletec.Pilot.PostgresConnector.CounterUpdater;
using SettingsUpdater = Welletec.Pilot.PostgresConnector.SettingsUpdater;
using NotificationInserter = Welletec.Pilot.PostgresConnector.NotificationInserter;
using OrganizationUnitUpdater = Welletec.Pilot.PostgresConnector.OrganizationUnitUpdater;
using PersonUpdater = Welletec.Pilot.PostgresConnector.PersonUpdater;
using RuleUpdater = Welletec.Pilot.PostgresConnector.RuleUpdater;
using RuleChangesetDataUpdater = Welletec.Pilot.PostgresConnector.RuleChangesetDataUpdater;
using ChangesetDataUpdater = Welletec.Pilot.PostgresConnector.ChangesetDataUpdater;
using MetadataUpdater = Welletec.Pilot.PostgresConnector.MetadataUpdater;
using DChangeset = Welletec.Pilot.DataClasses.DChangeset;
using ObjectUpdaterOld = Welletec.Pilot.PostgresConnector.UpdateScripts.ObjectUpdaterOld;
using ObjectUpdaterWithLastChange = Welletec.Pilot.PostgresConnector.UpdateScripts.ObjectUpdaterWithLastChange;

namespace PgMigration.Core
{
    public class PgMigration
    {
        /// <summary>
        /// The version number the source database must carry exactly. Migrate compares with != so a
        /// source that is older or newer, for example 20250101, is rejected. The field is public
        /// static and not readonly, so any code can change what Migrate accepts.
        /// </summary>
        public static int CurrentVersion = 20261026;

        /// <summary>
        /// Entry point. fileName names the main SQLite file and is also used to derive the messages
        /// database path. getProgressListener is invoked once per progress-reporting stage, so each
        /// stage gets its own IProgress that starts again from 0. pgConnection is used as given, is
        /// neither opened nor disposed here, and is shared by every step, each awaited one at a
        /// time.
        /// </summary>
        public static async Task Migrate(string fileName, NpgsqlConnection pgConnection, Func<IProgress<double>> getProgressListener)
        {
            using (var connection = new DatabaseConnector().Connect(fileName, false))
            {
                var sqliteVersion = 0;
                // The selector's result is cast to int so it can be compared with CurrentVersion
                // and later written to the target by MigrateDatabaseid.
                using (var versionSelector = new DatabaseVersionSelector(connection.AsConnectionPool()))
                {
                    sqliteVersion = (int)await versionSelector.GetVersionAsync();
                }

                // Nothing has been written to PostgreSQL at this point, so a mismatch stops the
                // run before any target table is touched.
                if (CurrentVersion != sqliteVersion)
                {
                    throw new Exception(string.Format("Version error. Pilot database version is {0}. Expected version is {1}", sqliteVersion, CurrentVersion));
                }

                // Stages run in this fixed order, each finishing before the next starts. The
                // metadata, rules, settings, counter and database id stages take no progress
                // reporter.
                await MigrateMetadata(connection, pgConnection);
                Console.WriteLine("Metadata migrated");

                Console.WriteLine("Changesets migration started...");
                // Changesets are copied before MigrateRules, which writes changeset data tied to
                // rules and links rules to it.
                await MigrateChangesets(connection, pgConnection, getProgressListener.Invoke());
                Console.WriteLine("Changesets migrated");

                await MigrateRules(connection, pgConnection);
                Console.WriteLine("Rules migrated");

                Console.WriteLine("People migration started...");
                await MigratePeople(connection, pgConnection, getProgressListener.Invoke());
                Console.WriteLine("People migrated");

                Console.WriteLine("Org units migration started...");
                await MigrateOrgUnits(connection, pgConnection, getProgressListener.Invoke());
                Console.WriteLine("Org units migrated");

                Console.WriteLine("Notifications migration started...");
                await MigrateNotifications(connection, pgConnection, getProgressListener.Invoke());
                Console.WriteLine("Notifications migrated");

                await MigrateSettings(connection, pgConnection);
                Console.WriteLine("Settings migrated");

                await MigrateCounter(connection, pgConnection);
                Console.WriteLine("Counters migrated");

                // The argument order here is PostgreSQL first, then SQLite, unlike the other
                // steps. The version written is the one read from the source, which the check
                // above has made equal to CurrentVersion.
                await MigrateDatabaseid(pgConnection, connection, sqliteVersion);

                // Objects are copied after people, org units, settings and counters, and before
                // access, history, file archive data and external tasks.
                Console.WriteLine("Objects migration started...");
                await MigrateObjects(connection, pgConnection, getProgressListener.Invoke());
                Console.WriteLine("Objects migrated");

                Console.WriteLine("Access migration started...");
                await MigrateInheritableAccess(connection, pgConnection, getProgressListener.Invoke());
                Console.WriteLine("Access migrated");

                Console.WriteLine("History migration started...");
                await MigrateHistory(connection, pgConnection, getProgressListener.Invoke());
                Console.WriteLine("History migrated");

                Console.WriteLine("File archive information migration started...");
                await MigrateFA(connection, pgConnection, getProgressListener.Invoke());
                Console.WriteLine("File archive information migrated");

                Console.WriteLine("External tasks migration started...");
                await MigrateExternalTasks(connection, pgConnection, getProgressListener.Invoke());
                Console.WriteLine("External tasks migrated");

                // Chats live in a separate SQLite file. This connection is created and opened here
                // and disposed when the chat stages finish, while the main connection stays open
                // until the end. If the factory returns null the cast yields null, and
                // SetConnection throws on it.
                using (var messagesConnection = (SQLiteConnection)new SQLiteFactory().CreateConnection())
                {
                    // The messages database path is derived by DatabaseSettings from the main file
                    // name.
                    SetConnection(DatabaseSettings.GetMessagesDatabaseFilename(fileName), messagesConnection);
                    Console.WriteLine("Chats migration started...");
                    // These five chat stages are synchronous: each blocks on the updater's task. A
                    // foreign key violation on one row is printed and that row is skipped, so the
                    // run continues.
                    MigrateChats(messagesConnection, pgConnection, getProgressListener.Invoke());
                    Console.WriteLine("Chats migrated");

                    Console.WriteLine("Chat members migration started...");
                    MigrateChatMembers(messagesConnection, pgConnection, getProgressListener.Invoke());
                    Console.WriteLine("Chat members migrated");

                    Console.WriteLine("Messages migration started...");
                    MigrateMessages(messagesConnection, pgConnection, getProgressListener.Invoke());
                    Console.WriteLine("Messages migrated");

                    Console.WriteLine("Messages notifications migration started...");
                    MigrateMessagePerson(messagesConnection, pgConnection, getProgressListener.Invoke());
                    Console.WriteLine("Messages notifications migrated");

                    Console.WriteLine("Relations migration started...");
                    MigrateRelations(messagesConnection, pgConnection, getProgressListener.Invoke());
                    Console.WriteLine("Relations migrated");
                }
                // The last step, run after every table is filled, removes the identity property
                // from the id column of dbp.changesets. With IF EXISTS, PostgreSQL issues a notice
                // instead of an error when the column is not an identity column.
                var sql = "ALTER TABLE dbp.changesets ALTER COLUMN id DROP IDENTITY IF EXISTS;";
                using (var command = new NpgsqlCommand(sql, pgConnection))
                    await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Copies chat relations, each a pair whose Item1 and Item2 are passed unchanged to the
        /// updater. Progress reports i/max after each row, including rows skipped by SafeExecute,
        /// so the last report is 1 for a non-empty list. With an empty list the loop body never
        /// runs and nothing is reported.
        /// </summary>
        private static void MigrateRelations(SQLiteConnection messagesConnection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            using (var relationsSelector = new RelationsSelector(messagesConnection))
            using (var updater = new ChatRelationUpdater(pgConnection))
            {
                var relations = relationsSelector.Select();
                var max = relations.Count;
                var i = 0;
                foreach (var dChatRelation in relations)
                {
                    // GetAwaiter().GetResult() blocks and rethrows the task's original exception
                    // unwrapped, not as an AggregateException, which lets SafeExecute's catch for
                    // PostgresException match it.
                    SafeExecute(() =>
                    {
                        updater.UpdateAsync(dChatRelation.Item1, dChatRelation.Item2).GetAwaiter().GetResult();
                    });
                    i++;
                    progress.Report((double)i / max);
                }
            }
        }

        /// <summary>
        /// Runs a synchronous action and tolerates one kind of failure: a PostgresException whose
        /// SqlState is the foreign key violation code is written to the console and swallowed. Any
        /// other PostgresException is rethrown by the bare throw with its stack trace intact, and
        /// other exception types are not caught at all.
        /// </summary>
        private static void SafeExecute(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (PostgresException e)
            {
                if (e.SqlState != PostgresErrorCodes.ForeignKeyViolation)// Foreign key error
                    throw;

                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Copies per-person message state: person, message and chat ids, the unread flag, the date
        /// and the sent flag. Date is converted to UTC on the loaded object before it is passed to
        /// the updater.
        /// </summary>
        private static void MigrateMessagePerson(SQLiteConnection messagesConnection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            using (var messagesSelector = new MessagePersonSelector(messagesConnection))
            using (var updater = new MessagePersonUpdater(pgConnection))
            {
                var messages = messagesSelector.Select();
                var max = messages.Count;
                var i = 0;
                foreach (var message in messages)
                {
                    // ToUniversalTime treats a DateTime whose Kind is Local or Unspecified as
                    // machine-local time. For example, 12:00 Unspecified on a machine at UTC+3
                    // becomes 09:00 UTC, while a value already of Kind Utc is left unchanged.
                    message.Date = message.Date.ToUniversalTime();
                    SafeExecute(() =>
                    {
                        updater.UpdateAsync(message.PersonId, message.MessageId, message.ChatId, message.MarkAsUnread, message.Date, message.IsSent).GetAwaiter().GetResult();
                    });
                    i++;
                    progress.Report((double)i / max);
                }
            }
        }

        /// <summary>
        /// Copies chat messages one by one after converting both of their dates to UTC. Rows
        /// rejected for a foreign key violation are skipped.
        /// </summary>
        private static void MigrateMessages(SQLiteConnection messagesConnection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            using (var messagesSelector = new MessagesSelector(messagesConnection))
            using (var updater = new MessageUpdater(pgConnection))
            {
                var messages = messagesSelector.Select();
                var max = messages.Count;
                var i = 0;
                foreach (var message in messages)
                {
                    // ServerDate is nullable; a message without a server date keeps it null.
                    message.ServerDate = message.ServerDate?.ToUniversalTime();
                    // LocalDate is not nullable here, so it is always converted.
                    message.LocalDate = message.LocalDate.ToUniversalTime();
                    SafeExecute(() =>
                    {
                        updater.UpdateAsync(message).GetAwaiter().GetResult();
                    });
                    i++;
                    progress.Report((double)i / max);
                }
            }
        }

        /// <summary>
        /// Copies chat members, loaded with Load rather than Select. DateUpdatedUtc is passed
        /// through ToUniversalTime, which leaves it unchanged only when its Kind is already Utc.
        /// </summary>
        private static void MigrateChatMembers(SQLiteConnection messagesConnection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            using (var selector = new MembersSelector(messagesConnection))
            using (var updater = new ChatMemberUpdater(pgConnection))
            {
                var members = selector.Load();
                var max = members.Count;
                var i = 0;
                foreach (var dChatMember in members)
                {
                    dChatMember.DateUpdatedUtc = dChatMember.DateUpdatedUtc.ToUniversalTime();
                    SafeExecute(() =>
                    {
                        updater.UpdateAsync(dChatMember).GetAwaiter().GetResult();
                    });
                    i++;
                    progress.Report((double)i / max);
                }
            }
        }

        /// <summary>
        /// Copies chats, the first of the messages-database stages, converting CreationDateUtc with
        /// ToUniversalTime before each write.
        /// </summary>
        private static void MigrateChats(SQLiteConnection messagesConnection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            using (var selector = new ChatsSelector(messagesConnection))
            using (var updater = new ChatUpdater(pgConnection))
            {
                var chats = selector.Select();
                var max = chats.Count;
                var i = 0;
                foreach (var dChat in chats)
                {
                    dChat.CreationDateUtc = dChat.CreationDateUtc.ToUniversalTime();
                    SafeExecute(() =>
                    {
                        updater.UpdateAsync(dChat).GetAwaiter().GetResult();
                    });
                    i++;
                    progress.Report((double)i / max);
                }
            }
        }

        /// <summary>
        /// Configures the given SQLite connection for fileName with WAL journal mode, 4096-byte
        /// pages and a cache size of 10000, then opens it. The caller keeps ownership and disposes
        /// the connection.
        /// </summary>
        private static void SetConnection(string fileName, SQLiteConnection connection)
        {
            var builder = new SQLiteConnectionStringBuilder
            {
                DataSource = fileName,
                PageSize = 4096,
                CacheSize = 10000,
                JournalMode = SQLiteJournalModeEnum.Wal,
            };

            // This check runs after the builder is made but before the connection is touched, so a
            // factory that returned null yields this exception instead of a
            // NullReferenceException.
            if (connection == null)
            {
                throw new Exception("Failed to create sqlite connection");
            }

            connection.ConnectionString = builder.ConnectionString;
            connection.Open();
        }

        /// <summary>
        /// Copies file archive data in two phases. First the list of entries is copied, with
        /// progress reports and modification dates converted to UTC. Then the mediator links of
        /// file id, object id and archive id are copied, with no progress reports.
        /// </summary>
        private static async Task MigrateFA(SQLiteConnection connection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            using (var faSelector = new FAListSelector(connection.AsConnectionPool()))
            using (var faUpdater = new FAListEntryInserter(pgConnection))
            {
                var faList = await faSelector.SelectAsync();
                double max = faList.Count;
                double i = 0;
                // Each tuple is deconstructed by position, so the order of file id, name, date and
                // deleted flag must match the selector's tuple order.
                foreach (var (fileId, filename, dateModified, isDeleted) in faList)
                {
                    var modified = dateModified;
                    await faUpdater.InsertAsync(fileId, filename, modified.ToUniversalTime(), isDeleted);
                    progress.Report(++i / max);
                }
            }

            // FAMediatorSelector takes the raw SQLite connection, not the AsConnectionPool wrapper
            // used by the selector above.
            using (var faMediatorSelector = new FAMediatorSelector(connection))
            using (var faMediatorUpdater = new FAMediatorFilesAdder(pgConnection))
            {
                var faFiles = faMediatorSelector.Select();
                foreach (var faMediatorItem in faFiles)
                {
                    await faMediatorUpdater.AddAsync(faMediatorItem.FileId, faMediatorItem.ObjectId, faMediatorItem.FaId);
                }
            }
        }

        /// <summary>
        /// Streams history items through Enumerate rather than loading them into one list. The
        /// total used for progress comes from a separate count query.
        /// </summary>
        private static async Task MigrateHistory(SQLiteConnection connection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            using (var historyCountSelector = new HistoryCountSelector(connection))
            using (var history = new HistoryItemsAllSelectorLimit(connection))
            using (var historyItemUpdater = new HistoryItemUpdater(pgConnection))
            {
                double max = historyCountSelector.Select();
                double i = 0;
                foreach (var item in history.Enumerate(CancellationToken.None))
                {
                    var time = item.Created;
                    // Created is converted to UTC in place on the item before it is written.
                    item.Created = time.ToUniversalTime();
                    await historyItemUpdater.UpdateAsync(item);
                    progress.Report(++i / max);
                }
            }
        }

        /// <summary>
        /// Copies inheritable access entries with one update per key, whose value is turned into a
        /// list with AsList.
        /// </summary>
        private static async Task MigrateInheritableAccess(SQLiteConnection connection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            using (var accessLoader = new InheritableAccessAllSelector(connection.AsConnectionPool()))
            using (var accessUpdater = new InheritableAccessUpdater(pgConnection, true))
            {
                var inheritableAccessData = await accessLoader.SelectAsync();
                double max = inheritableAccessData.Count;
                double i = 0;
                foreach (var entry in inheritableAccessData)
                {
                    await accessUpdater.UpdateAsync(entry.Key, entry.Value.AsList());
                    progress.Report(++i / max);
                }
            }
        }

        /// <summary>
        /// Copies every object through three PostgreSQL writers: the full object, then its
        /// LastChange column, then one subscription row per subscriber. Progress counts objects,
        /// not subscriptions, so an object with 5 subscribers still advances the bar by one step.
        /// </summary>
        private static async Task MigrateObjects(SQLiteConnection connection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            using (var objectGuidSelector = new ObjectsAllGuidsSelector(connection.AsConnectionPool()))
            using (var objectsSelector = new ObjectsAllSelectorLimit(connection.AsConnectionPool()))
            using (var objCountSelector = new ObjectsCountSelector(connection.AsConnectionPool()))
            using (var objectUpdater = new ObjectUpdaterOld(pgConnection))
            using (var lastChangeUpdater = new ObjectUpdaterWithLastChange(pgConnection))
            using (var subscriptionUpdater = new SubscriptionsUpdater(pgConnection))
            {
                // The total comes from a separate count query, while the objects themselves are
                // enumerated by EnumerateToUpdate, which receives the guid selector.
                double count = await objCountSelector.SelectAsync();
                int i = 0;
                foreach (var o in objectsSelector.EnumerateToUpdate(objectGuidSelector, CancellationToken.None))
                {
                    await objectUpdater.UpdateAsync(o);
                    // The PostgreSQL reader takes LastChange from its column, not from the blob.
                    await lastChangeUpdater.UpdateAsync(o.Id, o.LastChange);
                    foreach (var subscriber in o.Subscribers)
                    {
                        await subscriptionUpdater.UpdateAsync(o.Id, subscriber);
                    }
                    i++;
                    progress.Report(i / count);
                }
            }
        }

        /// <summary>
        /// Writes the database id read from the source, and the source version, to the target.
        /// </summary>
        private static async Task MigrateDatabaseid(NpgsqlConnection pgConnection, SQLiteConnection connection, int sqliteVersion)
        {
            using (var databaseIdUpdater = new DatabaseIdUpdater(pgConnection))
            using (var databaseIdSelector = new DatabaseIdSelector(connection.AsConnectionPool()))
            using (var versionUpdater = new DatabaseVersionUpdater(pgConnection))
            {
                var id = await databaseIdSelector.GetIdAsync();
                await databaseIdUpdater.UpdateAsync(id);
                await versionUpdater.UpdateAsync(sqliteVersion);
            }
        }

        /// <summary>
        /// Copies all counters one at a time. No progress is reported.
        /// </summary>
        private static async Task MigrateCounter(SQLiteConnection connection, NpgsqlConnection pgConnection)
        {
            using (var countersSelector = new CounterAllSelector(connection.AsConnectionPool()))
            using (var counterUpdater = new CounterUpdater(pgConnection))
            {
                foreach (var counter in await countersSelector.SelectAsync())
                {
                    await counterUpdater.UpdateAsync(counter);
                }
            }
        }

        /// <summary>
        /// Copies settings key by key. The key list is loaded first, then each value is read from
        /// SQLite with its own query and written at once, so each key costs one read and one write.
        /// </summary>
        private static async Task MigrateSettings(SQLiteConnection connection, NpgsqlConnection pgConnection)
        {
            using (var settingKeysLoader = new SettingsAllKeysSelector(connection.AsConnectionPool()))
            using (var settingsUpdater = new SettingsUpdater(pgConnection))
            using (var settingsLoader = new SettingsSelector(connection.AsConnectionPool()))
            {
                foreach (var settingKey in await settingKeysLoader.SelectAsync())
                {
                    await settingsUpdater.UpdateAsync(settingKey, await settingsLoader.SelectAsync(settingKey));
                }
            }
        }

        /// <summary>
        /// Copies notifications as (person id, notification) pairs, inserting one pair at a time
        /// and reporting progress after each.
        /// </summary>
        private static async Task MigrateNotifications(SQLiteConnection connection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            using (var notificationsSelector = new NotificationAllSelector(connection.AsConnectionPool()))
            using (var notificationUpdater = new NotificationInserter(pgConnection))
            {
                var allNotifications = await notificationsSelector.SelectAsync();
                double max = allNotifications.Count;
                double i = 0;
                foreach (var (personId, notification) in allNotifications)
                {
                    await notificationUpdater.InsertAsync(personId, notification);
                    progress.Report(++i / max);
                }
            }
        }

        /// <summary>
        /// Copies organisation units one at a time, reporting progress after each.
        /// </summary>
        private static async Task MigrateOrgUnits(SQLiteConnection connection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            using (var orgUnitsSelector = new OrganizationUnitSelector(connection.AsConnectionPool()))
            using (var orgUnitUpdater = new OrganizationUnitUpdater(pgConnection))
            {
                var orgUnits = await orgUnitsSelector.SelectAsync();
                double max = orgUnits.Count;
                double i = 0;
                foreach (var orgUnit in orgUnits)
                {
                    await orgUnitUpdater.UpdateAsync(orgUnit);
                    progress.Report(++i / max);
                }
            }
        }

        /// <summary>
        /// Copies people. The login is looked up separately for each person by id, and the first
        /// element of the finder's tuple is ignored, so each person costs one extra SQLite query.
        /// </summary>
        private static async Task MigratePeople(SQLiteConnection connection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            using (var peopleSelector = new PersonSelector(connection.AsConnectionPool()))
            using (var personFinder = new PersonFinder(connection.AsConnectionPool()))
            using (var personUpdater = new PersonUpdater(pgConnection))
            {
                var allPeople = await peopleSelector.SelectAsync();
                double i = 0;
                double max = allPeople.Count;
                foreach (var person in allPeople)
                {
                    var (_, login) = await personFinder.SelectAsync(person.Id);
                    await personUpdater.UpdateAsync(person, login);
                    progress.Report(++i / max);
                }
            }
        }

        /// <summary>
        /// For each rule, writes the rule, then each changeset data record tied to it, then a link
        /// from the rule to each record by its Identity. Because all records are written before any
        /// link, every record is already in the target when its link is added.
        /// </summary>
        private static async Task MigrateRules(SQLiteConnection connection, NpgsqlConnection pgConnection)
        {
            using (var rulesSelector = new RulesAllSelector(connection.AsConnectionPool()))
            using (var ruleChangesetSelector = new ChangesetDataByRuleIdSelector(connection.AsConnectionPool()))
            using (var rulesUpdater = new RuleUpdater(pgConnection))
            using (var ruleChangesetUpdater = new RuleChangesetDataUpdater(pgConnection))
            using (var changesetDataUpdater = new ChangesetDataUpdater(pgConnection))
            {
                var rules = await rulesSelector.SelectAsync();

                foreach (var rule in rules)
                {
                    await rulesUpdater.UpdateAsync(rule);

                    var ruleDatas = await ruleChangesetSelector.SelectAsync(rule.Id);
                    foreach (var dChangesetData in ruleDatas)
                    {
                        await changesetDataUpdater.UpdateAsync(dChangesetData);
                    }

                    // The rule's changeset data is read from SQLite a second time before the links
                    // are written. The links use only each record's Identity.
                    ruleDatas = await ruleChangesetSelector.SelectAsync(rule.Id);
                    foreach (var changesetData in ruleDatas)
                    {
                        await ruleChangesetUpdater.UpdateAsync(rule.Id, changesetData.Identity);
                    }
                }
            }
        }

        /// <summary>
        /// Loads all changesets into one list, then upserts them in order with the nested
        /// ChangesetUpdaterOld. An explicit 0 is reported first, so an empty list still reports
        /// once.
        /// </summary>
        private static async Task MigrateChangesets(SQLiteConnection connection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            using (var changesetsSelector = new ChangesetSelector(connection.AsConnectionPool()))
            using (var changesetsUpdater = new ChangesetUpdaterOld(pgConnection))
            {
                // The selector is called with bounds 0 and long.MaxValue, and the whole result is
                // held in memory before any write.
                var changesets = await changesetsSelector.SelectAsync(0, long.MaxValue);
                var i = 0;
                progress.Report(0);
                foreach (var changeset in changesets)
                {
                    await changesetsUpdater.UpdateAsync(changeset);
                    i++;
                    progress.Report((double)i / changesets.Count);
                }
            }
        }

        /// <summary>
        /// Copies the metadata as one unit: a single select and a single update.
        /// </summary>
        private static async Task MigrateMetadata(SQLiteConnection connection, NpgsqlConnection pgConnection)
        {
            using (var metaSelector = new MetadataSelector(connection.AsConnectionPool()))
            using (var metaUpdater = new MetadataUpdater(pgConnection))
            {
                var meta = await metaSelector.SelectAsync();
                await metaUpdater.UpdateAsync(meta);
            }
        }

        /// <summary>
        /// Copies external tasks field by field into the creator. The dates are passed as loaded,
        /// with no ToUniversalTime call. Progress starts at 0, so an empty task list still reports
        /// once.
        /// </summary>
        private static async Task MigrateExternalTasks(SQLiteConnection connection, NpgsqlConnection pgConnection, IProgress<double> progress)
        {
            // ExternalTasksSelector takes the raw SQLite connection and is read with a synchronous
            // Select.
            using (var externalTaskListSelector = new ExternalTasksSelector(connection))
            using (var externalTaskCreator = new ExternalTaskCreator(pgConnection))
            {
                var tasks = externalTaskListSelector.Select();
                double i = 0, count = tasks.Count;
                progress.Report(0);
                foreach (var dExternalTask in tasks)
                {
                    await externalTaskCreator.CreateAsync(
                        dExternalTask.Id,
                        dExternalTask.ObjectId,
                        dExternalTask.ProjectId,
                        dExternalTask.SourceId,
                        dExternalTask.Type,
                        dExternalTask.InitiatorId,
                        dExternalTask.DateCreated,
                        dExternalTask.DateStarted,
                        dExternalTask.DateFinished,
                        dExternalTask.Handler,
                        dExternalTask.TaskData,
                        dExternalTask.Progress,
                        dExternalTask.Additional,
                        dExternalTask.IsCanceled,
                        dExternalTask.GroupId);
                    progress.Report(++i / count);
                }
            }
        }


        /// <summary>
        /// Writes one DChangeset per call with a parameter set built once. The constructor creates
        /// the three parameters and attaches them to the base command, and UpdateAsync fills them
        /// and executes. Because the parameter objects are shared, calls must be awaited one at a
        /// time, as MigrateChangesets does.
        /// </summary>
        public class ChangesetUpdaterOld : DisposableCommandBase
        {
            private readonly NpgsqlConnection _connection;
            /// <summary>
            /// An upsert: a row whose id already exists has its data and identity overwritten, so
            /// running the migration again against the same target replaces changesets instead of
            /// failing on the id conflict. The table name has no schema prefix and resolves through
            /// the connection's search path.
            /// </summary>
            private const string COMMAND = "INSERT INTO changesets (id, identity, data) VALUES (@id,@identity,@data) ON CONFLICT (id) DO UPDATE SET data = excluded.data, identity = excluded.identity";

            private readonly NpgsqlParameter _paramId;
            private readonly NpgsqlParameter _paramIdentity;
            private readonly NpgsqlParameter _paramData;

            public ChangesetUpdaterOld(NpgsqlConnection connection)
            : base(connection, COMMAND)
            {
                _connection = connection;
                _paramId = new NpgsqlParameter { DbType = DbType.Int64, ParameterName = "@id" };
                _paramIdentity = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@identity" };
                _paramData = new NpgsqlParameter { DbType = DbType.Binary, ParameterName = "@data" };

                _command.Parameters.Add(_paramId);
                _command.Parameters.Add(_paramIdentity);
                _command.Parameters.Add(_paramData);
            }

            /// <summary>
            /// Id is sent as Int64 and Identity as Guid, while the data column receives the
            /// changeset serialised with ProtoSerializer.
            /// </summary>
            public async Task UpdateAsync(DChangeset changeset)
            {
                _paramId.Value = changeset.Id;
                _paramIdentity.Value = changeset.Identity;
                using (var stream = new MemoryStream())
                {
                    // The changeset is serialised into a memory buffer, and ToArray copies the
                    // whole buffer into the byte array bound to @data.
                    ProtoSerializer.Serialize(stream, changeset);
                    stream.Position = 0;
                    _paramData.Value = stream.ToArray();
                }
                await _command.ExecuteNonQueryAsync();
            }
        }
    }
}
