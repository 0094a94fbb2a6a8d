/*
 * Singleton term whose Lucene text and field name are null. Every QueryBuilderFactory clause
 * method treats its text as empty and appends nothing.
 */
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    internal class EmptySearchTerm : ISearchTerm
    {
        /// <summary>
        /// Private, so Instanse stays the only instance.
        /// </summary>
        private EmptySearchTerm()
        {
        }

        public static readonly EmptySearchTerm Instanse = new EmptySearchTerm();

        public string FieldName => null;

        public string ToLuceneString()
        {
            return null;
        }
    }
}
