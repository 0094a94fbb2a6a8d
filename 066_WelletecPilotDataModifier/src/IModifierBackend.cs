/*
 * The read side that modifiers work against. It provides the database id; types, user states,
 * people and organisation units as keyed dictionaries; metadata; objects one at a time, in an
 * array batch or asynchronously; object security; the file storage handler; an object's subscriber
 * ids, sync and async; and the current person. StageChangeBuilder asks it for the current person,
 * and NextTaskChangeBuilder resolves attachment ids through GetObject.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Welletec.Pilot.DataClasses;

    public interface IModifierBackend
    {
        Guid GetDatabaseId();

        IReadOnlyDictionary<int, INType> GetTypes();
        IReadOnlyDictionary<Guid, INUserState> GetUserStates();
        IReadOnlyDictionary<int, INPerson> GetPeople();
        IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits();

        INMetadata GetMetadata();

        INObject GetObject(Guid id);

        IEnumerable<INObject> GetObjects(Guid[] ids);

        Task<INObject> GetObjectAsync(Guid id);

        IObjectSecurity GetObjectSecurity();

        IFileStorageHandler GetFileStorageHandler();

        IReadOnlyCollection<int> GetSubscribers(INObject obj);

        Task<IReadOnlyCollection<int>> GetSubscribersAsync(INObject obj);

        INPerson CurrentPerson();
    }
}
