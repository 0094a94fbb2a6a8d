/*
 * Keeps the server's metadata, people, organisation units and last changeset in a Redis connection
 * under four fixed keys rather than in process memory. Every property getter reads its key from
 * Redis on each access, so callers see whatever was last written there. The change handlers either
 * overwrite a whole key or, for people and organisation units, read the stored dictionary, merge
 * in the changed entries and write the whole dictionary back.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;

namespace Welletec.Pilot.Server
{
    class CacheStorageRedis : ICacheStorage
    {
        private readonly IRedisConnection _redisConnection;
        public CacheStorageRedis(IRedisConnection redisConnection)
        {
            _redisConnection = redisConnection;
        }

        /// <summary>
        /// Seeds all four keys with the given snapshot, replacing whatever the connection already
        /// holds under them.
        /// </summary>
        public CacheStorageRedis(IRedisConnection redisConnection, DMetadata metadata, Dictionary<int, INPerson> personal, Dictionary<int, INOrganisationUnit> orgUnits, INChangeset lastChangeset)
            : this(redisConnection)
        {
            redisConnection.SetField("DMetadata", metadata);
            redisConnection.SetField("DPerson", personal);
            redisConnection.SetField("DOrganisationUnit", orgUnits);
            redisConnection.SetField("DChangeset", lastChangeset);
        }

        public INMetadata Metadata { get { return _redisConnection.GetField<DMetadata>("DMetadata"); } }

        /// <summary>
        /// Each access makes a new Redis read of the DTO dictionary and wraps it so its values are
        /// exposed through the INPerson interface type.
        /// </summary>
        public IReadOnlyDictionary<int, INPerson> People { get { return new DictionaryCovarianceAdapter<int, DPerson, INPerson>(GetPeople()); } }

        private Dictionary<int, DPerson> GetPeople()
        {
            return _redisConnection.GetField<Dictionary<int, DPerson>>("DPerson");
        }

        public IReadOnlyDictionary<int, INOrganisationUnit> OrganisationUnits { get { return new DictionaryCovarianceAdapter<int, DOrganisationUnit, INOrganisationUnit>(GetOrgUnits()); } }

        public INChangeset LastChangeset { get { return _redisConnection.GetField<DChangeset>("DChangeset"); } }

        private Dictionary<int, DOrganisationUnit> GetOrgUnits()
        {
            return _redisConnection.GetField<Dictionary<int, DOrganisationUnit>>("DOrganisationUnit");
        }
        
        public void OnMetadataChanged(INMetadata metadata)
        {
            _redisConnection.SetField("DMetadata", metadata);
        }

        public void OnPeopleChanged(IEnumerable<INPerson> changed)
        {
            var dict = GetPeople();
            foreach (var person in changed)
            {
                // The indexer adds new ids and overwrites existing ones, so if the same id appears
                // twice in changed, the later entry wins. The Dto is stored rather than the
                // interface object because the dictionary holds DPerson values, the same type
                // GetPeople reads back.
                dict[person.Id] = person.Dto;
            }
            _redisConnection.SetField("DPerson", dict);
        }

        public void OnOrganisationUnitsChanged(IEnumerable<INOrganisationUnit> changed)
        {
            var dict = GetOrgUnits();
            foreach (var orgUnit in changed)
            {
                // Same merge as for people: new ids are added, existing ones are replaced, and the
                // full dictionary is written back below.
                dict[orgUnit.Id] = orgUnit.Dto;
            }
            _redisConnection.SetField("DOrganisationUnit", dict);
        }

        public void OnLastChangesetChanged(INChangeset changeset)
        {
            _redisConnection.SetField("DChangeset", changeset);
        }
    }
}
