/*
 * Singleton term with a null field name and null Lucene text; QueryBuilderImpl skips such text, so
 * it adds no clause.
 */
namespace Welletec.Pilot.Client.Search.QueryBuilder.Fields
{
	internal class EmptySearchTerm : ISearchTerm
	{
		private EmptySearchTerm()
		{			
		}

		public static readonly EmptySearchTerm Instanse = new EmptySearchTerm();

		public string FieldName
		{
			get { return null; }
		}

		public string ToLuceneString()
		{
			return null;
		}
	}
}
