/*
 * Builds a new DatabaseLogic on every call, pairing the given database with the single
 * configuration held since construction.
 */
namespace Welletec.Pilot.Server
{
    public class DatabaseLogicFactory : IDatabaseLogicFactory
    {
        private readonly IDatabaseLogicConfiguration _dbConfig;

        public DatabaseLogicFactory(IDatabaseLogicConfiguration dbConfig)
        {
            _dbConfig = dbConfig;
        }

        public IDatabaseLogic Create(IDatabase database)
        {
            return new DatabaseLogic(database, _dbConfig);
        }
    }
}
