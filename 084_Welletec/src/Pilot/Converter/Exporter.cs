/*
 * Copies a source database, read through the plugin app provider, into Pilot through the import
 * API. StartExport opens an import session, builds the per-run exporters, caches organization
 * units and exports object types. Then, as ExportSettings allows, it walks the project tree,
 * exports tasks and organization units, rewrites reference-book attributes and finishes the
 * import. The tree walk in ExportObjects builds DObjects and parks them in ObjectsStorage by
 * source version id. A second pass restores each one, attaches its source-file relations and
 * upserts it. Setting Cancelled stops that pass and the data-set exporter.
 */
using System;
using System.Text;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Files;
using Welletec.Pilot.Converter.Tasks;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Converter
{
    class Exporter
    {
        private readonly IAppProvider _appProvider;
        private readonly IImportApi _pilotApi;
        private readonly ExportSettings _exportSettings;
        private readonly IProgressUpdateListener _updateListener;
        private readonly ObjectsStorage _storage;
        private readonly ImportCache _cache;
        private readonly OrganozationUnitsCache _organizationUnitsCache;
        private readonly AccessLevelExporter _accessLevelExporter;
        private readonly ILog _logger;
        private readonly IExceptionListener _exceptionListener;
        private readonly IAppCache _appCache;

        /// <summary>
        /// Counts objects built by ExportObjects. It drives the progress bar and the periodic
        /// clearing of the temp directory.
        /// </summary>
        private int _currentFileIndex;
        private bool _cancelled;
        private DocumentHistoryExporter _documentHistoryExporter;
        private FileHistoryExporter _fileHistoryExporter;
        private readonly PluginDataSetExporter _dataSetExporter;
        private FilesExporter _filesExporter;
        private readonly TasksExporter _tasksExporter;
        private readonly OrganizationUnitsExporter _organizationUnitsExporter;
        /// <summary>
        /// Version ids met again during the tree walk after being imported. ShortcutsExporter
        /// receives them.
        /// </summary>
        private readonly HashSet<int> _shortcutVersions = new HashSet<int>();
        private readonly ReferenceBook _referenceBook;
        /// <summary>
        /// Keyed by source version id. Each entry holds a related version id and the relation Guid,
        /// and both directions of one pair share that Guid. ExportAttrValue fills it and
        /// ApplyRelations reads it.
        /// </summary>
        private readonly Dictionary<int, List<Tuple<int, Guid>>> _sourceFileRelations;
        private ShortcutsExporter _shortcutsExporter;
        private MetadataExporter _metadataExporter;
        private IFileReportLogger _logReportLogger;

        public Exporter(IAppProvider appProvider, IImportApi pilotApi, ExportSettings exportSettings, IProgressUpdateListener updateListener, log4net.ILog infoLogger, IExceptionListener exceptionListener)
        {
            // Only appProvider and updateListener are checked. The other arguments are stored as
            // given.
            if (appProvider == null)
            {
                throw new ArgumentNullException("appProvider");
            }

            if (updateListener == null)
            {
                throw new ArgumentNullException("updateListener");
            }

            _appProvider = appProvider;
            _pilotApi = pilotApi;
            _exportSettings = exportSettings;
            _updateListener = updateListener;
            _logger = infoLogger;
            _exceptionListener = exceptionListener;
            _appCache = appProvider.AppCache;

            _cache = new ImportCache(appProvider);
            _organizationUnitsCache = new OrganozationUnitsCache();
            _storage = new ObjectsStorage(new HashSet<int>(), exceptionListener);
            _dataSetExporter = new PluginDataSetExporter(updateListener);

            // One instance is shared by the organization-unit and task exporters, so both resolve
            // anonymous people the same way.
            var anonymousPersonService = new AnonymousPersonService(_organizationUnitsCache);
            _organizationUnitsExporter = new OrganizationUnitsExporter(appProvider, pilotApi, _dataSetExporter, 
                _organizationUnitsCache, exceptionListener, infoLogger, anonymousPersonService);
            _referenceBook = new ReferenceBook();
            _sourceFileRelations = new Dictionary<int, List<Tuple<int, Guid>>>();
            _accessLevelExporter = new AccessLevelExporter(appProvider.AppMain, _dataSetExporter, _organizationUnitsCache);
            _tasksExporter = new TasksExporter(appProvider.AppWorkFlow, _pilotApi, _dataSetExporter,
                _organizationUnitsCache, _storage, _logger, exceptionListener, anonymousPersonService);
        }

        public bool Cancelled
        {
            get
            {
                return _cancelled;
            }

            // Any assignment, true or false, is passed on to the data-set exporter. It also
            // disposes the report logger if StartExport has already created one.
            set
            {
                _cancelled = value;
                _dataSetExporter.Cancelled = value;
                if (_logReportLogger != null)
                {
                    _logReportLogger.Dispose();
                }
            }
        }

        public void StartExport(string databaseName, string databaseFolder, string faFolder)
        {
            LoggerSetup.Setup(databaseName);
            _logger.Info("Start export");
            // The returned info supplies the metadata used by MetadataExporter and the types
            // passed to ExportTasks.
            var info = _pilotApi.StartImport(databaseName, databaseFolder, faFolder);
            _metadataExporter = new MetadataExporter(info, _appProvider, _dataSetExporter, _pilotApi, _cache,
                _updateListener, _exportSettings.IsConvertStates, _referenceBook);
            // The shortcut type is passed as a delegate, so it is read each time the delegate is
            // invoked rather than at this point.
            _shortcutsExporter = new ShortcutsExporter(() => _metadataExporter.ShortcutType, _storage, _appProvider.AppMain,
                _dataSetExporter, _exceptionListener, _accessLevelExporter, _cache);

            _logReportLogger = new FileReportLogger();
            _filesExporter = new FilesExporter(_appProvider, _pilotApi, _logReportLogger);
            _fileHistoryExporter = new FileHistoryExporter(_appProvider, _dataSetExporter, _filesExporter,
                _organizationUnitsCache, _exportSettings.IsExportFiles, _exceptionListener, _cache, _logReportLogger, _exportSettings.IsExportAnnotations);
            var ecmFilesExporter = new EcmFilesExporter(_storage, _accessLevelExporter, _metadataExporter.ProjectFileType,
                _cache, _exportSettings);
            _documentHistoryExporter = new DocumentHistoryExporter(_appProvider, _dataSetExporter, _filesExporter,
                _organizationUnitsCache, _exportSettings.IsExportFiles, _exceptionListener, _cache, ecmFilesExporter, _logReportLogger, _exportSettings.IsExportAnnotations);
            // Must run before the object walk, because ExportObjects resolves creator ids from
            // this cache.
            _organizationUnitsExporter.CacheOrganizationUnits();
            _metadataExporter.ExportObjectTypes();

            if (_exportSettings.IsExportObjects)
            {
                ExportAllObjects();
            }

            if (_exportSettings.IsExportTasks)
            {
                ExportTasks(info.Metadata.Types);
            }

            // Runs whatever the settings say, after objects and tasks.
            _organizationUnitsExporter.Export();
            // Reference-book configuration restores exported objects from storage, so it runs only
            // when objects were exported.
            if (_exportSettings.IsExportObjects)
            {
                AddReferenceBookAttribute();
            }

            // A cancelled run still reaches this point. FinishImport is told whether the run was
            // cancelled.
            _updateListener.ProgressUpdated(100, 100, "Готово");
            _storage.Dispose();
            _logReportLogger.Dispose();
            _pilotApi.FinishImport(Cancelled);
            _logger.Info(string.Empty);
            _logger.Info("Finish export");
        }

        private void ExportTasks(IEnumerable<MType> types)
        {
            _tasksExporter.ExportTasks(_metadataExporter.TasksRootObj, types);
        }

        private void ExportAllObjects()
        {
            // The top-level project list. ExportDs calls ExportObjects for each row, with the root
            // object and root type as parent arguments, and this starts the recursive walk.
            var ds = _appProvider.AppMain.GetProjectList2(0, 0);
            _dataSetExporter.ExportDs(ds, ExportObjects, string.Empty, _metadataExporter.RootObj, _metadataExporter.RootType);
            _logger.AddHeader("Objects");
            // The root is upserted before the stored objects that list it as their parent.
            _pilotApi.UpsertObject(_metadataExporter.RootObj);
            _shortcutsExporter.ExportShortcuts(_shortcutVersions);            
            var counter = 0;
            // Second pass over every version stored during the walk. Relations can only be
            // resolved now, because both ends of a pair must already have a DObject id.
            foreach (int id in _storage.ImportedVersion)
            {
                if (_cancelled)
                {
                    return;
                }

                var dObject = _storage.RestoreObject(id);
                _logger.InfoFormat("[{0}]-[{1}]", id, dObject.Id);
                ApplyRelations(id, dObject);
                _storage.StoreObject(id, dObject);
                ExporterHelper.DoEvents();
                _pilotApi.UpsertObject(dObject);
                // Progress here is measured against the number of stored versions, not the file
                // count used during the walk.
                _updateListener.ProgressUpdated(_storage.ImportedVersion.Count, counter, "Экспорт объектов");
                counter++;
            }
        }

        /// <summary>
        /// Callback for one data-set row. param[0] is the parent DObject and param[1] is the parent
        /// MType. It builds one DObject, stores it and recurses into its children with itself as
        /// the new parent.
        /// </summary>
        private void ExportObjects(IPluginDataSet src, params object[] param)
        {
            var parentObj = param[0] as DObject;
            var parentType = param[1] as MType;
            var typeId = src.AsInteger("_ID_TYPE");
            if (_cache.IsSharpType(typeId))
            {
                return;
            }

            var type = _cache.GetNewTypeById(typeId);
            var versionId = src.AsInteger("_ID_VERSION");
            // A version seen again is not rebuilt. It is recorded for shortcut export instead.
            if (_storage.ImportedVersion.Contains(versionId))
            {
                _shortcutVersions.Add(versionId);
                return;
            }

            // Types that the parent type does not allow as children are skipped, together with
            // their whole subtree.
            if (!parentType.Children.Contains(type.Id))
            {
                return;
            }
            var adminId = _organizationUnitsCache.GetFirstAdminId();
            // -1 means no administrator was found, so the first person becomes the fallback
            // creator.
            if (adminId == -1)
            {
                adminId = _organizationUnitsCache.GetFirstPersonId();
            }

            var date = _appProvider.AppMain.GetInfoAboutVersion(0, string.Empty, string.Empty, string.Empty, versionId, 13);
            // When the version info names a person, that person's new id replaces the fallback
            // creator.
            if (!string.IsNullOrEmpty(date.AsString("_NAME")))
            {
                adminId = _organizationUnitsCache.GetPersonNewId(date.AsString("_NAME"));
            }

            var versionObj = new DObject
            {
                Id = Guid.NewGuid(),
                LastChange = 0,
                CreatorId = adminId,
                Created = date.AsDateTime("_DATEOFCREATE").ToUniversalTime(),
                TypeId = type.Id
            };

            _accessLevelExporter.ExportAccessLevels(versionId, versionObj, parentObj,
                adminId, _exportSettings.IsExportAccessLevels);

            // Project items get their title from the product name under the fixed title attribute
            // key, and they export file history. Other objects export attributes and document
            // history.
            if (ExporterHelper.IsProjectItemType(type))
            {
                var projectItemName = ExporterHelper.GetProjectItemName(src.AsString("_PRODUCT"));
                versionObj.Attributes.Add("Title 4C281306-E329-423A-AF45-7B39EC30273F", projectItemName);

                _fileHistoryExporter.ExportHistory(versionId, versionObj, _exportSettings.IsExportFileVersions);
            }
            else
            {
                // When the product value is not a Guid, it is written to the type's key attribute,
                // mapped to its new name, if the type has one.
                if (!ExporterHelper.IsGuid(src.AsString("_PRODUCT")))
                {
                    var attrName = _cache.GetKeyAttrByTypeName(type.Title);
                    if (!string.IsNullOrEmpty(attrName))
                    {
                        var titleAttrName = _metadataExporter.AttrsDictionary.GetValue(attrName) as string;
                        versionObj.Attributes.Add(titleAttrName, src.AsString("_PRODUCT"));
                    }
                }

                var ds = _appProvider.AppMain.GetInfoAboutVersion(0, string.Empty, string.Empty, string.Empty, versionId, 2);
                // versionId goes in as param[1]. ExportAttrValue needs it to pair source-file
                // relations.
                _dataSetExporter.ExportDs(ds, ExportAttrValue, string.Empty, versionObj, versionId);
                _documentHistoryExporter.ExportHistory(versionId, versionObj, _exportSettings.IsExportObjectVersions);
            }

            if (_exportSettings.IsConvertStates)
            {
                // States are written only when conversion is enabled and the cache knows a new
                // state for the old id.
                var idState = src.AsInteger("_ID_STATE");
                var state = _cache.GetNewStateById(idState);
                if (state != null)
                {
                    versionObj.Attributes[_metadataExporter.StateAttributeName] = state.Name;
                }
            }

            // Checked before the increment, so the temp directory is cleared on the first object
            // and then every 50th: indexes 0, 50, 100 and so on.
            if (_currentFileIndex % 50 == 0)
            {
                _appProvider.AppMain.ClearTempUserDir();
            }

            _updateListener.ProgressUpdated(_filesExporter.FilesCount, ++_currentFileIndex, "Экспорт объектов");
            parentObj.Children.Add(new DChild { ObjectId = versionObj.Id, TypeId = versionObj.TypeId });
            versionObj.ParentId = parentObj.Id;
            // Context becomes the parent id followed by the parent's own context, so it lists
            // ancestors from nearest to root.
            versionObj.Context.Add(parentObj.Id);
            versionObj.Context.AddRange(parentObj.Context);
            // Stored before descending into children. It is stored again afterwards, once
            // versionObj.Children holds the children added by the recursive calls.
            _storage.StoreObject(versionId, versionObj);

            // Non-document types recurse into their contained objects. Mountable document types
            // recurse into the objects linked under the fixed link name. Other documents have no
            // children.
            if (!_appCache.IsDocument(typeId))
            {
                var dsFolder = _appProvider.AppMain.GetLObjs(0, versionId, false);
                _dataSetExporter.ExportDs(dsFolder, ExportObjects, string.Empty, versionObj, type);
            }
            else if (type.IsMountable)
            {
                var ds = _appProvider.AppMain.GetLinkedObjects2(0, versionId, "Приложения", false, false, false);
                _dataSetExporter.ExportDs(ds, ExportObjects, string.Empty, versionObj, type);
            }

            _storage.StoreObject(versionId, versionObj);
        }    

        /// <summary>
        /// Adds a Reference relation for each recorded partner that was actually imported, pointing
        /// at the partner's new DObject id. Example: version 7 with source file 12 and Guid g gives
        /// 7 a relation g to 12's object and 12 a relation g to 7's object. Partners that were not
        /// imported are dropped.
        /// </summary>
        private void ApplyRelations(int versionId, DObject obj)
        {
            if (_sourceFileRelations.ContainsKey(versionId))
            {
                foreach (var versionIdAndRelationId in _sourceFileRelations[versionId].Where(id => _storage.ImportedVersion.Contains(id.Item1)))
                {
                    var dObject = _storage.RestoreObject(versionIdAndRelationId.Item1);
                    obj.Relations.Add(new DRelation
                    {
                        Id = versionIdAndRelationId.Item2,
                        TargetId = dObject.Id,
                        Type = RelationType.Reference
                    });
                }
            }
        }

        /// <summary>
        /// Callback for one attribute row. param[0] is the target DObject and param[1] is the
        /// version id. The source-file attribute is not copied; it becomes a pair of relations.
        /// Other values are typed by _ATTRTYPE: 0 string, 1 int, 2 double, 3 DateTime. Any other
        /// type is ignored.
        /// </summary>
        private void ExportAttrValue(IPluginDataSet src, params object[] param)
        {
            var dObj = param[0] as DObject;
            if (src.AsString("_NAME") == "Миниатюра")
            {
                return;
            }

            DValue dvalue;
            if (src.AsString("_NAME") == "#Исходный файл")
            {
                // The attribute value holds the version id of the related file. An unparsable
                // value gives 0.
                var sourceFileVersionId = GetIntValue(src.AsString("_VALUE"));
                var thumbnailVersionId = (int) param[1];
                var versionRelationId = Guid.NewGuid();
                AddSourceFileRelation(sourceFileVersionId, thumbnailVersionId, versionRelationId);
                // Recorded in both directions under the same Guid, so each object gets a matching
                // relation in ApplyRelations.
                AddSourceFileRelation(thumbnailVersionId, sourceFileVersionId, versionRelationId);
                return;
            }

            switch (src.AsInteger("_ATTRTYPE"))
            {
                case 0:
                    dvalue = src.AsString("_VALUE");
                    break;
                case 1:
                    dvalue = GetIntValue(src.AsString("_VALUE"));
                    break;
                case 2:
                    dvalue = GetFloatValue(src.AsString("_VALUE"));
                    break;
                case 3:
                    dvalue = GetDateTimeValue(src.AsString("_VALUE"));
                    break;
                default:
                    dvalue = null;
                    break;
            }

            if (dvalue != null)
            {
                // Only the Environment.NewLine sequence is removed from string values. Lone
                // line-feed characters stay.
                if (dvalue.StrValue != null)
                {
                    dvalue.Value = dvalue.StrValue.Replace(Environment.NewLine, string.Empty);
                }

                // The attribute is stored under its new name as mapped by the metadata exporter.
                var attrName = _metadataExporter.AttrsDictionary.GetValue(src.AsString("_NAME")) as string;
                dObj.Attributes.Add(attrName, dvalue);
            }
        }

        /// <summary>
        /// Parses with the current culture. A failed parse returns 0.0 instead of throwing.
        /// </summary>
        private double GetFloatValue(string value)
        {
            double tmp;
            double.TryParse(value, out tmp);
            return tmp;
        }

        /// <summary>
        /// A failed parse returns 0.
        /// </summary>
        private int GetIntValue(string value)
        {
            int tmp;
            int.TryParse(value, out tmp);
            return tmp;
        }

        /// <summary>
        /// Parses with the current culture. A failed parse returns DateTime.MinValue.
        /// </summary>
        private DateTime GetDateTimeValue(string value)
        {
            DateTime tmp;
            DateTime.TryParse(value, out tmp);
            return tmp;
        }

        /// <summary>
        /// Creates the list for a version on first use, then appends the pair.
        /// </summary>
        private void AddSourceFileRelation(int versionId, int relatedVersionId, Guid relationId)
        {
            List<Tuple<int, Guid>> relations;
            if (!_sourceFileRelations.TryGetValue(versionId, out relations))
            {
                relations = new List<Tuple<int, Guid>>();
                _sourceFileRelations[versionId] = relations;
            }

            relations.Add(Tuple.Create(relatedVersionId, relationId));
        }

        private bool IsSystemType(string oldTypeName)
        {
            return oldTypeName != "#Проектная папка" &&
                   oldTypeName != "#Файл" && oldTypeName.Contains("#");
        }

        /// <summary>
        /// Object-kind reference books are resolved row by row through
        /// ExportReferenceBookAttributes. Other kinds store their values inline: the attribute is
        /// removed, given an Attr configuration with one Item per value, re-added and the type is
        /// upserted. Example: value " A&amp;B " becomes &lt;Item&gt;A&amp;amp;B&lt;/Item&gt; after
        /// trimming and escaping.
        /// </summary>
        private void AddReferenceBookAttribute()
        {
            foreach (var refBookItem in _referenceBook.ReferenceBookItems)
            {
                if (refBookItem.Kind == ReferenceBookKind.Object)
                {
                    var ds = _appProvider.AppMain.GetInfoAboutVersion(0, refBookItem.ObjectTypeName, refBookItem.OldKeyAttribute, string.Empty, 0, 15);
                    _dataSetExporter.ExportDs(ds, ExportReferenceBookAttributes, "Настройка справочников", refBookItem);
                }
                else
                {
                    var type = refBookItem.Type;
                    var attribute = refBookItem.Attribute;
                    type.Attributes.Remove(attribute);
                    var builder = new StringBuilder();
                    builder.AppendLine(string.Format("<Attr Kind=\"{0}\" IsEditable=\"{1}\">", refBookItem.Kind, refBookItem.IsEditable));
                    foreach (var value in refBookItem.Values)
                    {
                        builder.AppendLine(string.Format("<Item>{0}</Item>", System.Security.SecurityElement.Escape(value.Trim())));
                    }

                    builder.AppendLine("</Attr>");
                    attribute.Configuration = builder.ToString();
                    type.Attributes.Add(attribute);
                    _pilotApi.UpsertType(type);
                }
            }
        }

        /// <summary>
        /// Points a reference-book attribute at the exported object of one source version. If that
        /// object is missing, the error goes to the exception listener and the row is skipped.
        /// </summary>
        private void ExportReferenceBookAttributes(IPluginDataSet src, params object[] param)
        {
            var refBookItem = param[0] as ReferenceBookItem;
            if (refBookItem == null)
            {
                return;
            }

            var versionId = src.AsInteger("_ID_VERSION");
            var dObject = _storage.RestoreObject(versionId);
            if (dObject == null)
            {
                var message = string.Format("Справочник, тип -[{0}], ключевой атрибут - [{1}], VersionId = [{2}] не найден в базе ЛОЦМАН. ",
                        refBookItem.ObjectTypeName,
                        refBookItem.OldKeyAttribute,
                        versionId) + "Возможно он был удален или отсутствует в дереве.";
                _exceptionListener.HandleError(new ConverterException(message));
                return;
            }
            var type = refBookItem.Type;
            var attribute = refBookItem.Attribute;
            var keyAttr = string.Empty;
            type.Attributes.Remove(attribute);
            // The key attribute comes from the named type's child types that have no children of
            // their own. If several match, the last one wins. If none match, it stays empty.
            foreach (var childTypeId in _cache.GetNewTypeByName(refBookItem.ObjectTypeName).Children)
            {
                var currentType = _cache.NewTypes.FirstOrDefault(t => t.Id == childTypeId);
                if (currentType != null && currentType.Children.Count == 0)
                {
                    keyAttr = _cache.GetKeyAttrByTypeName(currentType.Title);
                }
            }

            // The doubled braces produce literal braces around the key attribute, so key attribute
            // Name gives StringFormat="{Name}". Each row rewrites and upserts the type, so with
            // several rows the last one's Source remains.
            attribute.Configuration = string.Format("<Attr Kind=\"{0}\" Source=\"{1}\" StringFormat=\"{{{2}}}\" EditorType=\"{3}\" IsEditable=\"{4}\"/>",
                                          refBookItem.Kind, dObject.Id, keyAttr, refBookItem.EditorType, refBookItem.IsEditable);
            type.Attributes.Add(attribute);
            _pilotApi.UpsertType(type);
        }
    }
}
