/*
 * Keeps an in-memory index of report objects so callers can list all reports or only those tied to
 * a source type name. ReportsObserver owns one session at a time. Load disposes any previous
 * session and builds a new one from the context's repository and connection listener, and the
 * queries return nothing before the first Load. The session overrides the watcher's added, updated
 * and removed hooks to maintain a concurrent dictionary of report items keyed by object id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common.ObjectsWatcher;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.ReportsObserving;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader;
using Welletec.Pilot.ProjectionsRepository;
using log4net;

namespace Welletec.Pilot.Client.Reports.ReportsObserver
{
    public class ReportsObserver : IReportsObserver, IReportsProvider
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private ReportsObserverSession _session;

        public ReportsObserver(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public IEnumerable<ReportObservingItem> GetReportsForTypeName(string sourceTypeName)
        {
            if(_session == null)
                return Enumerable.Empty<ReportObservingItem>();

            return _session.GetReportsForTypeName(sourceTypeName);
        }

        public IEnumerable<ReportObservingItem> GetAllReports()
        {
            if (_session == null)
                return Enumerable.Empty<ReportObservingItem>();

            return _session.GetAllReports();
        }

        public void Load(IContextWrapper context )
        {
            Unload();

            var repo = context.GetRepository();
            var listener = context.GetConnectionListener(_dispatcher);
            _session = new ReportsObserverSession(repo, listener, _dispatcher);
        }

        public void Unload()
        {
            _session?.Dispose();
        }
    }

    internal partial class ReportsObserverSession : ObjectsWatcher, IReportsProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ReportsObserverSession));
        private readonly ConcurrentDictionary<Guid, ReportObservingItem> _reports;
        private readonly int _currentUserId;

        public IEnumerable<ReportObservingItem> GetReportsForTypeName(string sourceTypeName)
        {
            // This is an exact, case-sensitive match against each report's parsed source type
            // names.
            return  _reports.Values.Where(x => x.SourceTypesNames.Contains(sourceTypeName));
        }

        public IEnumerable<ReportObservingItem> GetAllReports()
        {
            return  _reports.Values;
        }

        /// <summary>
        /// Added objects take the same path. An object that no longer yields an item is dropped
        /// from the index rather than left stale.
        /// </summary>
        protected override void HandleUpdated(IObject obj)
        {
            var item = CreateReportObservingItem(obj);
            if (item != null)
            {
                // Indexer assignment adds or replaces, so repeated updates for one id keep a
                // single entry.
                _reports[obj.Id] = item;
            }
            else
            {
                HandleRemoved(obj.Id); 
            }
        }

        protected override void HandleAdded(IObject obj)
        {
            HandleUpdated(obj);
        }

        protected override void HandleRemoved(Guid id)
        {
            ReportObservingItem obj;
            _reports.TryRemove(id, out obj);
        }

        /// <summary>
        /// If reading the name throws, the error is logged and null is returned. A missing
        /// source-types attribute, or a null string value, gives an empty array.
        /// </summary>
        private ReportObservingItem CreateReportObservingItem(IObject obj)
        {
            try
            {
                var name = (string)obj.Attributes["Report_name_D745D627-E7CD-4E3A-B30E-F9EDC1A09D77"];
                DValue attrValue;
                var sourceTypeNames = !obj.Attributes.TryGetValue("Report_source_types_names_76e09b65-9785-40cc-986e-b35cd6c3a4fe", out attrValue) ? new string[0] : GetSourceReportTypesNames(attrValue?.StrValue) ?? new string[0];
                return new ReportObservingItem(obj.Id, name, obj.Type, sourceTypeNames);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Example: " A ; B;;C" gives A, B and C; the empty piece between the two semicolons is
        /// dropped, but a piece made only of spaces would become an empty string after trimming.
        /// </summary>
        public static string[] GetSourceReportTypesNames(string attrValue)
        {
            if (attrValue == null)
                return null;

            return attrValue
                .Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .ToArray();
        }
    }
}
