/*
 * Public report context handed to report code, which forwards every data lookup to an inner
 * IReportContext. By default that is the shared ReportContextImpl from ReportContextImplHolder.
 * Constructing a ReportContext invalidates the inner cache, so each new context reloads types,
 * people, units and states and drops objects cached by the shared instance. The Objects list is
 * the only state kept here, and it must be assigned before it is read. The class also enumerates
 * as a one-item sequence containing itself, so it can serve where a collection of contexts is
 * expected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Pilot.Reports
{
    public class ReportContext : IReportContext, IEnumerable<IReportContext>
    {
        /// <summary>
        /// ReportContext instances built with the default constructor share this inner context
        /// until the holder resets it.
        /// </summary>
        private readonly IReportContext _impl;

        private IList<RObject> _objects;

        public ReportContext() : this(ReportContextImplHolder.GetInstance())
        {
        }

        /// <summary>
        /// Invalidating here means the data a report sees is reloaded when its context is created.
        /// It also clears objects cached by earlier contexts on the same inner instance.
        /// </summary>
        internal ReportContext(IReportContext impl)
        {
            _impl = impl;
            _impl.InvalidateCache();
        }

        public RPerson CurrentPerson => _impl.CurrentPerson;

        /// <summary>
        /// Kept only so that callers fail loudly: both accessors throw NotSupportedException.
        /// </summary>
        [Obsolete("The Tasks property is not supported anymore. Use the Objects property instead.")]
        public IList<RTask> Tasks
        {
            get
            {
                throw new NotSupportedException(
                    "The Tasks property is not supported anymore. Use the Objects property instead.");
            }
            set
            {
                throw new NotSupportedException(
                    "The Tasks property is not supported anymore. Use the Objects property instead.");
            }
        }

        /// <summary>
        /// Reading before anything was assigned throws ReportException rather than returning null,
        /// and assigning null brings that behaviour back.
        /// </summary>
        public IList<RObject> Objects
        {
            get
            {
                if (_objects == null)
                {
                    throw new ReportException("Objects collection is not initialized");
                }

                return _objects;
            }

            set
            {
                _objects = value;
            }
        }

        public RType GetType(int id)
        {
            return _impl.GetType(id);
        }

        public RType GetType(string name)
        {
            return _impl.GetType(name);
        }

        public IList<RType> GetTypes()
        {
            return _impl.GetTypes();
        }

        public IList<INUserState> GetUserStates()
        {
            return _impl.GetUserStates();
        }

        public IList<INUserStateMachine> GetStateMachines()
        {
            return _impl.GetStateMachines();
        }

        public ROrganisationUnit GetOrganisationUnit(int id)
        {
            return _impl.GetOrganisationUnit(id);
        }

        public IList<ROrganisationUnit> GetOrganisationUnits()
        {
            return _impl.GetOrganisationUnits();
        }

        public RPerson GetPersonOnPosition(int id)
        {
            return _impl.GetPersonOnPosition(id);
        }

        public RPerson GetPerson(int id)
        {
            return _impl.GetPerson(id);
        }

        public IList<RPerson> GetPeople()
        {
            return _impl.GetPeople();
        }

        /// <summary>
        /// Single-object and id-list lookups go through the inner context's per-id object cache.
        /// </summary>
        public RObject GetObject(Guid id)
        {
            return _impl.GetObject(id);
        }

        public IList<RObject> GetObjects(IEnumerable<Guid> ids)
        {
            return _impl.GetObjects(ids);
        }

        /// <summary>
        /// Query-based lookups are not served from the inner object cache; each call runs the
        /// search again.
        /// </summary>
        public IList<RObject> GetObjects(IQueryBuilder builder, Guid? contextId = null)
        {
            return _impl.GetObjects(builder, contextId);
        }

        public IList<RHistoryItem> GetHistoryItems(IReadOnlyCollection<Guid> ids)
        {
            return _impl.GetHistoryItems(ids);
        }

        /// <summary>
        /// Like the Tasks property, the task methods exist only to throw NotSupportedException.
        /// </summary>
        [Obsolete("The GetTask method is not supported anymore. Use the GetObject method instead.")]
        public RTask GetTask(Guid id)
        {
            throw new NotSupportedException("The GetTask method is not supported anymore. Use the GetObject method instead.");
        }

        [Obsolete("The GetTasks method is not supported anymore. Use the GetObjects method instead.")]
        public IList<RTask> GetTasks(IEnumerable<Guid> ids)
        {
            throw new NotSupportedException("The GetTasks method is not supported anymore. Use the GetObjects method instead.");
        }

        [Obsolete("The GetTasks method is not supported anymore. Use the GetObjects method instead.")]
        public IList<RTask> GetTasks(IQueryBuilder builder)
        {
            throw new NotSupportedException("The GetTasks method is not supported anymore. Use the GetObjects method instead.");
        }

        public Stream OpenFile(INFile file)
        {
            return _impl.OpenFile(file);
        }

        public string GetPilotUrl(Guid targetObjectId, DateTime? versionUtc = default)
        {
            return _impl.GetPilotUrl(targetObjectId, versionUtc);
        }

        public List<RChatMessage> LoadMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber)
        {
            return _impl.LoadMessages(chatId, dateFromUtc, dateToUtc, maxNumber);
        }

        public RChatInfo LoadChat(Guid chatId)
        {
            return _impl.LoadChat(chatId);
        }

        #region Implementation of IEnumerable
        /// <summary>
        /// Yields exactly one element, this context, and builds a new list for every enumeration.
        /// </summary>
        public IEnumerator<IReportContext> GetEnumerator()
        {
            return new List<IReportContext>(new IReportContext[] { this }).GetEnumerator();
        }
        #endregion

        #region Implementation of IReportContext
        /// <summary>
        /// Clears the inner context's object cache and reloads its metadata, which affects every
        /// ReportContext sharing that inner instance.
        /// </summary>
        public void InvalidateCache()
        {
            _impl.InvalidateCache();
        }
        #endregion

        #region Implementation of IEnumerable
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
