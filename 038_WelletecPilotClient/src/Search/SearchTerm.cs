/*
 * Three wrappers that adapt an SDK search term to the client ISearchTerm. Each rejects a null term
 * and forwards the field name and Lucene text. They differ only in type name, and in that
 * RangeSearchTerm and SimpleSearchTerm implement ToLuceneString explicitly, so on those two it is
 * reachable only through the interface.
 */
using System;
using SearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.Client.Search
{
	internal class AnyOfSearchTerm : ISearchTerm
	{
		private readonly SearchTerm _searchTerm;

		public AnyOfSearchTerm(SearchTerm searchTerm)
		{
			if (searchTerm == null)
				throw new ArgumentNullException("searchTerm");

			_searchTerm = searchTerm;
		}

		public string FieldName { get { return _searchTerm.FieldName; } }

		public string ToLuceneString()
		{
			return _searchTerm.ToLuceneString();
		}
	}

	internal class RangeSearchTerm : ISearchTerm
	{
		private readonly SearchTerm _searchTerm;

		public RangeSearchTerm(SearchTerm searchTerm)
		{
			if (searchTerm == null)
				throw new ArgumentNullException("searchTerm");

			_searchTerm = searchTerm;
		}

		public string FieldName { get { return _searchTerm.FieldName; } }

		string ISearchTerm.ToLuceneString()
		{
			return _searchTerm.ToLuceneString();
		}
	}

	internal class SimpleSearchTerm : ISearchTerm
	{
		private readonly SearchTerm _searchTerm;

		public SimpleSearchTerm(SearchTerm searchTerm)
		{
			if (searchTerm == null)
				throw new ArgumentNullException("searchTerm");

			_searchTerm = searchTerm;
		}

		public string FieldName { get { return _searchTerm.FieldName; } }

		string ISearchTerm.ToLuceneString()
		{
			return _searchTerm.ToLuceneString();
		}
	}
}
