using System;
using Welletec.Pilot.Client.Search;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Core.Search.QueryRunner;
using Welletec.Pilot.DataClasses;
using static Welletec.Pilot.ClientCore.Search.SortCriteriaConverter;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // 038's search request building: the client's search fields and query builder make the Lucene
    // query that the client's filters then run on an object (as SearchExpressionContextService and
    // NextTaskFilterMatcher do: parse with ObjectQueryRunner's analyzer, run with ObjectQueryRunner).
    public class ClientSearchRequestTests
    {
        private static DObject Obj(int typeId, ObjectState state)
        {
            var obj = new DObject { Id = Guid.NewGuid(), TypeId = typeId, ParentId = DObject.RootId };
            obj.StateInfo.SetState(state, 1, 1);
            return obj;
        }

        [Fact]
        public void Query_of_client_fields_matches_only_the_objects_it_describes()
        {
            var query = QueryBuilderImpl.CreateEmptyQueryBuilder()
                .Must(ObjectFields.TypeId.BeAnyOf(5, 7))
                .MustNot(ObjectFields.ObjectState.Be(ObjectState.InRecycleBin))
                .ToString();
            var analyzer = ObjectQueryRunner.CreateAnalyzer();
            var runner = new ObjectQueryRunner(new QueryRunnerFactory().Create(query.ParseQuery(analyzer), analyzer));

            Assert.True(runner.Run(Obj(7, ObjectState.Alive)));
            Assert.False(runner.Run(Obj(6, ObjectState.Alive)));
            Assert.False(runner.Run(Obj(5, ObjectState.InRecycleBin)));
        }

        [Fact]
        public void Empty_terms_add_no_clause_and_any_of_terms_make_one_clause()
        {
#pragma warning disable CS0618 // IsInRecycleBin gives only empty terms
            var empty = ObjectFields.IsInRecycleBin.Be(true);
#pragma warning restore CS0618
            Assert.Equal(string.Empty, QueryBuilderImpl.CreateEmptyQueryBuilder().Must(empty).MustAnyOf(empty, empty).MustNotAnyOf(empty).ToString());

            var query = QueryBuilderImpl.CreateEmptyQueryBuilder().Must(ObjectFields.TypeId.BeAnyOf(5, 6, 8))
                .MustNotAnyOf(empty, ObjectFields.TypeId.Be(5), ObjectFields.TypeId.Be(6)).ToString();
            var analyzer = ObjectQueryRunner.CreateAnalyzer();
            var runner = new ObjectQueryRunner(new QueryRunnerFactory().Create(query.ParseQuery(analyzer), analyzer));
            Assert.Equal(2, query.Split(" -").Length);
            Assert.False(runner.Run(Obj(6, ObjectState.Alive)));
            Assert.True(runner.Run(Obj(8, ObjectState.Alive)));
        }

        // The search box's sort criteria become the server's sort definitions (SmartFolderViewModel,
        // SearchResultsViewModel): object dates by their fixed names, attributes by their Lucene
        // names with the comparer of their type; the deletion date has no server sort.
        [Fact]
        public void Sort_criteria_become_server_sort_definitions()
        {
            var created = new ClientCore.Search.SortCriterion(SortFieldSource.DateCreated, SortFieldType.DateTime, "", false).ToSortDefinition();
            var stage = new ClientCore.Search.SortCriterion(SortFieldSource.Attribute, SortFieldType.UserState, "stage", true).ToSortDefinition();

            Assert.Equal(("DObject.Created", false, ComparerType.Default), (created.FieldName, created.Ascending, created.ComparerType));
            Assert.Equal(("s.stage", true, ComparerType.UserStateTitle), (stage.FieldName, stage.Ascending, stage.ComparerType));
            Assert.Throws<NotSupportedException>(() =>
                new ClientCore.Search.SortCriterion(SortFieldSource.DateDeleted, SortFieldType.DateTime, "", true).ToSortDefinition());
        }
    }
}
