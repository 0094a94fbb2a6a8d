/*
 * Serialises every database call onto one dedicated background thread. Each public method captures
 * its inner call in a lambda, queues it and blocks until the worker has run it, so the inner
 * database sees one call at a time in queue order. Results come back through locals the lambdas
 * write, and exceptions come back through the queued item, which the caller rethrows. Dispose
 * queues a null stop marker and closes the queue; the worker drains any remaining calls, then
 * disposes and clears the inner database. Once the queue is closed or the field cleared, RunAction
 * refuses new calls as offline.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections.Concurrent;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    class DatabaseThread : IDisposableDatabase
    {
        /// <summary>
        /// Cleared by the worker after disposing it; a null value makes RunAction throw
        /// PilotServerOfflineException.
        /// </summary>
        private IDisposableDatabase _logic;
        /// <summary>
        /// A null item is the stop marker; RunAction always queues a newly created non-null item.
        /// </summary>
        private readonly BlockingCollection<CallDeledate> _queue = new BlockingCollection<CallDeledate>();
        private readonly Thread _thread;

        public DatabaseThread(IDisposableDatabase logic)
        {
            if (logic == null)
            {
                throw new ArgumentNullException("logic");
            }

            _logic = logic;

            // IsBackground keeps this thread from holding the process open, and the type name
            // makes it recognisable among the process's threads.
            _thread = new Thread(Processing)
            {
                IsBackground = true,
                Name = GetType().Name
            };

            _thread.Start();
        }

        /// <summary>
        /// Returns early once adding is completed, so a second Dispose after the first has closed
        /// the queue does nothing. Otherwise the null goes in before CompleteAdding, which forbids
        /// further adds, and Join waits until the worker has drained the queue and disposed the
        /// inner database.
        /// </summary>
        public void Dispose()
        {
            if (_queue.IsAddingCompleted)
            {
                return;
            }

            _queue.Add(null);
            _queue.CompleteAdding();
            _thread.Join();
        }

        private void Processing()
        {
            // Take blocks until an item arrives; the first null ends the normal loop and leads to
            // the drain below.
            var call = _queue.Take();
            while (call != null)
            {
                Execute(call);
                call = _queue.Take();
            }

            // Calls that slipped in after the stop signal still run; this ends once adding is
            // completed and the queue is empty.
            foreach (var pending in _queue.GetConsumingEnumerable())
            {
                if (pending != null)
                {
                    Execute(pending);
                }
            }

            // Even disposal of the inner database goes through the worker thread, after its last
            // queued call.
            _logic.Dispose();
            _logic = null;
        }

        /// <summary>
        /// The pulse in finally wakes the caller whether or not the action throws; storing the
        /// exception keeps the worker alive for the next call.
        /// </summary>
        private void Execute(CallDeledate call)
        {
            try
            {
                call.Action();
            }
            catch (Exception ex)
            {
                call.Exception = ex;
            }
            finally
            {
                lock (call)
                {
                    Monitor.Pulse(call);
                }
            }
        }

        /// <summary>
        /// Checking IsAddingCompleted as well as the null field means that once Dispose has closed
        /// the queue, callers get PilotServerOfflineException before reaching Add.
        /// </summary>
        private void RunAction(Action action)
        {
            if (_logic == null || _queue.IsAddingCompleted)
            {
                throw new PilotServerOfflineException("Database is unavailable");
            }

            var call = new CallDeledate
            {
                Action = action,
                Exception = null
            };

            // Adding while holding the lock means the worker cannot take this monitor to pulse
            // until this thread releases it inside Wait, so the wake-up cannot be missed even for
            // an instant call.
            lock (call)
            {
                _queue.Add(call);
                Monitor.Wait(call);
            }

            // Rethrows the worker's exception on the calling thread.
            if (call.Exception != null)
            {
                throw call.Exception;
            }
        }

        /// <summary>
        /// Typical wrapper: the local is written on the worker and read here after RunAction
        /// returns. A failure throws out of RunAction, so null is returned only when the inner call
        /// returns null.
        /// </summary>
        public DatabaseChangeResult Change(DChangesetData changesetData, DPerson person)
        {
            DatabaseChangeResult result = null;
            RunAction(() =>
            {
                result = _logic.Change(changesetData, person);
            });
            return result;
        }

        public List<DChangeset> GetChangesets(long first, long last)
        {
            List<DChangeset> result = null;
            RunAction(() =>
            {
                result = _logic.GetChangesets(first, last);
            });
            return result;
        }

        public List<DObject> GetObjects(Guid[] ids, DPerson person)
        {
            List<DObject> result = null;
            RunAction(() =>
            {
                result = _logic.GetObjects(ids, person);
            });
            return result;
        }

        public DMetadata GetMetadata(long version)
        {
            DMetadata result = null;
            RunAction(() =>
            {
                result = _logic.GetMetadata(version);
            });
            return result;
        }

        public DPerson Auth(string login, string password, ILdapAuth ldapAuth)
        {
            DPerson result = null;
            RunAction(() =>
            {
                result = _logic.Auth(login, password, ldapAuth);
            });
            return result;
        }

        public DPerson WinAuth(string sid)
        {
            DPerson result = null;
            RunAction(() =>
            {
                result = _logic.WinAuth(sid);
            });
            return result;
        }

        public DDatabaseInfo GetDatabaseInfo()
        {
            DDatabaseInfo result = null;
            RunAction(() =>
            {
                result = _logic.GetDatabaseInfo();
            });
            return result;
        }

        public List<DPerson> LoadPeople()
        {
            List<DPerson> result = null;
            RunAction(() =>
            {
                // The cast calls the IDatabase member of the inner object explicitly; the other
                // LoadPeople and LoadOrganisationUnits wrappers do the same.
                result = ((IDatabase)_logic).LoadPeople();
            });
            return result;
        }

        public List<DPerson> LoadPeople(int[] ids)
        {
            List<DPerson> result = null;
            RunAction(() =>
            {
                result = ((IDatabase)_logic).LoadPeople(ids);
            });
            return result;
        }

        public List<DOrganisationUnit> LoadOrganisationUnits()
        {
            List<DOrganisationUnit> result = null;
            RunAction(() =>
            {
                result = ((IDatabase)_logic).LoadOrganisationUnits();
            });
            return result;
        }

        public List<DOrganisationUnit> LoadOrganisationUnits(int[] ids)
        {
            List<DOrganisationUnit> result = null;
            RunAction(() =>
            {
                result = ((IDatabase)_logic).LoadOrganisationUnits(ids);
            });
            return result;
        }

        /// <summary>
        /// Only fetching the provider goes through the queue; the caller's later use of it happens
        /// on the caller's own thread.
        /// </summary>
        public OrgUnitProvider GetOrgUnitProvider()
        {
            OrgUnitProvider result = null;
            RunAction(() =>
            {
                result = _logic.GetOrgUnitProvider();
            });
            return result;
        }
        
        /// <summary>
        /// Void wrappers still wait until the worker has run the call and rethrow any exception.
        /// The response object is handed to the inner database on the worker thread.
        /// </summary>
        public void AddSearch(DSearchDefinition searchDefinition, DPerson person, ISearchResponseChannel response)
        {
            RunAction(() =>
            {
                _logic.AddSearch(searchDefinition, person, response);
            });
        }

        public void RemoveSearch(Guid searchDefinitionId)
        {
            RunAction(() =>
            {
                _logic.RemoveSearch(searchDefinitionId);
            });
        }

        public void GeometrySearch(DGeometrySearchDefinition searchDefinition, int personId, IGeometrySearchResponse response)
        {
            RunAction(() =>
            {
                _logic.GeometrySearch(searchDefinition, personId, response);
            });
        }

        public void ContentSearch(DSearchDefinition searchDefinition, DPerson person, ISearchResponseChannel responseChannel)
        {
            RunAction(() =>
            {
                _logic.ContentSearch(searchDefinition, person, responseChannel);
            });
        }

        /// <summary>
        /// The returned sequence is handed back as is; enumerating it happens on the caller's
        /// thread, outside the queue.
        /// </summary>
        public IEnumerable<DNotificationChangeset> GetNotifications(int personId)
        {
            IEnumerable<DNotificationChangeset> result = null;
            RunAction(() =>
            {
                result = _logic.GetNotifications(personId);
            });
            return result;
        }

        public void DeleteNotifications(int personId)
        {
            RunAction(() =>
            {
                _logic.DeleteNotifications(personId);
            });
        }

        public void SaveNotification(int personId, DNotificationChangeset changeset)
        {
            RunAction(() =>
            {
                _logic.SaveNotification(personId, changeset);
            });
        }

        public DSettings GetSettings(DPerson person, bool loadAll)
        {
            DSettings result = null;
            RunAction(() =>
            {
                result = _logic.GetSettings(person, loadAll);
            });
            return result;
        }

        public void ChangeSettings(DPerson person, DSettingsChange change)
        {
            RunAction(() =>
            {
                _logic.ChangeSettings(person, change);
            });
        }

        public void RefreshMetadata()
        {
            RunAction(() =>
            {
                _logic.RefreshMetadata();
            });
        }

        public void RefreshPeople(IEnumerable<DPerson> people)
        {
            RunAction(() =>
            {
                _logic.RefreshPeople(people);
            });
        }

        public void RefreshOrganisationUnits(IEnumerable<DOrganisationUnit> organisationUnits)
        {
            RunAction(() =>
            {
                _logic.RefreshOrganisationUnits(organisationUnits);
            });
        }

        public IEnumerable<DPerson> UpdatePerson(DPersonUpdateInfo updateInfo, DPerson person)
        {
            IEnumerable<DPerson> result = null;
            RunAction(() =>
            {
                result = _logic.UpdatePerson(updateInfo, person);
            });
            return result;
        }

        public Tuple<DOrganisationUnit, List<DPerson>> UpdateOrganisationUnit(DOrganisationUnitUpdateInfo updateInfo, DPerson person)
        {
            Tuple<DOrganisationUnit, List<DPerson>> result = null;
            RunAction(() =>
            {
                result = _logic.UpdateOrganisationUnit(updateInfo, person);
            });
            return result;
        }

        /// <summary>
        /// One queued call, which also serves as the monitor for the caller's Wait and the worker's
        /// Pulse; Exception stays null unless Action throws.
        /// </summary>
        private class CallDeledate
        {
            public Action Action { get; set; }
            public Exception Exception { get; set; }
        }
    }
}
