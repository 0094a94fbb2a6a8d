/*
 * Builds a Lucene query string by appending clauses to one StringBuilder. Must adds " +term" and
 * MustNot adds " -term"; the AnyOf variants first join several terms with LuceneHelper.JoinOr.
 * Terms whose Lucene text is null or empty are skipped. The static factories preload type and
 * state restrictions, and ToString returns the text built so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK.Search.Tools;

namespace Welletec.Pilot.Client.Search
{
	public class QueryBuilderImpl : IQueryBuilder
	{
		public static IQueryBuilder CreateObjectQueryBuilder(IProjectionsRepository repository, ObjectState[] objectStates)
		{
			var queryBuilder = new QueryBuilderImpl();
			queryBuilder.Must(ObjectFields.ObjectState.BeAnyOf(objectStates.ToArray()));
			// Restricts results to user types other than task, workflow-stage and workflow types;
			// service types stay in because filterServiceTypes is false.
			queryBuilder.Must(ObjectFields.TypeId.BeAnyOf(GetUserTypes(repository, false).Select(x=> x.Id).ToArray()));
			return queryBuilder;
		}

	    [Obsolete]
		public static IQueryBuilder CreateTaskQueryBuilder(IProjectionsRepository repository)
		{
            var taskType = repository.GetType("Task");
            var queryBuilder = new QueryBuilderImpl();
            queryBuilder.Must(ObjectFields.TypeId.Be(taskType.Id));
            queryBuilder.Must(TaskFields.TaskIsVersion.Be(false));
            // Excludes tasks whose state is None.
            queryBuilder.MustNot(TaskFields.State.Be(State.None));
		    return queryBuilder;
		}

		public static IQueryBuilder CreateFilesQueryBuilder(IProjectionsRepository repository)
		{
			// Unlike the object builder, this keeps all user types, task and workflow types
			// included.
			var types = repository.GetTypes().Where(x => x.Value.Kind == TypeKind.User).Select(x => x.Key).ToArray();
			var queryBuilder = new QueryBuilderImpl();
			queryBuilder.Must(ObjectFields.TypeId.BeAnyOf(types));
			return queryBuilder;
		}

		public static IQueryBuilder CreateEmptyQueryBuilder()
		{
			return new QueryBuilderImpl();
		}

		private readonly StringBuilder _query = new StringBuilder();

		private QueryBuilderImpl()
		{
			
		}

		public IQueryBuilder Must(ISearchTerm term)
		{
			var luceneTerm = term.ToLuceneString();
			if (!string.IsNullOrEmpty(luceneTerm))
			{
				// For example, Must on "A" followed by MustNot on "B" gives " +A -B", with a
				// leading space.
				_query.Append(" +" + luceneTerm);
			}
			return this;
		}

		public IQueryBuilder MustAnyOf(params ISearchTerm[] terms)
		{
			var luceneTerms = terms.Select(x => x.ToLuceneString()).Where(x => !string.IsNullOrEmpty(x)).ToList();
			// When every term's text is null or empty, nothing is appended.
			if (luceneTerms.Any())
			{
				var luceneTerm = LuceneHelper.JoinOr(luceneTerms);
				_query.Append(" +" + luceneTerm);
			}
			return this;
		}

		public IQueryBuilder MustNotAnyOf(params ISearchTerm[] terms)
		{
			var luceneTerms = terms.Select(x => x.ToLuceneString()).Where(x => !string.IsNullOrEmpty(x)).ToList();
			if (luceneTerms.Any())
			{
				var luceneTerm = LuceneHelper.JoinOr(luceneTerms);
				_query.Append(" -" + luceneTerm);
			}
			return this;
		}

		public IQueryBuilder MustNot(ISearchTerm term)
		{
			var luceneTerm = term.ToLuceneString();
			if (!string.IsNullOrEmpty(luceneTerm))
			{
				_query.Append(" -" + luceneTerm);
			}
			return this;
		}

		internal static IEnumerable<INType> GetUserTypes(IProjectionsRepository repository, bool filterServiceTypes)
		{
			var userTypes = repository.GetTypes().Where(x => x.Value.Kind == TypeKind.User 
														&& !x.Value.IsTaskType()
														&& !x.Value.IsWorkflowStageType()
														&& !x.Value.IsWorkflowType());
			if (filterServiceTypes)
			{
				userTypes = userTypes.Where(x => !x.Value.IsService);
			}
			return userTypes.Select(x => x.Value);
		}

		public override string ToString()
		{
			return _query.ToString();
		}
	}
}
