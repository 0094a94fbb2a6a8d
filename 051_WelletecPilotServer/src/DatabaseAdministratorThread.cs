/*
 * Runs every administrator call on one dedicated background thread. Each public method wraps its
 * call to the inner administrator in a lambda, queues it and blocks until the worker has run it,
 * so calls reach the inner object one at a time in queue order. Results travel back through locals
 * the lambdas write, and failures travel back through the queued item's Exception, which the
 * caller rethrows. Dispose queues a null stop marker, closes the queue and waits. The worker then
 * drains what remains, disposes the inner administrator on its own thread and clears the field,
 * after which RunAction reports the database as offline.
 */
using System.Collections.Generic;
using System;
using System.Threading;
using System.Collections.Concurrent;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    class DatabaseAdministratorThread : IDatabaseAdministrator
    {
        /// <summary>
        /// Set by the constructor and cleared only by the worker after disposing it; RunAction
        /// reads it to decide whether the database is still available.
        /// </summary>
        private IDatabaseAdministrator _databaseAdmin;
        /// <summary>
        /// Work items for the worker; a null item is the stop marker added by Dispose, and
        /// RunAction always queues a newly created non-null item.
        /// </summary>
        private readonly BlockingCollection<CallDeledate> _queue = new BlockingCollection<CallDeledate>();
        private readonly Thread _thread;

        public DatabaseAdministratorThread(IDatabaseAdministrator databaseAdmin)
        {
            if (databaseAdmin == null)
            {
                throw new ArgumentNullException("databaseAdmin");
            }

            _databaseAdmin = databaseAdmin;

            // IsBackground keeps this thread from holding the process open, and naming it after
            // the runtime type makes it recognisable among the process's threads.
            _thread = new Thread(Processing)
            {
                IsBackground = true,
                Name = GetType().Name
            };

            _thread.Start();
        }

        /// <summary>
        /// Order matters: the null must go in before CompleteAdding, because the queue accepts no
        /// items afterwards. Join then blocks until the worker has run every queued call and
        /// disposed the inner administrator.
        /// </summary>
        public void Dispose()
        {
            _queue.Add(null);
            _queue.CompleteAdding();
            _thread.Join();
        }

        /// <summary>
        /// Take blocks until an item arrives; the first null ends the normal loop and leads to the
        /// drain below.
        /// </summary>
        private void Processing()
        {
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

            // Disposal happens here on the worker, after its last queued call, and clearing the
            // field makes later RunAction calls throw PilotServerOfflineException.
            _databaseAdmin.Dispose();
            _databaseAdmin = null;
        }

        /// <summary>
        /// Always wakes the waiting caller, even when the action throws: the exception is stored on
        /// the item instead of escaping, so one failing call neither stops the worker nor leaves
        /// its caller blocked.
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
                // Pulse requires holding the item's monitor; RunAction's locking ensures this
                // pulse cannot come before the caller is waiting.
                lock (call)
                {
                    Monitor.Pulse(call);
                }
            }
        }

        private void RunAction(Action action)
        {
            // This check does not stop a call queued after the stop signal; such a call sits
            // behind the null and still runs before the worker stops.
            if (_databaseAdmin == null)
            {
                throw new PilotServerOfflineException("Database is unavailable");
            }

            var call = new CallDeledate
            {
                Action = action,
                Exception = null
            };

            // Adding inside the lock makes the handshake reliable: the worker cannot take this
            // monitor to pulse until this thread releases it by entering Wait, so even a call that
            // finishes instantly still wakes it.
            lock (call)
            {
                _queue.Add(call);
                Monitor.Wait(call);
            }

            // The worker's exception is thrown again here on the calling thread, so a failing
            // inner call reaches the caller as an exception and not as a default result.
            if (call.Exception != null)
            {
                throw call.Exception;
            }
        }

        /// <summary>
        /// Typical wrapper: the lambda writes the local on the worker, and this thread reads it
        /// after RunAction returns, with the monitor handoff making that write visible. If the
        /// inner call throws, RunAction throws before the return.
        /// </summary>
        public List<DPerson> LoadPeople()
        {
            List<DPerson> result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.LoadPeople();
            });
            return result;
        }

        public DPerson ImportAdPerson(string sid, string domainName)
        {
            DPerson result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.ImportAdPerson(sid, domainName);
            });
            return result;
        }

        public DPerson ImportLdapPerson(string ldapLogin)
        {
            DPerson result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.ImportLdapPerson(ldapLogin);
            });
            return result;
        }

        public List<DPerson> SyncPeople(IEnumerable<DPerson> personsForSync)
        {
            List<DPerson> result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.SyncPeople(personsForSync);
            });
            return result;
        }

        public List<DOrganisationUnit> LoadOrganisationUnits()
        {
            List<DOrganisationUnit> result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.LoadOrganisationUnits();
            });
            return result;
        }

        public DOrganisationUnit GetOrganisationUnit(int id)
        {
            DOrganisationUnit result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.GetOrganisationUnit(id);
            });
            return result;
        }

        public DPerson CreatePerson(DPerson person, string encryptedPassword)
        {
            DPerson result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.CreatePerson(person, encryptedPassword);
            });
            return result;
        }

        public Tuple<List<DOrganisationUnit>, List<DPerson>> UpdatePerson(DPerson person, string password)
        {
            Tuple<List<DOrganisationUnit>, List<DPerson>> result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.UpdatePerson(person, password);
            });
            return result;
        }

        public Tuple<List<DOrganisationUnit>, List<DPerson>> ChangeOrganisationUnit(DOrganisationUnitChangesetData changes)
        {
            Tuple<List<DOrganisationUnit>, List<DPerson>> result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.ChangeOrganisationUnit(changes);
            });
            return result;
        }

        public Tuple<List<DOrganisationUnit>, List<DPerson>> MoveOrganisationUnits(IEnumerable<int> orgUnitsToMove, int newParent)
        {
            Tuple<List<DOrganisationUnit>, List<DPerson>> result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.MoveOrganisationUnits(orgUnitsToMove, newParent);
            });
            return result;
        }

        public Tuple<List<DOrganisationUnit>, List<DPerson>> SetPeopleOnPosition(DPersonOnPositionData data)
        {
            Tuple<List<DOrganisationUnit>, List<DPerson>> result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.SetPeopleOnPosition(data);
            });
            return result;
        }

        /// <summary>
        /// The 0L start value is returned only when the inner call itself returns zero, because a
        /// failure throws out of RunAction first.
        /// </summary>
        public long GetDatabaseVersion()
        {
            var result = 0L;
            RunAction(() =>
            {
                result = _databaseAdmin.GetDatabaseVersion();
            });
            return result;
        }

        public DMetadata GetMetadata(long localVersion)
        {
            DMetadata result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.GetMetadata(localVersion);
            });
            return result;
        }

        public long UpdateMetadata(DMetadata metadata)
        {
            var result = 0L;
            RunAction(() =>
            {
                result = _databaseAdmin.UpdateMetadata(metadata);
            });
            return result;
        }

        public Guid GetDatabaseId()
        {
            var result = Guid.Empty;
            RunAction(() =>
            {
                result = _databaseAdmin.GetDatabaseId();
            });
            return result;
        }

        public string DraftSearchConnect()
        {
            string result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.DraftSearchConnect();
            });
            return result;
        }

        public string TextSearchConnect()
        {
            string result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.TextSearchConnect();
            });
            return result;
        }

        /// <summary>
        /// Void wrappers still block until the worker has run the call, and they rethrow its
        /// exception.
        /// </summary>
        public void DraftSearchDisconnect()
        {
            RunAction(() =>
            {
                _databaseAdmin.DraftSearchDisconnect();
            });
        }

        public void RemoveDatabase()
        {
            RunAction(() =>
            {
                _databaseAdmin.RemoveDatabase();
            });
        }

        /// <summary>
        /// Only the inner call is serialised; anything the caller later does with the returned
        /// sequence runs on the caller's own thread, outside the queue.
        /// </summary>
        public IEnumerable<string> GetCounterNames()
        {
            IEnumerable<string> result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.GetCounterNames();
            });
            return result;
        }

        public IEnumerable<DCounter> GetCounters()
        {
            IEnumerable<DCounter> result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.GetCounters();
            });
            return result;
        }

        public DCounter GetCounter(string name)
        {
            DCounter result = null;
            RunAction(() =>
            {
                result = _databaseAdmin.GetCounter(name);
            });
            return result;
        }

        public void UpdateCounter(DCounter value)
        {
            RunAction(() =>
            {
                _databaseAdmin.UpdateCounter(value);
            });
        }

        public void DeleteCounter(string name)
        {
            RunAction(() =>
            {
                _databaseAdmin.DeleteCounter(name);
            });
        }

        /// <summary>
        /// One queued call. The instance is also the monitor its caller waits on and the worker
        /// pulses, and Exception is set only when Action throws.
        /// </summary>
        private class CallDeledate
        {
            public Action Action { get; set; }
            public Exception Exception { get; set; }
        }
    }
}
