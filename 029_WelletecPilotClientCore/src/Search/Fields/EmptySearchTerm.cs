/*
 * A placeholder term whose FieldName and ToLuceneString are both null; the private constructor
 * makes Instanse its only instance.
 */
using Welletec.Pilot.Common.Search;

namespace Welletec.Pilot.ClientCore.Search.Fields
{
    internal class EmptySearchTerm : ISearchTerm
    {
        private EmptySearchTerm()
        { }

        public static readonly EmptySearchTerm Instanse = new EmptySearchTerm();

        public string FieldName => null;

        public string ToLuceneString()
        {
            return null;
        }
    }
}
