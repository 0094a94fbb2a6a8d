/*
 * Turns user activity into journal records, each a DUserAction that is written to an
 * IJournalStorage. Covered events include license use and release, failed logins, snapshot
 * deletion, organisation unit and person edits, file reads, metadata changes and parsed
 * changesets. Each record follows the same pattern: build the action, stop if its EventKind is in
 * the ignore set, attach typed additional data, and pass a context to the matching method on the
 * processors adapter. Any strings the adapter returns are joined with newlines into
 * PluginAdditional before the record is stored. The logger is created with the current user's
 * login and address, and several methods use these in place of a per-call address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Extensions;
using Welletec.Pilot.Server.Journal;
using log4net;


namespace Welletec.Pilot.Server
{
    /// <summary>
    /// One instance is tied to a single current user, because the login and address are fixed when
    /// it is constructed. Every public Log method stores zero or more DUserAction records through
    /// the storage it is given and keeps no other state between calls.
    /// </summary>
    public class UserActionLogger : IUserActionLogger
    {
        /// <summary>
        /// A static log4net logger. In the code shown it is used only to report slow changeset
        /// plugin processing in LogAsync.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof (UserActionLogger));
        /// <summary>
        /// Holds a factory, not a cache. It is invoked on every LogAsync call, so each parse uses
        /// whatever types cache the factory returns at that moment.
        /// </summary>
        private readonly Func<ITypesCache> _getTypesCache;
        /// <summary>
        /// Receives a context for every record that is not ignored, and returns strings that end up
        /// in PluginAdditional.
        /// </summary>
        private readonly UserActionProcessorsAdapter _actionProcessorsAdapter;
        /// <summary>
        /// The current user's login. It fills AdminLogin and ChangedBy and serves as the acting
        /// login in contexts for org unit, position, metadata and person changes.
        /// </summary>
        private readonly string _login;
        /// <summary>
        /// The current user's address. File read, org unit, metadata and person change records use
        /// it as Ip, while other methods take an address argument instead.
        /// </summary>
        private readonly string _address;

        /// <summary>
        /// No argument is checked for null. A null ignore set is allowed, because every check
        /// treats null as "log every kind".
        /// </summary>
        public UserActionLogger(Func<ITypesCache> getTypesCache,  UserActionProcessorsAdapter actionProcessorsAdapter, string currentUserLogin, string currentUserAddress, HashSet<EventKind> ignoreUserActionsLogging)
        {
            _actionProcessorsAdapter = actionProcessorsAdapter;
            _login = currentUserLogin;
            _address = currentUserAddress;
            IgnoreUserActionLogger = ignoreUserActionsLogging;
            _getTypesCache = getTypesCache;
        }

        /// <summary>
        /// Event kinds that must not be journalled. When a kind is in the set, the record is
        /// dropped before the adapter is called, so plugins never see that event either.
        /// </summary>
        public HashSet<EventKind> IgnoreUserActionLogger { get; }

        /// <summary>
        /// Records one license consumption by the given person. The person must be non-null because
        /// its Id and Login are read.
        /// </summary>
        public async Task LogLicenseConsumingAsync(IJournalStorage storage, DateTime dateTime, Guid sessionId, int licenseType, INPerson person, string address, int consumedCount)
        {
            var action = new DUserAction
            {
                EventKind = EventKind.AddingLicense,
                ServerDateTime = dateTime,
                PersonId = person.Id,
                Ip = address,
            };

            // The ignore check runs after the action is built but before additional data and the
            // plugin call, so ignored events cost no adapter work.
            if (IgnoreUserActionLogger != null && IgnoreUserActionLogger.Contains(action.EventKind))
            {
                return;
            }

            // The additional data carries the license type, consumed count and session id, so one
            // journal entry can be tied to its session.
            action.SetAdditionalData(new DConsumedLicenseActionAdditional
            {
                LicenseType = licenseType,
                ConsumedCount = consumedCount,
                SessionId = sessionId,
            });

            // The adapter is called on a thread-pool thread through Task.Run, which keeps
            // synchronous plugin work off the caller's thread. Its result must be enumerable: a
            // null result would throw on Any().
            var pluginChanges = await Task.Run(() => _actionProcessorsAdapter.ProcessLicense(new LicenseContext(action.EventKind, dateTime, person.Login, address, licenseType, sessionId, person.Id)));
            // PluginAdditional is set only when plugins returned at least one string. With none,
            // it keeps its default value.
            if (pluginChanges.Any())
            {
                // For example, the results "a" and "b" become "a" followed by a newline and then
                // "b".
                action.PluginAdditional = string.Join(Environment.NewLine, pluginChanges);
            }

            // Storage is written only after the plugin step, so the stored record includes the
            // plugin output.
            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// Does the same as LogLicenseConsumingAsync but with EventKind.ReleasingLicense. The
        /// ignore check and the context therefore use the releasing kind.
        /// </summary>
        public async Task LogLicenseReleasingAsync(IJournalStorage storage, DateTime dateTime, Guid sessionId, int licenseType, INPerson person, string address, int consumedCount)
        {
            var action = new DUserAction
            {
                EventKind = EventKind.ReleasingLicense,
                ServerDateTime = dateTime,
                PersonId = person.Id,
                Ip = address,
            };

            // Releasing has its own event kind, so it can be ignored on its own while consumption
            // is still logged.
            if (IgnoreUserActionLogger != null && IgnoreUserActionLogger.Contains(action.EventKind))
            {
                return;
            }

            action.SetAdditionalData(new DConsumedLicenseActionAdditional
            {
                LicenseType = licenseType,
                ConsumedCount = consumedCount,
                SessionId = sessionId,
            });

            // The same ProcessLicense entry point handles both directions, and plugins tell them
            // apart by the EventKind in LicenseContext.
            var pluginChanges = await Task.Run(() => _actionProcessorsAdapter.ProcessLicense(new LicenseContext(action.EventKind, dateTime, person.Login, address, licenseType, sessionId, person.Id)));
            if (pluginChanges.Any())
            {
                action.PluginAdditional = string.Join(Environment.NewLine, pluginChanges);
            }

            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// Logs a failed authentication. The exception must be non-null, because its Message is
        /// read both for ErrorString and for the plugin context.
        /// </summary>
        public async Task LogAuthenticationErrorAsync(IJournalStorage storage, DateTime dateTime, string login, Exception ex, string address)
        {
            // No PersonId is set, because a failed login has no known person. The attempted login
            // is stored in the additional data instead.
            var action = new DUserAction
            {
                EventKind = EventKind.AuthenticationError,
                ServerDateTime = dateTime,
                Ip = address,
                ErrorString = ex.Message,
            };

            // The same ignore rule as the other methods: a null set means the event is always
            // logged.
            if (IgnoreUserActionLogger != null && IgnoreUserActionLogger.Contains(action.EventKind))
            {
                return;
            }

            // The attempted login is kept here because ErrorString holds only the exception
            // message.
            action.SetAdditionalData(new DAuthenticationErrorAdditional { Login = login });

            // The plugin context gets only the exception message, not the full exception.
            var pluginChanges = await Task.Run(() => _actionProcessorsAdapter.ProcessAuthentication(new AuthenticationContext(action.EventKind, dateTime, login, address, ex.Message)));
            if (pluginChanges.Any())
            {
                action.PluginAdditional = string.Join(Environment.NewLine, pluginChanges);
            }

            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// Writes one record per deletion result, each with its own ObjectId and deleted count. An
        /// empty sequence writes nothing.
        /// </summary>
        public async Task LogSnapshotsDeletionAsync(IJournalStorage storage, DateTime dateTime, IEnumerable<SnapshotsDeletionResult> snapshotsDeletionResults, string address, INPerson person)
        {
            // Results are processed one after another, and each record is stored before the next
            // plugin call starts.
            foreach (var snapshotsDeletionResult in snapshotsDeletionResults)
            {
                var action = new DUserAction
                {
                    EventKind = EventKind.SnapshotsDeleting,
                    ServerDateTime = dateTime,
                    PersonId = person.Id,
                    Ip = address,
                    ObjectId = snapshotsDeletionResult.ObjectId,
                };
                // Every action in the loop has the same kind, so if SnapshotsDeleting is ignored
                // the method returns on the first result and no record is written.
                if (IgnoreUserActionLogger != null && IgnoreUserActionLogger.Contains(action.EventKind))
                {
                    return;
                }

                // The count of deleted snapshots for this object is stored, not the ids of the
                // snapshots.
                action.SetAdditionalData(new DSnapshotsDeletionAdditional { DeletedSnapshotsCount = snapshotsDeletionResult.DeletedSnapshotsCount });
                // Each result gets its own plugin call, so for N results the adapter is called N
                // times.
                var pluginChanges = await Task.Run(() => _actionProcessorsAdapter.ProcessSnapshotsDeletion(new SnapshotContext(action.EventKind, dateTime, person.Login, address, snapshotsDeletionResult.ObjectId, snapshotsDeletionResult.DeletedSnapshotsCount)));
                if (pluginChanges.Any())
                {
                    action.PluginAdditional = string.Join(Environment.NewLine, pluginChanges);
                }
                // Each record is stored inside the loop. If a later iteration fails, the records
                // already stored remain.
                await storage.AddUserActionAsync(action);
            }
        }

        public async Task LogOrgUnitChangeAsync(IJournalStorage storage, DateTime dateTime, INOrganisationUnit old, INOrganisationUnit @new, INPerson changedByPerson)
        {
            // The attribute diff is logged first, as at most one record. The person-related
            // records follow as separate entries.
            await LogOrgUnitAttrChangeAsync(storage, dateTime, old, @new, changedByPerson);
            // -1 stands for "no person". A missing old unit is treated as having no person, so any
            // person on the new unit is logged as added.
            var oldPerson = old?.Person ?? -1;
            // This reads @new directly, so a null @new throws here, if the attribute diff has not
            // already thrown.
            var newPerson = @new.Person;


            // No records are written when the main person is unchanged. When the person is
            // swapped, for example from 5 to 7, two records result: 7 added and 5 removed.
            if (oldPerson != newPerson)
            {
                // The addition is logged only when the new unit actually has a person. Clearing
                // the person produces only a removal record.
                if (newPerson != -1)
                {
                    var actionPersonAdded = new DUserAction
                                            {
                                                EventKind = EventKind.OrgUnitChanged,
                                                ServerDateTime = dateTime,
                                                Ip = _address,
                                                PersonId = changedByPerson?.Id ?? -1,
                                            };
                    await LogPositionChangeAsync(storage, actionPersonAdded,
                                                 new DPersonOnPositionData
                                                 {
                                                     PositionId = @new.Id,
                                                     Person = newPerson,
                                                 },
                                                 additionalData => { additionalData.PersonId = newPerson; });
                }

                // The removal record uses @new.Id as the position, which is the same unit as old.
                if (oldPerson != -1)
                {
                    var actionPersonRemoved = new DUserAction
                                              {
                                                  EventKind = EventKind.OrgUnitChanged,
                                                  ServerDateTime = dateTime,
                                                  Ip = _address,
                                                  PersonId = changedByPerson?.Id ?? -1,
                                              };
                    // LogPositionChangeAsync applies the same ignore check again.
                    if (IgnoreUserActionLogger == null || !IgnoreUserActionLogger.Contains(actionPersonRemoved.EventKind))
                    {
                        await LogPositionChangeAsync(storage, actionPersonRemoved,
                                                     new DPersonOnPositionData
                                                     {
                                                         PositionId = @new.Id,
                                                         Person = oldPerson,
                                                         IsRemoving = true,
                                                     },
                                                     additionalData =>
                                                     {
                                                         additionalData.PersonId = oldPerson;
                                                         additionalData.IsRemoving = true;
                                                     });
                    }
                }
            }

            // Compares vice persons and permanent vice persons as one combined set. For example,
            // old vice {1,2} with permanent {3}, and new vice {2} with permanent {3,4}, gives
            // added {4}. Union and Except remove duplicates, so an id that moves from vice to
            // permanent counts as neither added nor removed.
            var addedVicePersonIds = old != null
                                         ? @new.VicePersons.Union(@new.PermanentVicePersons).Except(old.VicePersons.Union(old.PermanentVicePersons)).ToList()
                                         : @new.VicePersons.Union(@new.PermanentVicePersons).ToList();
            foreach (var addedVicePersonId in addedVicePersonIds)
            {
                var actionVicePersonAdded = new DUserAction
                                            {
                                                EventKind = EventKind.OrgUnitChanged,
                                                ServerDateTime = dateTime,
                                                Ip = _address,
                                                PersonId = changedByPerson?.Id ?? -1,
                                            };
                await LogPositionChangeAsync(storage, actionVicePersonAdded,
                                             new DPersonOnPositionData
                                             {
                                                 PositionId = @new.Id,
                                                 VicePeople = new DVicePeopleData { Ids = { addedVicePersonId } },
                                             },
                                             additionalData =>
                                             {
                                                 additionalData.PersonId = addedVicePersonId;
                                                 additionalData.IsVice = true;
                                             });
            }

            // With no old unit there is nothing to remove, so the empty array skips the loop. In
            // the example above, removed is {1}.
            var removedVicePersonIds = old?.VicePersons.Union(old.PermanentVicePersons).Except(@new.VicePersons.Union(@new.PermanentVicePersons)) ?? Array.Empty<int>();
            foreach (var removedVicePersonId in removedVicePersonIds)
            {
                var actionVicePersonRemoved = new DUserAction
                                              {
                                                  EventKind = EventKind.OrgUnitChanged,
                                                  ServerDateTime = dateTime,
                                                  Ip = _address,
                                                  PersonId = changedByPerson?.Id ?? -1,
                                              };
                await LogPositionChangeAsync(storage, actionVicePersonRemoved,
                                             new DPersonOnPositionData
                                             {
                                                 PositionId = @new.Id,
                                                 VicePeople = new DVicePeopleData { Ids = { removedVicePersonId } },
                                                 IsRemoving = true,
                                             },
                                             additionalData =>
                                             {
                                                 additionalData.PersonId = removedVicePersonId;
                                                 additionalData.IsVice = true;
                                                 additionalData.IsRemoving = true;
                                             });
            }

            // Group persons are compared as plain sets. For example, old {10,11} and new {11,12}
            // gives added {12}.
            var addedGroupPersonIds = old != null
                                          ? @new.GroupPersons.Except(old.GroupPersons).ToList()
                                          : @new.GroupPersons.ToList();
            foreach (var addedGroupPersonId in addedGroupPersonIds)
            {
                var actionGroupPersonAdded = new DUserAction
                                             {
                                                 EventKind = EventKind.OrgUnitChanged,
                                                 ServerDateTime = dateTime,
                                                 Ip = _address,
                                                 PersonId = changedByPerson?.Id ?? -1,
                                             };
                await LogPositionChangeAsync(storage, actionGroupPersonAdded,
                                             new DPersonOnPositionData
                                             {
                                                 PositionId = @new.Id,
                                                 GroupPeople = new DGroupPeopleData { Ids = { addedGroupPersonId } },
                                             },
                                             additionalData =>
                                             {
                                                 additionalData.PersonId = addedGroupPersonId;
                                             });
            }

            // In the example above, removed is {10}. The query is not materialised, but old and
            // @new are not modified while it is enumerated.
            var removedGroupPersonIds = old?.GroupPersons.Except(@new.GroupPersons) ?? Array.Empty<int>();
            foreach (var removedGroupPersonId in removedGroupPersonIds)
            {
                var actionGroupPersonRemoved = new DUserAction
                                               {
                                                   EventKind = EventKind.OrgUnitChanged,
                                                   ServerDateTime = dateTime,
                                                   Ip = _address,
                                                   PersonId = changedByPerson?.Id ?? -1,
                                               };
                await LogPositionChangeAsync(storage, actionGroupPersonRemoved,
                                             new DPersonOnPositionData
                                             {
                                                 PositionId = @new.Id,
                                                 GroupPeople = new DGroupPeopleData { Ids = { removedGroupPersonId } },
                                                 IsRemoving = true,
                                             },
                                             additionalData =>
                                             {
                                                 additionalData.PersonId = removedGroupPersonId;
                                                 additionalData.IsRemoving = true;
                                             });
            }
        }

        /// <summary>
        /// Writes a single OrgUnitChanged record holding the whole attribute diff, or nothing when
        /// the diff is empty. Only LogOrgUnitChangeAsync calls it.
        /// </summary>
        private async Task LogOrgUnitAttrChangeAsync(IJournalStorage storage, DateTime dateTime, INOrganisationUnit old, INOrganisationUnit @new, INPerson changedByPerson = null)
        {
            // The diff is computed before the ignore check, so the diff work runs even when
            // OrgUnitChanged is ignored.
            var changeData = @new.GetOrganisationUnitAttrDiff(old);
            if (!changeData.Any())
            {
                return;
            }

            // The acting person is the changedByPerson argument, or -1 when none is given. Ip is
            // always the logger's own address.
            var action = new DUserAction
            {
                EventKind = EventKind.OrgUnitChanged,
                ServerDateTime = dateTime,
                Ip = _address,
                PersonId = changedByPerson?.Id ?? -1,
            };
            if (IgnoreUserActionLogger != null && IgnoreUserActionLogger.Contains(action.EventKind))
            {
                return;
            }

            // PersonId -1 marks this as an attribute change rather than a person-on-position
            // change. Capacity is set to the diff size before AddRange so the list is allocated
            // once.
            var additionalData = new DPositionChangeAdditional
            {
                PersonId = -1,
                PositionId = @new.Id,
                AdminLogin = _login,
                OrgUnitChangeData = { Capacity = changeData.Count },
            };
            // The diff entries are copied into the additional data, so the stored record keeps
            // them as they were at this moment.
            additionalData.OrgUnitChangeData.AddRange(changeData);
            action.SetAdditionalData(additionalData);

            // The plugin gets the same diff list that was stored, along with the unit id and the
            // current user's login.
            var pluginChanges = await Task.Run(() => _actionProcessorsAdapter.ProcessOrgUnitChanged(new OrgUnitChangeContext(action.EventKind, dateTime, _login, _address, @new.Id, changeData)));
            if (pluginChanges.Any())
            {
                action.PluginAdditional = string.Join(Environment.NewLine, pluginChanges);
            }
            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// A shared path for person-on-position records. The caller builds the action and the
        /// plugin payload, and fillAdditional sets the fields that differ between cases, such as
        /// PersonId, IsVice and IsRemoving.
        /// </summary>
        private async Task LogPositionChangeAsync(IJournalStorage storage, DUserAction action, DPersonOnPositionData data, Action<DPositionChangeAdditional> fillAdditional)
        {
            // This is the only ignore check for added persons, vice persons and group persons,
            // because LogOrgUnitChangeAsync does not check for them itself.
            if (IgnoreUserActionLogger != null && IgnoreUserActionLogger.Contains(action.EventKind))
            {
                return;
            }

            // The plugin is called before the additional data is built here, the reverse of the
            // other methods. The stored result is the same, because both steps finish before the
            // record is written.
            var pluginChanges = await Task.Run(() => _actionProcessorsAdapter.ProcessPersonOnPosition(new PersonPositionChangedContext(action.EventKind, action.ServerDateTime, _login, _address, data)));
            if (pluginChanges.Any())
            {
                action.PluginAdditional = string.Join(Environment.NewLine, pluginChanges);
            }
            // PositionId and AdminLogin are always set here. PersonId and the flags are left to
            // the callback.
            var additionalData = new DPositionChangeAdditional
            {
                PositionId = data.PositionId,
                AdminLogin = _login,
            };
            // The callback runs after the common fields are set, so it could overwrite them.
            fillAdditional(additionalData);
            action.SetAdditionalData(additionalData);
            // Each call writes exactly one record, or none when the kind is ignored.
            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// Logs one read of a file attached to an object. obj, type and person must be non-null
        /// because their members are read.
        /// </summary>
        public async Task LogFileReadAsync(IJournalStorage storage, DateTime dateTime, INObject obj, INType type, Guid fileId, INPerson person)
        {
            var action = new DUserAction
            {
                EventKind = EventKind.FileRead,
                ServerDateTime = dateTime,
                PersonId = person.Id,
                Ip = _address,
                ObjectId = obj.Id,
                ObjectTitle = obj.GetTitle(type),
                ObjectTypeId = obj.TypeId
            };
            if (IgnoreUserActionLogger != null && IgnoreUserActionLogger.Contains(action.EventKind))
            {
                return;
            }

            action.SetAdditionalData(new DFileReadAdditional()
            {
                FileId = fileId
            });
            // GetTitle is evaluated a second time here for the plugin context. The plugin receives
            // type.Id, while the record stores obj.TypeId.
            var pluginChanges = await Task.Run(() => _actionProcessorsAdapter.ProcessFileRead(new FileContext(action.EventKind, dateTime, person.Login, _address, obj.GetTitle(type), type.Id, fileId, person.Id, obj.Id)));
            if (pluginChanges.Any())
            {
                action.PluginAdditional = string.Join(Environment.NewLine, pluginChanges);
            }
            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// Logs a metadata change with no acting person id. PersonId is -1 and only the admin login
        /// identifies who made the change.
        /// </summary>
        public async Task LogMetadataChangedAsync(IJournalStorage storage, DateTime dateTime)
        {
            var action = new DUserAction
            {
                EventKind = EventKind.MetadataChanged,
                ServerDateTime = dateTime,
                PersonId = -1,
                Ip = _address,
            };
            if (IgnoreUserActionLogger != null && IgnoreUserActionLogger.Contains(action.EventKind))
            {
                return;
            }

            // The admin login is the only additional data for this event.
            action.SetAdditionalData(new DMetadataChangedAdditional { AdminLogin = _login });
            var pluginChanges = await Task.Run(() => _actionProcessorsAdapter.ProcessMetadataChanged(new MetadataContext(action.EventKind, dateTime, _login, _address)));
            if (pluginChanges.Any())
            {
                action.PluginAdditional = string.Join(Environment.NewLine, pluginChanges);
            }

            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// Writes one record per element that ChangeParser extracts from the changes. When an
        /// exception is given, every record becomes UnsuccessfulChangeset and carries the full
        /// exception text.
        /// </summary>
        public async Task LogAsync(IJournalStorage storage, Guid identity, IEnumerable<INChange> changes, DateTime dateTime, INPerson person, string address, Exception exception = null)
        {
            // A new parser is built on every call with the cache that is current now, so type
            // changes are picked up on the next changeset.
            var parser = new ChangeParser(_getTypesCache());
            // The changes are materialised once, because they are both parsed and passed whole to
            // every plugin context.
            var nChanges = changes.ToList();
            // The parser may return several entries for one changeset. Each entry becomes its own
            // record with its own element id, title and type.
            var changeAttributesList = parser.Parse(nChanges);
            foreach (var changeAttributes in changeAttributesList)
            {
                // EventKind depends on the exception. For example, a successful attribute edit is
                // stored as AttributeChanged, but the same edit with an exception is stored as
                // UnsuccessfulChangeset.
                var action = new DUserAction
                {
                    EventKind = exception == null ? changeAttributes.Type : EventKind.UnsuccessfulChangeset,
                    ServerDateTime = dateTime,
                    ChangesetId = identity,
                    PersonId = person.Id,
                    ObjectId = changeAttributes.ElementId,
                    Ip = address,
                    ObjectTitle = changeAttributes.ElementTitle,
                    ObjectTypeId = changeAttributes.ElementTypeId,
                    ErrorString = exception?.ToString()
                };
                
                // The ignore check uses the stored kind. When an exception is given, only
                // UnsuccessfulChangeset decides whether anything is logged.
                if (IgnoreUserActionLogger == null || !IgnoreUserActionLogger.Contains(action.EventKind))
                {
                    var sw = Stopwatch.StartNew();
                    // Unlike the other methods, the adapter runs synchronously on the caller's
                    // thread, and it always receives the parsed type rather than
                    // UnsuccessfulChangeset. Each element passes the full change list, so plugins
                    // see the whole changeset once per element.
                    var pluginChanges = _actionProcessorsAdapter.ProcessChanges(new ChangesetContext(changeAttributes.Type, dateTime, person.Login, address, changeAttributes.ElementId, nChanges, exception?.ToString()));
                    var elapsed = sw.Elapsed;
                    // Only calls slower than five seconds are logged, at Info level, with the
                    // changeset id and the change count.
                    if (elapsed > TimeSpan.FromSeconds(5))
                    {
                        Logger.Info($"IUserActionAppender's changeset {identity} with {nChanges.Count} changes processing took {elapsed}");
                    }
                    // At most one typed payload applies, chosen by the stored kind. An
                    // unsuccessful changeset matches none of these checks, so it gets no typed
                    // additional data.
                    if (action.EventKind == EventKind.Freeze || action.EventKind == EventKind.CopyAndFreeze)
                    {
                        action.SetAdditionalData(changeAttributes.DAccessChangingActionAdditional);
                    }
                    if (action.EventKind == EventKind.TaskStatusChanged)
                    {
                        action.SetAdditionalData(changeAttributes.TaskStatusChangingAdditional);
                    }
                    if (action.EventKind == EventKind.AttributeChanged)
                    {
                        action.SetAdditionalData(changeAttributes.AttributeChangingAdditional);
                    }

                    if (action.EventKind == EventKind.SetDecryption)
                    {
                        action.SetAdditionalData(changeAttributes.SecretStatusChangingAdditional);
                    }

                    // Plugin strings are joined here, after the typed data, in the same way as in
                    // the other methods.
                    if (pluginChanges.Any())
                    {
                        action.PluginAdditional = string.Join(Environment.NewLine, pluginChanges);
                    }

                    await storage.AddUserActionAsync(action);
                }
            }
        }

        public async Task LogPeopleChangeAsync(IJournalStorage storage, DateTime dateTime, INPerson old, DPerson @new, INPerson changedByPerson = null)
        {
            // An empty diff writes nothing and makes no plugin call.
            var changeData = @new.GetPersonDiff(old);
            if (!changeData.Any())
            {
                return;
            }

            var action = new DUserAction
            {
                EventKind = EventKind.PersonChanged,
                ServerDateTime = dateTime,
                Ip = _address,
                PersonId = changedByPerson?.Id ?? -1,
            };
            if (IgnoreUserActionLogger != null && IgnoreUserActionLogger.Contains(action.EventKind))
            {
                return;
            }

            // The edited person's id goes into the additional data, while the action's own
            // PersonId is the editor. ChangedBy is always this logger's login.
            var additionalData = new DPersonChangedAdditional
            {
                PersonId = @new.Id,
                ChangedBy = _login,
                PersonChangeData = { Capacity = changeData.Count }
            };
            additionalData.PersonChangeData.AddRange(changeData);
            action.SetAdditionalData(additionalData);

            // Plugins get the same diff list that is stored, together with the edited person's id.
            var pluginChanges = await Task.Run(() => _actionProcessorsAdapter.ProcessPersonChanged(new PersonChangeContext(action.EventKind, dateTime, _login, _address, @new.Id, changeData)));
            if (pluginChanges.Any())
            {
                action.PluginAdditional = string.Join(Environment.NewLine, pluginChanges);
            }
            await storage.AddUserActionAsync(action);
        }

        /// <summary>
        /// Reads records back rather than writing them. The request's filters are passed through
        /// unchanged.
        /// </summary>
        public async Task<List<DUserAction>> GetUserActionsAsync(IServerStorageReader reader, JournalRequest request)
        {
            // The reader is cast to IJournalStorageReader, so any reader that does not implement
            // it throws InvalidCastException.
            return await ((IJournalStorageReader) reader).GetUserActionsAsync(request.PersonId, request.EventKinds,
                request.StartDate, request.EndDate, request.FromId, request.Count, request.ObjectTypesIds);
        }
    }
}
