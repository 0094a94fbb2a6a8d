/*
 * Declares everything a report can query: the current person, types, user states and state
 * machines, org units, people, objects by id or by query, history items, files, chats, and links
 * to objects. The task members are marked obsolete and point to the object members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Pilot.Reports
{
    public interface IReportContext
    {
        RPerson CurrentPerson { get; }

        [Obsolete("Use the Objects property instead")]
        IList<RTask> Tasks { get; set; }

        IList<RObject> Objects { get; set; }
        RType GetType(int id);
        RType GetType(string name);
        IList<RType> GetTypes();
        IList<INUserState> GetUserStates();
        IList<INUserStateMachine> GetStateMachines();

        ROrganisationUnit GetOrganisationUnit(int id);
        IList<ROrganisationUnit> GetOrganisationUnits();

        RPerson GetPersonOnPosition(int id);
        RPerson GetPerson(int id);
        IList<RPerson> GetPeople();

        RObject GetObject(Guid id);

        IList<RObject> GetObjects(IEnumerable<Guid> ids);
        /// <summary>
        /// The optional contextId goes with the query builder when objects are searched.
        /// </summary>
        IList<RObject> GetObjects(IQueryBuilder builder, Guid? contextId = null);
        IList<RHistoryItem> GetHistoryItems(IReadOnlyCollection<Guid> ids);

        [Obsolete("Use the GetObject method instead")]
        RTask GetTask(Guid id);
        
        [Obsolete("Use the GetObjects method instead")]
        IList<RTask> GetTasks(IEnumerable<Guid> ids);

        [Obsolete("Use the GetObjects method instead")]
        IList<RTask> GetTasks(IQueryBuilder builder);
        Stream OpenFile(INFile file);
        List<RChatMessage> LoadMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber);
        RChatInfo LoadChat(Guid chat);
        /// <summary>
        /// versionUtc, when given, targets a specific version of the object; otherwise only the
        /// object id is used.
        /// </summary>
        string GetPilotUrl(Guid targetObjectId, DateTime? versionUtc = null);

        void InvalidateCache();
    }
}
