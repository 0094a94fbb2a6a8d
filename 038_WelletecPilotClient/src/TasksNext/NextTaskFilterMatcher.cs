/*
 * Builds a local filter from a SearchRequest out of an optional runner for the search string and
 * one runner per non-empty context string, all sharing one analyzer that the matcher owns and
 * releases in Dispose. The instance IsMatch first tests the object's own source against the main
 * runner, then requires each context runner to match at least one ancestor's source. TryCreate
 * returns null for a null request or when any runner fails to build, and the static IsMatch turns
 * that null into false after creating and disposing a matcher for the single check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Lucene.Net.Analysis;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Core.Search.QueryRunner;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext
{
    /// <summary>
    /// Лёгкий матчер по SearchRequest: проверяет объект ЛОКАЛЬНО через Lucene-парсинг
    /// (ObjectQueryRunner.Run поверх объекта из projections-репозитория).
    /// Строка поиска проверяется на самом объекте, контекстные строки — на его предках.
    /// </summary>
    internal sealed class NextTaskFilterMatcher : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(NextTaskFilterMatcher));

        private Analyzer _analyzer;
        private readonly ObjectQueryRunner _runner;
        private readonly IReadOnlyList<ObjectQueryRunner> _contextRunners;

        private NextTaskFilterMatcher(Analyzer analyzer, ObjectQueryRunner runner, IReadOnlyList<ObjectQueryRunner> contextRunners)
        {
            _analyzer = analyzer;
            _runner = runner;
            _contextRunners = contextRunners;
        }

        /// <summary>
        /// null, если запроса нет либо фильтр не удалось построить.
        /// </summary>
        public static NextTaskFilterMatcher TryCreate(SearchRequest request)
        {
            if (request == null)
                return null;

            // The analyzer is created outside the try so the catch can dispose it when building
            // fails; on success the new matcher takes ownership of it.
            var analyzer = ObjectQueryRunner.CreateAnalyzer();
            try
            {
                // An empty search string yields a null runner, which IsMatch treats as accepting
                // any object that has a source.
                var runner = string.IsNullOrEmpty(request.SearchString) ? null : CreateRunner(request.SearchString, analyzer);
                // ToList builds every context runner right here, so a parse error in any context
                // string is caught below instead of surfacing later during matching.
                var contextRunners = request.ContextSearchStrings.Where(x => !string.IsNullOrEmpty(x)).Select(x => CreateRunner(x, analyzer)).ToList();
                return new NextTaskFilterMatcher(analyzer, runner, contextRunners);
            }
            catch (Exception e)
            {
                Logger.Warn("Cannot check task filter locally: " + request.SearchString, e);
                analyzer.Dispose();
                return null;
            }
        }

        public static bool IsMatch(SearchRequest request, IObject obj)
        {
            // The using block disposes the matcher and its analyzer right after this one check,
            // and it also accepts a null matcher.
            using (var matcher = TryCreate(request))
                return matcher != null && matcher.IsMatch(obj);
        }

        public bool IsMatch(IObject obj)
        {
            // An object without a source can never match, even when no runners exist at all.
            INObject source = obj.Source;
            if (source == null)
                return false;

            if (_runner != null && !_runner.Run(source))
                return false;

            // Without context strings there is no need to walk the parent chain.
            if (_contextRunners.Count == 0)
                return true;

            // Каждая контекстная строка должна совпасть хотя бы с одним из предков.
            var ancestors = new List<INObject>();
            // Collects ancestor sources nearest first, so an object inside a folder inside a
            // project yields [folder, project].
            for (var parent = obj.Parent; parent != null; parent = parent.Parent)
                ancestors.Add(parent.Source);

            // A root object has no ancestors, so Any fails and the result is false whenever at
            // least one context string is present.
            return _contextRunners.All(contextRunner => ancestors.Any(contextRunner.Run));
        }

        public void Dispose()
        {
            // Nulling the field makes a second Dispose call do nothing.
            _analyzer?.Dispose();
            _analyzer = null;
        }

        private static ObjectQueryRunner CreateRunner(string searchString, Analyzer analyzer)
        {
            var query = searchString.ParseQuery(analyzer);
            return new ObjectQueryRunner(new QueryRunnerFactory().Create(query, analyzer));
        }
    }
}
