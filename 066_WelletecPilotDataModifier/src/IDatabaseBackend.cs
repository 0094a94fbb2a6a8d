/*
 * Read access to a database: its id; types, people and organisation units keyed by int; metadata;
 * objects by Guid, both sync and async; object security; the file storage handler; and an object's
 * subscriber ids. It shares these member names with IModifierBackend but does not inherit from it,
 * so an implementation of one cannot be passed as the other.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Welletec.Pilot.DataClasses;

    public interface IDatabaseBackend
    {
        Guid GetDatabaseId();

        IReadOnlyDictionary<int, INType> GetTypes();
        IReadOnlyDictionary<int, INPerson> GetPeople();
        IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits();

        INMetadata GetMetadata();

        INObject GetObject(Guid id);

        Task<INObject> GetObjectAsync(Guid id);

        IObjectSecurity GetObjectSecurity();

        IFileStorageHandler GetFileStorageHandler();

        IReadOnlyCollection<int> GetSubscribers(INObject obj);
    }
}
