/*
 * Static entry points for creating the search query builders passed to IReportContext.GetObjects;
 * each method forwards to QueryBuilderFactory.
 */
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Pilot.Reports
{
    public static class QueryBuilder
    {
        /// <summary>
        /// Without explicit states, object queries cover both Alive and Frozen objects.
        /// </summary>
        public static IQueryBuilder CreateObjectQueryBuilder()
        {
            return QueryBuilderFactory.CreateObjectQueryBuilder(new[] { ObjectState.Alive, ObjectState.Frozen });
        }

        public static IQueryBuilder CreateObjectQueryBuilder(ObjectState[] objectStates)
        {
            return QueryBuilderFactory.CreateObjectQueryBuilder(objectStates);
        }

        public static IQueryBuilder CreateFilesQueryBuilder()
        {
            return QueryBuilderFactory.CreateFilesQueryBuilder();
        }

        public static IQueryBuilder CreateEmptyQueryBuilder()
        {
            return QueryBuilderFactory.CreateEmptyQueryBuilder();
        }
    }
}
