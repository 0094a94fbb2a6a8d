using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Фильтр доступа для поиска ровно настолько, чтобы не ставить его туда, где он дорог и бесполезен.
    /// </summary>
    internal static class AccessScope
    {
        /// <summary>
        /// Фильтр пересчёта доступа по документу, либо null, если проверять нечего или человек - администратор.
        /// </summary>
        public static Filter CreateFilter(INPerson person, IInheritableAccessLookup accessLookup, int maxResults)
        {
            // Without a lookup or a person, no access filter is applied at all.
            if (accessLookup == null || person == null) return null;

            if (person.IsAdmin)
                return null;

            var subject = AccessSubject.ByPerson(person);
            return new AccessFilter(subject, accessLookup, Budget(maxResults));
        }

        /// <summary>
        /// Бюджет обхода охраняет от неограниченной работы сервера: запросом можно требовать
        /// пересчёта огромного числа документов. Берём достаточно щедрый множитель.
        /// </summary>
        private static long Budget(int maxResults)
        {
            long limit = SearchIndex.CountLimit(maxResults);

            // For example, a limit of 100 allows 2000 per-document access checks for this query.
            return limit * 20;
        }
    }
}
