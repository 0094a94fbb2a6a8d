/*
 * Adapts an SDK search term for the client query builder by forwarding its field name and Lucene
 * text unchanged.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Search.QueryBuilder.SearchTerms
{
	internal class ExistsTerm: ISearchTerm
	{
		private readonly Welletec.Pilot.SDK.ISearchTerm _searchTerm;
		public ExistsTerm(Welletec.Pilot.SDK.ISearchTerm searchTerm)
		{
			_searchTerm = searchTerm;
		}

		public string FieldName
		{
			get { return _searchTerm.FieldName; }
		}

		public string ToLuceneString()
		{
			return _searchTerm.ToLuceneString();
		}
	}
}
