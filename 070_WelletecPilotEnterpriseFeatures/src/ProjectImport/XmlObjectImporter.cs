/*
 * Imports an exported object tree, described by XML nodes, into the repository, and collects every
 * change in the shared modifier from the base class. The public ImportObjectAsync walks the XML
 * depth first. Each active export entity node is turned into an import action (create, create
 * empty, compare XPS, add other files, or shortcut), its repository children that are not in the
 * package are marked for deletion at its level, and its relations are queued. After the walk, the
 * queued relations are added in one pass, the deletion process is started, and the modifier is
 * returned. File import attaches files, detached signatures, signature requests and, for XPS-like
 * files, annotations with their chat messages. The relation queues are reset by each public call,
 * while the split-signature cache lives as long as the instance.
 */
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.Signature;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations;
using static Welletec.Pilot.Common.Annotations.AnnotationSerializers;
using Welletec.Pilot.Common.Signatures;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DocumentComparer;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Signatures;
using Welletec.Pilot.XpsRender.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using ImportedSignature = Welletec.Pilot.ClientCore.Signature.ImportedSignature;
using MemoryStream = System.IO.MemoryStream;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;
using ExportGostEntities = Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities;

namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    /// <summary>
    /// Depends on state inherited from ObjectImporterBase (_modifier, _repository, _createdObjects,
    /// _deleteObjectsManager, _importReport), so one instance accumulates changes across a whole
    /// import call.
    /// </summary>
    class XmlObjectImporter : ObjectImporterBase
    {
        /// <summary>
        /// Element name of the older file list format, whose children each hold one file name as
        /// inner text.
        /// </summary>
        private const string OLD_FILES_NAME_NODE = "FileNames";
        private readonly IImportProcessListener _processListener;
        private readonly AsyncObjectLoader _loader;
        /// <summary>
        /// Ids of all objects present in the package, mapped to their XML nodes. An id found here
        /// counts as a valid parent or relation target even before it exists in the repository, and
        /// it is never offered for deletion.
        /// </summary>
        private readonly Dictionary<Guid, XmlNode> _packageIds;
        /// <summary>
        /// Remark folder type. It is excluded from deletion candidates and used to find or create
        /// the folder that holds a document's annotations.
        /// </summary>
        private readonly INType _remarkFolderType;
        /// <summary>
        /// Decides which child types take part in export and import, and so which children may be
        /// marked for deletion.
        /// </summary>
        private readonly ITypeFilter _filter;
        /// <summary>
        /// Extra type filter that lets a type be created under a parent whose type does not list it
        /// as an allowed child.
        /// </summary>
        private readonly ITypeFilter _sourceFilesFilter;
        /// <summary>
        /// Signatures split out of a merged signature file, keyed by file path, so that each file
        /// is parsed only once even when several requests point at it.
        /// </summary>
        private Dictionary<string, IList<ImportedSignature>> _splittedSignaturesCache = new Dictionary<string, IList<ImportedSignature>>();
        /// <summary>
        /// Old-format relations queued during the walk as (source, target, type) and flushed after
        /// it.
        /// </summary>
        private List<(Guid, Guid, RelationType)> _addedObsoleteRelations;
        /// <summary>
        /// New-format relations queued during the walk as (source, relation record), carrying a
        /// relation name as well.
        /// </summary>
        private List<(Guid, ExportGostEntities.Relation)> _addedRelations;
        /// <summary>
        /// Id of the root node of the current import. The root keeps the caller's parent, and its
        /// title becomes the report's project name.
        /// </summary>
        private Guid _rootId;

        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(XmlObjectImporter));

        /// <summary>
        /// Builds the loaders and filters from the repository provided by the base class; the
        /// remark folder type is looked up once by its type name.
        /// </summary>
        public XmlObjectImporter(IContextWrapper ctx, IConnectionListener connectionListener, IImportProcessListener processListener, ILoadedObjectsManager loadedObjectsManager, IDialogService dialog, Dictionary<Guid, XmlNode> packageIds, IXpsImportManager importerManager, ImportReport importReport, IXpsEqualityResolver resolver, IXpsFileContentProvider xpsFileContentProvider, IFileImporter fileImporter, IFileStorageProvider fileStorageProvider)
            : base(ctx, dialog, loadedObjectsManager, importReport, importerManager, xpsFileContentProvider, resolver, fileImporter, fileStorageProvider)
        {
            _processListener = processListener;
            // Objects loaded for deletion checks and remark folder lookup go through this chain at
            // low priority.
            _loader = new AsyncObjectLoader(new SimultaneousLoader(new ObjectsLoader(_repository, connectionListener, dialog.UiThreadDispatcher, OperationPriority.Low)));
            _packageIds = packageIds;
            _filter = new ExportImportTypeFilter(() => _repository);
            _sourceFilesFilter = new PilotStorageTypeFilter(_repository, dialog.UiThreadDispatcher);
            _remarkFolderType = _repository.GetType("doc_remarksFolder");
        }

        #region IObjectImporter

        /// <summary>
        /// Entry point for one import. It resets the relation queues, stores the cancellation
        /// source for the recursive walk, and reads the root id. Relations are added only after the
        /// whole tree is processed, so every object the relations point at has already been created
        /// or restored in the modifier.
        /// </summary>
        public async Task<IModifier> ImportObjectAsync(XmlNode root, Guid parentGuid, INType parentType, int level, CancellationTokenSource cancellationTokenSource)
        {
            _addedObsoleteRelations = new List<(Guid, Guid, RelationType)>();
            _addedRelations = new List<(Guid, ExportGostEntities.Relation)>();
            _cancellationTokenSource = cancellationTokenSource;
            // Guid.Parse throws when the root's Id attribute is not a GUID, so a malformed root
            // stops the import before any change is made.
            _rootId = Guid.Parse(XmlAttrReader.TryToGetAttribute(root, AttributeNamesXml.Id, "info.xml", true));
            await ImportObjectAsync(root, parentGuid, parentType, level);
            // Only one relation format is applied per call. If any old-format relation was queued,
            // all new-format ones are ignored for this import.
            if (_addedObsoleteRelations.Any())
            {
                foreach (var (from, to, type) in _addedObsoleteRelations)
                    _modifier.AddRelation(from, to, type, null);
            }
            else
            {
                foreach (var (from, rel) in _addedRelations)
                    _modifier.AddRelation(from, rel.TargetId, rel.Type, rel.Name);
            }
            // Deletion is started last, after every node has registered its candidates at its
            // level, and it shares the import's cancellation source.
            _deleteObjectsManager.StartDeleteProcess(_cancellationTokenSource);

            return _modifier;
        }

        /// <summary>
        /// Any other node name makes the walk skip that node together with its whole subtree.
        /// </summary>
        public static bool CanImportNode(XmlNode root)
            => ExportObjectGost.IsActiveExportEntity(root.Name) ||
               ExportGostEntities.Children.IsChildrenEntity(root.Name) ||
               root.Name == "EcmChildren";
        #endregion

        #region private

        /// <summary>
        /// Recursive walk. The level grows only on entity nodes, so container nodes pass their
        /// level straight down. Example: the root entity, called with level 0, is processed at 1;
        /// its children container passes 1 on; a grandchild entity is processed at 2.
        /// </summary>
        private async Task ImportObjectAsync(XmlNode root, Guid parentId, INType parentType, int level)
        {
            if (!CanImportNode(root))
                return;

            if (ExportObjectGost.IsActiveExportEntity(root.Name))
            {
                // After processing, parentId and parentType become this node's id and type, so the
                // nodes below it are placed under it.
                level++;
                (parentId, parentType) = await ProcessExportObjectAsync(root, parentId, parentType, _cancellationTokenSource, level);
                // Deletion candidates are gathered after the import action, so an object created
                // by that action is already in the repository view.
                await SetObjectsToDeleteAsync(root, parentId, level);
            }

            // Children are awaited one by one, keeping XML order; a child's parent may be one
            // created by an earlier sibling's subtree.
            foreach (var child in root.ChildNodes)
                await ImportObjectAsync((XmlNode) child, parentId, parentType, level);
        }

        /// <summary>
        /// Returns the parent context for the node's children. It throws OperationCanceledException
        /// when cancellation was requested, and a node with an empty id is skipped, so its children
        /// attach to the previous parent.
        /// </summary>
        private async Task<(Guid, INType)> ProcessExportObjectAsync(XmlNode node, Guid parentId, INType parentType, CancellationTokenSource cancellationTokenSource, int level)
        {
            cancellationTokenSource.Token.ThrowIfCancellationRequested();
            var nodeId = Guid.Parse(XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.Id, "info.xml", true));
            if (nodeId == Guid.Empty)
                return (parentId, parentType);

            // Progress is reported only for nodes that carry a real id.
            _processListener.NextElementStarted();
            var type = _typeHelper.GetNType(node);

            // The root keeps the parent chosen by the caller; any other node may be moved by its
            // ParentId attribute.
            if (nodeId != _rootId)
                SetParent(node, ref parentId, ref parentType);

            // True when the object already exists locally or was created earlier in this same
            // import, for example when a node appears twice in the package.
            var computed = _loadedObjectsManager.IsObjectExists(nodeId) || _createdObjects.Contains(nodeId);
            var action = ImportActionFactory.GetAction(node, _repository.GetObject(nodeId), computed);

            await DoImportActionAsync(node, parentId, parentType, nodeId, type, action, level);
            // Relations are compared with the object's current relations, so existing ones are not
            // queued again.
            AddRelations(node, nodeId);

            return (nodeId, type);
        }

        /// <summary>
        /// кидает только такой ид, какой уже сущестыует. Это нужно, чтобы объект, который лежит в корне проекта не клался
        /// во временную папку, в папку, которая создалась дефолтом.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parentId"></param>
        private void SetParent(XmlNode node, ref Guid parentId, ref INType parentType)
        {
            // The ParentId attribute is optional; when it is missing or empty the current parent
            // stays. Guid.Parse throws on text that is present but not a GUID.
            var packageId = XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.ParentId, "info.xml", false);
            if (string.IsNullOrEmpty(packageId))
                return;

            var id = Guid.Parse(packageId);
            // An object already in the repository wins, and its type is read from the repository.
            // A package node is used next, and its type is read from the XML. Any other id is
            // ignored and the current parent is kept.
            if (_loadedObjectsManager.IsObjectExists(id))
            {
                parentId = id;
                parentType = _repository.GetObject(parentId).Type;
            }
            else if (_packageIds.TryGetValue(id, out var packageNode) && packageNode != null)
            {
                parentId = id;
                parentType = _typeHelper.GetNType(packageNode);
            }
        }

        /// <summary>
        /// Each child named Relations is classified as old or new format and its entries are
        /// queued. The object's current relations are read once and used for every duplicate check.
        /// </summary>
        private void AddRelations(XmlNode node, Guid nodeId)
        {
            var relations = _repository.GetObject(nodeId).Relations.ToList();

            foreach (XmlNode xmlRelations in node.ChildNodes)
            {
                if (xmlRelations.Name != "Relations")
                    continue;

                // проверка на пустые связи как для новых, так и для старых
                if (IsRelationsObsolete(xmlRelations))
                {
                    // старые связи
                    var (relType, targetId) = ReadObsoleteRelation(xmlRelations);
                    // ReadObsoleteRelation returns Guid.Empty when neither old layout could be
                    // parsed.
                    if (targetId == Guid.Empty)
                        continue;

                    var target = _repository.GetObject(targetId);
                    // если не доступен\не существует или связь сущесвует, то нолик
                    if (IsObsoleteRelationAppropriate(target, nodeId, relType, relations))
                        _addedObsoleteRelations.Add((nodeId, targetId, relType));
                }
                else
                {
                    // новые связи
                    var relationList = ReadDRelations(xmlRelations);
                    if (!relationList.Any())
                        continue;

                    foreach (var relation in relationList)
                    {
                        // Each target is looked up in the repository; only targets that pass
                        // IsRelationAppropriate are queued.
                        var target = _repository.GetObject(relation.TargetId);
                        if (IsRelationAppropriate(target, relation, relations))
                            _addedRelations.Add((nodeId, relation));
                    }
                }
            }
        }

        /// <summary>
        /// With exactly one child, the node counts as old only if its whole text is a GUID.
        /// Otherwise it counts as old when the first child is named Key or the second is named
        /// Value, ignoring case. Example: Key "Child" plus Value GUID counts as old, while a list
        /// of relation elements with attributes counts as new. A node with no children counts as
        /// new and then yields an empty list.
        /// </summary>
        private static bool IsRelationsObsolete(XmlNode rel)
        {
            // Потому что обратная сериализация юзалась только в версии 23.1.0, а после там был баг, ноды забивались пустыми тегами
            if (rel.ChildNodes.Count == 1)
                return Guid.TryParse(rel.InnerText, out _); // в версии 23.1.0 сериализовались только лдшники тегами

            // хоть надо проверять оба ноута на нулл, это не нужно, ибо ChildNodes.Count == 2, т.к. в ChildNodes лежат пары ключ-значение
            // проверять надо на какие-то левые значения в этом узле, ибо если что-то лежит в нем помимо пары ключ-значение,
            // то этот узел можно считать старым
            var fstNode = rel.ChildNodes.Item(0)?.Name;
            var sndNode = rel.ChildNodes.Item(1)?.Name;
            return !string.IsNullOrEmpty(fstNode) && fstNode.Equals("Key", StringComparison.OrdinalIgnoreCase) ||
                   !string.IsNullOrEmpty(sndNode) && sndNode.Equals("Value", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The target must be loaded and alive, or be in the package. It is rejected when the
        /// source already has a relation of that type to it, or when the reverse tuple (target to
        /// this node, same type) is already queued.
        /// </summary>
        private bool IsObsoleteRelationAppropriate(IObject target, Guid nodeId, RelationType relType, IEnumerable<DRelation> relations)
        {
            if (target.DataState == DataState.Loaded && target.StateInfo.State == ObjectState.Alive ||
                _packageIds.TryGetValue(target.Id, out _))
            {
                if (relations.Any(r => r.TargetId == target.Id && r.Type == relType) ||
                    _addedObsoleteRelations.Contains((target.Id, nodeId, relType)))
                    return false;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Same acceptance rule as the old format, except that the duplicate check also compares
        /// the relation name, and the queue check looks for this relation record queued with the
        /// target as its source, using the record's own equality.
        /// </summary>
        private bool IsRelationAppropriate(IObject target, ExportGostEntities.Relation xmlRelation, IEnumerable<DRelation> relations)
        {
            if (target.DataState == DataState.Loaded && target.StateInfo.State == ObjectState.Alive ||
                _packageIds.TryGetValue(target.Id, out _))
            {
                if (relations.Any(r => r.TargetId == target.Id && r.Type == xmlRelation.Type && r.Name == xmlRelation.Name) ||
                    _addedRelations.Contains((target.Id, xmlRelation)))
                    return false;

                return true;
            }
            return false;
        }

        /// <summary>
        /// If the node does not have exactly two children and its text is a GUID, the result is a
        /// Child relation to that id. Otherwise the first child's text is parsed as a RelationType
        /// name and the second child's text as the target GUID. If both fail, (Child, Guid.Empty)
        /// is returned, and the caller skips it.
        /// </summary>
        [Obsolete("Use ReadDRelation instead")]
        private (RelationType, Guid) ReadObsoleteRelation(XmlNode node)
        {
            var notObsolete = node.ChildNodes.Count != 2;
            if (notObsolete && Guid.TryParse(node.InnerText, out var id))
                return (RelationType.Child, id);

            var keyText = node.ChildNodes.Item(0)?.InnerText;
            var valueValueText = node.ChildNodes.Item(1)?.InnerText;
            if (Enum.TryParse(keyText, out RelationType relType) && Guid.TryParse(valueValueText, out var relId))
                return (relType, relId);

            return (RelationType.Child, Guid.Empty);
        }

        /// <summary>
        /// Each child needs Id and TargetId attributes that parse as GUIDs and a Type that parses
        /// as RelationType, or it is skipped. Enum.TryParse also accepts numeric text. Name is
        /// optional. VersionId is read as the creation time and falls back to DateTime.MinValue
        /// when it does not parse.
        /// </summary>
        private static IReadOnlyList<ExportGostEntities.Relation> ReadDRelations(XmlNode node)
        {
            var relations = new List<ExportGostEntities.Relation>();

            foreach (XmlNode relationNode in node.ChildNodes)
            {
                var sourceIdText = XmlAttrReader.TryToGetAttribute(relationNode, AttributeNamesXml.Id, "info.xml", true);
                var targetIdText = XmlAttrReader.TryToGetAttribute(relationNode, AttributeNamesXml.TargetId, "info.xml", true);
                if (!Guid.TryParse(sourceIdText, out var sourceId) ||
                    !Guid.TryParse(targetIdText, out var targetId))
                    continue;

                var typeText = XmlAttrReader.TryToGetAttribute(relationNode, AttributeNamesXml.Type, "info.xml", true);
                var name = XmlAttrReader.TryToGetAttribute(relationNode, AttributeNamesXml.Name, "info.xml", false);
                
                var createdText = XmlAttrReader.TryToGetAttribute(relationNode, AttributeNamesXml.VersionId, "info.xml", false);
                
                if (string.IsNullOrWhiteSpace(typeText) || 
                    !Enum.TryParse(typeText, out RelationType type))
                    continue;

                var time = DateTime.TryParse(createdText, out var created) ? created : DateTime.MinValue;
                    
                relations.Add(new ExportGostEntities.Relation(sourceId, targetId, type, name, time));
            }

            return relations;
        }

        /// <summary>
        /// Nodes flagged as helper objects never cause deletion of their repository children.
        /// </summary>
        private async Task SetObjectsToDeleteAsync(XmlNode node, Guid nodeId, int level)
        {
            if (IsHelperObject(node))
                return;

            await SetObjectsToDeleteAsync(_repository.GetObject(nodeId), level);
        }

        /// <summary>
        /// Candidates are children whose type passes the export/import filter and is not the remark
        /// folder type, minus those found in the package. Example: children A, B and C, where A is
        /// in the package and B's type is filtered out, leaves only C to load and mark.
        /// </summary>
        private async Task SetObjectsToDeleteAsync(IObject obj, int level)
        {
            var objectsIds = obj.Children.Where(x => _filter.Matches(x.TypeId) && x.TypeId != _remarkFolderType?.Id).Select(x => x.ObjectId).ToList();
            var fromImportObjectsIds = objectsIds.Where(id => !_packageIds.TryGetValue(id, out _)).ToList();

            if (fromImportObjectsIds.Any())
            {
                // Loading only happens when there is at least one candidate, and the delete
                // manager is told the level so that marks stay with this depth.
                var objects = (await _loader.LoadAsync(fromImportObjectsIds)).ToList();
                if (objects.Any())
                    _deleteObjectsManager.SetFilteredObjectsOnlyAtLevel(objects, level);
            }
        }

        /// <summary>
        /// The attribute text goes through bool.Parse, so a missing or empty value means false and
        /// any text other than true or false throws FormatException.
        /// </summary>
        private bool IsHelperObject(XmlNode root)
        {
            var helperObject = XmlAttrReader.TryToGetAttribute(root, AttributeNamesXml.IsHelperObject, "info.xml", false);
            return !string.IsNullOrEmpty(helperObject) && bool.Parse(helperObject);
        }

        /// <summary>
        /// An unknown action throws. Create adds the id to _createdObjects, so a later node with
        /// the same id is treated as already computed by the action factory.
        /// </summary>
        private async Task DoImportActionAsync(XmlNode node, Guid parentId, INType parentType, Guid nodeId, INType type, ImportAction action, int level)
        {
            switch (action)
            {
                case ImportAction.Create:
                    await CreateAsync(node, nodeId, type, parentId, parentType, level);
                    _createdObjects.Add(nodeId);
                    break;
                case ImportAction.CreateEmpty:
                    ImportEmptyObject(node, nodeId, parentId);
                    break;
                case ImportAction.CompareXps:
                    await StartCompareXpsAsync(node, nodeId, level);
                    break;
                case ImportAction.AnyFiles:
                    await ImportNotXpsAsync(node, nodeId, parentId, level);
                    break;
                case ImportAction.Shortcut:
                    CreateShortCut(node, nodeId, parentId);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The shortcut object's own id comes from the ShortCutId attribute, and nodeId is stored
        /// as the object it points to. Nothing happens when the shortcut already exists; a
        /// permanently deleted one is restored instead of created.
        /// </summary>
        private void CreateShortCut(XmlNode node, Guid nodeId, Guid parentId)
        {
            // Guid.Parse throws when ShortCutId is missing or not a GUID.
            var sourceId = Guid.Parse(XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.ShortCutId, "info.xml", false));
            if (_loadedObjectsManager.IsObjectExists(sourceId))
                return;
            
            // Both the type and the attribute are looked up by their full stored names.
            var type = _typeHelper.GetNType("Shortcut_E67517F1-93F5-4756-B651-133B816D43C8");
            var builder = _loadedObjectsManager.IsObjectDeleted(sourceId)
                ? _modifier.RestorePermanentlyDeletedObject(sourceId, parentId, type.Id)
                : _modifier.CreateObject(sourceId, parentId, type.Id);
            builder.SetAttribute("Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885", nodeId.ToString());

            var name = XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.FileName, "info.xml", false);
            // The report title is the node's file name without its extension.
            _importReport.ObjectCreated(sourceId, parentId, Path.GetFileNameWithoutExtension(name), type);
        }

        /// <summary>
        /// Updates an existing object from the files listed in its node. Only the first file
        /// decides the path: an XPS-like first file is dropped when the object already holds one, a
        /// new first file creates a snapshot, and a matching first file only merges signatures,
        /// annotations and changed attributes.
        /// </summary>
        private async Task ImportNotXpsAsync(XmlNode node, Guid nodeId, Guid parentId, int level)
        {
            var currentObject = _repository.GetObject(nodeId);
            var files = GetFiles(node, currentObject);
            var file = files.FirstOrDefault();
            if (file == null)
                return;
            // обсуждали, что если новый документ приходит, то его надо просто добивать файликами и шыльдю просвищать, а честно сравнивать не надо
            if (FileExtensionHelper.IsXpsAlike(file.FileName))
            {
                // xps не импортируются как annotation файлы
                var hasXpsInDatabase = currentObject.ActualFileSnapshot.Files.Any(p => FileExtensionHelper.IsXpsAlike(p.Name));
                if (hasXpsInDatabase)
                    return;
            }
            // если любой новый файл предлагается, то тут же перепаковывается и делается новый снапшот, который надо принимать
            if (file.IsNew)
            {
                var fileName = _fileImporter.GetFilePathOrThrow(file.FileName);
                // The content is reported as signed when the importer finds older signatures in
                // the file or the file carries signature requests.
                var isSignatured = _fileImporter.HasOldSignatures(fileName) || file.SignatureRequests.Any();
                _importReport.ObjectContentChanged(currentObject.Id, currentObject.Parent.Id, currentObject.Title, currentObject.Type, isSignatured);
                var obsoleteReason = GetSnapshotReason(node);
                // The snapshot must be created before the files are imported so that they land in
                // the new version.
                _modifier.EditObject(currentObject.Id).CreateSnapshot(obsoleteReason);
                var importParams = new ImportFilesParams
                {
                    CurrentObject = currentObject,
                    ImportFiles = files,
                    Node = node,
                    ObjId = nodeId,
                    Level = level,
                    Create = false,
                    ImportAllFilesAsNew = true,
                    ImportAnnotation = true
                };
                await ImportFilesAsync(importParams);
                // Attributes are written without comparing, onto the same object edit that holds
                // the new snapshot.
                ModifyAttributes(node, currentObject.Type, parentId, _modifier.EditObject(currentObject.Id));
            }
            else
            {
                // Нужно импортировать подписи, ибо они могут быть в старых файлах и их в новую версию надо вливать
                // а так же импортировать аннотации, ибо в новых версия ом может не быть новой ревизии и поэтому нужно привязываться к старой.
                var importParams = new ImportFilesParams
                {
                    CurrentObject = currentObject,
                    ImportFiles = files,
                    Node = node,
                    ObjId = nodeId,
                    Level = level,
                    Create = false,
                    ImportAllFilesAsNew = false,
                    ImportAnnotation = true
                };
                await ImportFilesAsync(importParams);
                // A null builder makes EditAttributes open its own edit, and only when the values
                // differ.
                EditAttributes(node, currentObject, parentId, null);
            }
        }

        /// <summary>
        /// Reads the type's importable attributes from the node and compares them with the object's
        /// current values of the same names. When CompareAttributes returns false nothing is
        /// written or reported; otherwise the values go to the given builder or to a fresh edit.
        /// </summary>
        private void EditAttributes(XmlNode node, IObject currentObject, Guid parentId, IObjectChangeBuilder builder)
        {
            var attributesToImportTypes = currentObject.Type.Attributes.Where(t => ExportImportUtils.AttrToImportMask(t)).ToList();
            var attributesToImportValues = ExportImportUtils.GetAttributesToImport(node, currentObject.Type, attributesToImportTypes, _typeHelper);
            var localAttributesValues = currentObject.Attributes
                .Where(x => attributesToImportTypes.Select(a => a.Name).Contains(x.Key)).ToList();
            if (!ExportImportUtils.CompareAttributes(attributesToImportTypes, attributesToImportValues, localAttributesValues))
                return; // если аттрибуты одинаковые, то мы выходим

            if (builder != null)
                builder.SetAttributes(attributesToImportValues);
            else
                _modifier.EditObject(currentObject.Id).SetAttributes(attributesToImportValues);

            _importReport.AttributesChanged(currentObject.Id, currentObject.Parent.Id, currentObject.Title, currentObject.Type);
        }

        /// <summary>
        /// Collects files from three places: the older FileNames list, the Files element with
        /// timestamps and signature requests, and, only when both give nothing, the node's own
        /// FileName attribute. With an object given, each file is hashed and matched by MD5 against
        /// its actual snapshot; a match gets that file's id and is marked not new.
        /// </summary>
        private List<ImportFile> GetFiles(XmlNode node, IObject curentObject = null)
        {
            var files = new List<ImportFile>();
            #region old
            var oldFileNames = GetFileNamesOld(node);
            if (oldFileNames.Any())
            {
                foreach (var oldname in oldFileNames)
                {
                    files.Add(new ImportFile { FileName = oldname });
                }
            }
            #endregion

            var storedFiles = node["Files"]?.ChildNodes;
            if (storedFiles != null)
            {
                foreach (XmlNode fileNode in storedFiles)
                {
                    var importFile = new ImportFile
                    {
                        FileName = XmlAttrReader.TryToGetAttribute(fileNode, AttributeNamesXml.FileName, "info.xml", false),
                        Created = GetDateFromTicksInXmlAttribute(fileNode, AttributeNamesXml.FileCreated),
                        Accessed = GetDateFromTicksInXmlAttribute(fileNode, AttributeNamesXml.FileAccessed),
                        Modified = GetDateFromTicksInXmlAttribute(fileNode, AttributeNamesXml.FileModified),
                        SignatureRequests = GetSignatureRequsets(fileNode),
                    };
                    files.Add(importFile);
                }
            }

            if (files.Count == 0)
            {
                // для старых в импорте 2.11.1
                var oldName = XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.FileName, "info.xml", false);
                if (!string.IsNullOrEmpty(oldName))
                    files.Add(new ImportFile
                    {
                        FileName = oldName,
                        Created = GetDateFromTicksInXmlAttribute(node, AttributeNamesXml.FileCreated),
                        Accessed = GetDateFromTicksInXmlAttribute(node, AttributeNamesXml.FileAccessed),
                        Modified = GetDateFromTicksInXmlAttribute(node, AttributeNamesXml.FileModified),
                    });
            }

            if (curentObject != null)
            {
                foreach (var file in files)
                {
                    var path = _fileImporter.GetFilePathOrThrow(file.FileName);
                    // For attached signature containers the embedded document is hashed, so a
                    // signed file still matches the unsigned copy stored in the snapshot.
                    using (var stream = OpenDocument(file, path))
                    {
                        var md5 = FileHelper.ComputeMd5(stream);
                        // тут надо искать не вообще md5 в файле, а в снапшоте.
                        if (!IsFileNew(curentObject, md5, out var copy))
                        {
                            file.FileId = copy.Id;
                            file.IsNew = false;
                        }
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// Returns a read-only memory stream over the signed content when the file is flagged as an
        /// attached signature that loads and holds a supported document; otherwise it opens the
        /// file itself for reading.
        /// </summary>
        private static Stream OpenDocument(ImportFile file, string filePath)
        {
            if (file.IsAttachedSignature && AttachedSignature.TryLoad(filePath, out var sAtt) &&
                sAtt.IsSupportedDocument)
            {
                return new MemoryStream(sAtt.Content, false);
            }

            return File.OpenRead(filePath);
        }

        /// <summary>
        /// Only the actual snapshot is searched, so a file equal to one in an older version still
        /// counts as new.
        /// </summary>
        private bool IsFileNew(IObject obj, Md5 md5, out INFile copy)
        {
            copy = obj.ActualFileSnapshot.Files.FirstOrDefault(x => x.Md5.Equals(md5));
            return copy == null;
        }

        /// <summary>
        /// The attribute stores DateTime ticks. Missing or non-numeric text gives null; for example
        /// "10000000" becomes one second after DateTime.MinValue. Ticks outside DateTime's range
        /// make the constructor throw.
        /// </summary>
        private DateTime? GetDateFromTicksInXmlAttribute(XmlNode node, AttributeNamesXml attr)
        {
            var ticksText = XmlAttrReader.TryToGetAttribute(node, attr, "info.xml", false);
            if (string.IsNullOrEmpty(ticksText))
                return null;

            if (!long.TryParse(ticksText, out var ticks))
                return null;

            return new DateTime(ticks);
        }

        /// <summary>
        /// Each child of SignatureRequests becomes one request. Its Id goes through the
        /// Guid(string) constructor, which throws when the attribute is missing or malformed.
        /// </summary>
        private static List<ImportSignatureRequest> GetSignatureRequsets(XmlNode node)
        {
            var requestsNode = node["SignatureRequests"]?.ChildNodes;
            var requests = new List<ImportSignatureRequest>();
            if (requestsNode != null)
            {
                foreach (XmlNode fileNode in requestsNode)
                {
                    var importReq = new ImportSignatureRequest
                    {
                        PublicKeyOid = XmlAttrReader.TryToGetAttribute(fileNode, 
                            AttributeNamesXml.PublicKeyOid, "info.xml", false),
                        CadesType = XmlAttrReader.TryToGetAttribute(fileNode, 
                            AttributeNamesXml.CadesType, "info.xml", false),
                        SignatureFileName = XmlAttrReader.TryToGetAttribute(fileNode, 
                            AttributeNamesXml.SignatureFileName, "info.xml", false),
                        Id = new Guid(XmlAttrReader.TryToGetAttribute(fileNode, 
                            AttributeNamesXml.Id, "info.xml", false)),
                        ShortSignId = XmlAttrReader.TryToGetAttribute(fileNode, 
                            AttributeNamesXml.ShortSignId, "info.xml", false)
                    };
                    requests.Add(importReq);
                }
            }

            return requests;
        }
        
        /// <summary>
        /// Children with empty text are skipped; a missing FileNames element gives an empty list.
        /// </summary>
        private static List<string> GetFileNamesOld(XmlNode node)
        {
            var fileNames = new List<string>();
            var fileNodes = node[OLD_FILES_NAME_NODE]?.ChildNodes;
            if (fileNodes != null)
            {
                foreach (XmlNode fileNode in fileNodes)
                {
                    if (string.IsNullOrEmpty(fileNode.InnerText))
                        continue;

                    fileNames.Add(fileNode.InnerText);
                }
            }

            return fileNames;
        }

        /// <summary>
        /// Handles a node whose object exists but brings no file. A document that already holds a
        /// supported file gets a new snapshot with all imported attributes written onto it; any
        /// other object only has changed attributes edited.
        /// </summary>
        private void ImportEmptyObject(XmlNode node, Guid nodeId, Guid parentId)
        {
            var nodeObject = _repository.GetObject(nodeId);
            // The root's existing title becomes the project name in the report.
            if (nodeId == _rootId)
                _importReport.ProjectName = nodeObject.Title;

            IObjectChangeBuilder builder = null;
            if (nodeObject.ActualFileSnapshot.Files.Any(p => FileExtensionHelper.IsSupportedDocument(p.Name)))
            {
                var obsoleteReason = GetSnapshotReason(node);
                builder = _modifier.EditObject(nodeId).CreateSnapshot(obsoleteReason);
                
                _importReport.EmptyDocAdded(nodeId, parentId, nodeObject.Title, nodeObject.Type);
                ModifyAttributes(node, nodeObject.Type, parentId, builder);
            }
            else
            {
                // не нужно создавать снапшот, если это не документ
                EditAttributes(node, nodeObject, parentId, builder);
            }
        }

        /// <summary>
        /// Writes every importable attribute onto the builder without comparing. The builder must
        /// not be null, unlike in EditAttributes.
        /// </summary>
        internal void ModifyAttributes(XmlNode node, INType type, Guid parentId, IObjectChangeBuilder builder)
        {
            var attributesToImport = type.Attributes.Where(t => ExportImportUtils.AttrToImportMask(t)).ToList();
            var attributes = ExportImportUtils.GetAttributesToImport(node, type, attributesToImport, _typeHelper);
            builder.SetAttributes(attributes);
        }

        /// <summary>
        /// Falls back to the base class's default import reason when the node has no
        /// SnapshotReason.
        /// </summary>
        private string GetSnapshotReason(XmlNode node)
        {
            var obsoleteReason = XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.SnapshotReason, "info.xml", false);
            obsoleteReason = string.IsNullOrEmpty(obsoleteReason) ? _importReason : obsoleteReason;
            return obsoleteReason;
        }

        /// <summary>
        /// Creates or restores the node's object unless it already exists. The type must be an
        /// allowed child of the parent type, the same type as the parent, or a type accepted by the
        /// source files filter; otherwise ImportException stops the walk.
        /// </summary>
        private async Task CreateAsync(XmlNode node, Guid nodeId, INType type, Guid parentId, INType parentType, int level)
        {
            // есть объект с таким id, значит создавать не надо
            if (_loadedObjectsManager.IsObjectExists(nodeId))
                return;

            if (!parentType.Children.Contains(type.Id) && parentType.Id != type.Id && !_sourceFilesFilter.Matches(type.Id))
            {
                throw new ImportException(string.Format(Resources.TypeDoesntContainAnotherTypeErrorFormat, parentType.Name, type.Name));
            }

            await AddNewObjectAsync(node, nodeId, parentId, type, level, _loadedObjectsManager.IsObjectDeleted(nodeId));
        }

        /// <summary>
        /// Attributes and access attributes for the current person's main position are set on the
        /// new or restored object before it is reported. Only types with files, or the type named
        /// File, go on to file import, always with every file imported as new.
        /// </summary>
        private async Task AddNewObjectAsync(XmlNode node, Guid nodeId, Guid parentGuid, INType type, int level, bool isDeleted = false)
        {
            var attributesToImportTypes = type.Attributes.Where(t => ExportImportUtils.AttrToImportMask(t)).ToList();
            var attributesToImportValues = ExportImportUtils.GetAttributesToImport(node, type, attributesToImportTypes, _typeHelper);
            var builder = isDeleted
                ? _modifier.RestorePermanentlyDeletedObject(nodeId, parentGuid, type.Id)
                : _modifier.CreateObject(nodeId, parentGuid, type.Id);
            builder.SetAttributes(attributesToImportValues);
            ExportImportUtils.SetAccessAttributes(type, builder, Core.ImmutableExtensions.MainPosition(_repository.CurrentPerson()));

            var newObject = builder.GetNewObject();
            if (nodeId == _rootId)
                _importReport.ProjectName = newObject.GetTitle(type);
            _importReport.ObjectCreated(nodeId, parentGuid, newObject.GetTitle(type), type);

            if (!type.HasFiles && type.Name != "File")
                return;

            var files = GetFiles(node);
            var importParams = new ImportFilesParams
            {
                ImportFiles = files,
                Node = node,
                ObjId = nodeId,
                Level = level,
                Create = true,
                ImportAllFilesAsNew = true,
                ImportAnnotation = true
            };
            await ImportFilesAsync(importParams);
        }

        /// <summary>
        /// Options for one ImportFilesAsync call. CurrentObject is null for objects created in this
        /// import. ImportAllFilesAsNew also re-imports files already matched by MD5, Create is
        /// passed on to the file importer, and ImportAnnotation gates annotation reading.
        /// </summary>
        private class ImportFilesParams
        {
            public IObject CurrentObject { get; set; }
            public List<ImportFile> ImportFiles { get; set; }
            public XmlNode Node { get; set; }
            public Guid ObjId { get; set; }
            public int Level { get; set; }
            public bool Create { get; set; }
            public bool ImportAllFilesAsNew { get; set; }
            public bool ImportAnnotation { get; set; }
        }

        /// <summary>
        /// Files are imported first because the signature step looks them up by the FileId assigned
        /// here. Annotations are read only when the first file is XPS-like, from the local package
        /// file, into the object's state as held by the modifier.
        /// </summary>
        private async Task ImportFilesAsync(ImportFilesParams importParams)
        {
            foreach (var importFile in importParams.ImportFiles.Where(importFile => importParams.ImportAllFilesAsNew || importFile.IsNew))
                importFile.FileId = _fileImporter.ImportFile(importParams.ObjId, importParams.Create, importFile, _modifier, importFile.Created, importFile.Modified, importFile.Accessed);

            ImportDetachedSignatures(importParams);

            if (!importParams.ImportAnnotation)
                return;

            var filename = importParams.ImportFiles.FirstOrDefault()?.FileName;
            if (string.IsNullOrEmpty(filename) || !FileExtensionHelper.IsXpsAlike(filename))
                return;

            var filePath = _fileImporter.GetFilePathOrThrow(filename);
            await ImportAnnotationsAsync(filePath, _modifier.EditObject(importParams.ObjId).GetNewObject(), importParams.Level);
        }

        /// <summary>
        /// For each signature request, the signature is imported, the request with the same id is
        /// replaced on that file, and a change is reported. Files are indexed by name for the
        /// lookups, and ToDictionary throws if two files in one node share a name.
        /// </summary>
        private void ImportDetachedSignatures(ImportFilesParams importParams)
        {
            var builder = _modifier.EditObject(importParams.ObjId);
            // cache by FileName
            var cachedFilesByName = importParams.ImportFiles.ToDictionary(x => x.FileName, y => y);

            foreach (var file in importParams.ImportFiles)
            {
                INFile copy = null;
                // The matching snapshot file supplies the signs already recorded for the request,
                // so they are kept alongside the new one.
                if (importParams.CurrentObject != null)
                    copy = importParams.CurrentObject.ActualFileSnapshot.Files.FirstOrDefault(x => x.Id == file.FileId);
                
                foreach (var req in file.SignatureRequests)
                {
                    var id = ImportSignature(req, file, cachedFilesByName, importParams);
                    if (!id.HasValue)
                        continue;
                    
                    var dSignatureRequest = GetDRequsts(id.ToString(), req, copy);

                    var result = 0;
                    // Removing first keeps one request per id. A positive count means an existing
                    // request was replaced, which is worth reporting only for an object that
                    // already existed.
                    builder.RemoveSignatureRequest(x => x.Id == file.FileId, x => x.Id == dSignatureRequest.Id, out result);
                    if (result > 0 && importParams.CurrentObject != null)
                    {
                        _importReport.SignatureRequestsChanged(importParams.CurrentObject.Id, importParams.CurrentObject.Parent.Id, importParams.CurrentObject.Title, importParams.CurrentObject.Type);
                    }
                    builder.AddSignatureRequest(x => x.Id == file.FileId, dSignatureRequest);
                }
            }
        }
        
        /// <summary>
        /// Попытаться получить id для подписи. Возвращает null, если попытка не увенчалась успехом.
        /// </summary>
        /// <returns></returns>
        private Guid? ImportSignature(ImportSignatureRequest req, ImportFile file, Dictionary<string, ImportFile> filesByName, ImportFilesParams importParams)
        {
            if (req.SignatureFileName != file.FileName && filesByName.TryGetValue(req.SignatureFileName, out var relatedSignFileInXps))
            {
                if (!importParams.ImportAllFilesAsNew && !relatedSignFileInXps.IsNew)
                    return null;

                return relatedSignFileInXps.FileId;
            }

            var signFileName = _fileImporter.GetFilePathOrThrow(req.SignatureFileName);
            var sign = GetSignatureFromMergedFile(req, signFileName, importParams.CurrentObject);
            if (sign == null)
                return null;
            
            var storage = _ctx.GetFileStorage();
            // The same local time is used as the created, modified and accessed time of the
            // signature file.
            var date = DateTime.Now;
            var re = new DocumentInfo($"{file.FileName}{req.Id}.sig", 
                () => new MemoryStream(sign.Signature), date, date, date);
            return _modifier.EditObject(importParams.ObjId).AddFile(re, storage).Id;
        }

        /// <summary>
        /// Splits a merged signature file once per path and caches the result. An attached
        /// signature container gives its own signatures; any other file goes through
        /// ImportSignatureService. Returns the first signature whose short id matches the request
        /// and whose MD5 is not already in the object's actual snapshot; with no object, every
        /// signature is eligible.
        /// </summary>
        private ImportedSignature GetSignatureFromMergedFile(ImportSignatureRequest req,
            string mergedFilePath, IObject currentObject = null)
        {
            var importFromFileContent = new ImportSignatureService();
            if (!_splittedSignaturesCache.TryGetValue(mergedFilePath, out var signs))
            {
                if (AttachedSignature.TryLoad(mergedFilePath, out var attSignature))
                    signs = GetAttachedSignatures(attSignature, mergedFilePath);
                else
                    signs = importFromFileContent.GetSignatures(new[] { mergedFilePath }, true);
                _splittedSignaturesCache[mergedFilePath] = signs;
            }
            foreach (var sign in signs)
            {
                INFile copy;
                if (currentObject == null || IsFileNew(currentObject, sign.GetSignatureMd5(), out copy))
                {
                    if (sign.ShortSignId == req.ShortSignId)
                        return sign;
                }
            }

            return null;
        }

        /// <summary>
        /// Each signature gets a fresh Guid, its base64 text and the source path; the short id is
        /// computed from its encoded bytes.
        /// </summary>
        private static IList<ImportedSignature> GetAttachedSignatures(AttachedSignature attachedSignature, string filePath)
        {
            return attachedSignature.Signatures
                .Select(x => new ImportedSignature(Guid.NewGuid(), x.ToBase64(), filePath)
                {
                    ShortSignId = AttachedSignature.GetShortId(x.Encoded),
                })
                .ToList();
        }

        /// <summary>
        /// Builds an additional request with no position. A CadesType that fails to parse leaves
        /// the enum's default value. Signs already on the file's request with the same id come
        /// first and the new one is appended, for example [s1] plus s2 gives [s1, s2].
        /// </summary>
        private static DSignatureRequest GetDRequsts(string sign, ImportSignatureRequest req, INFile file)
        {
            CadesType type;
            Enum.TryParse(req.CadesType, out type);
            var signatureRequest = new DSignatureRequest()
            {
                Id = req.Id,
                PositionId = -1,
                IsAdditional = true,
                IsAdvancementRequired = false,
                LastSignCadesType = type,
                PublicKeyOid = req.PublicKeyOid
            };
            var signatureRequests = file?.SignatureRequests.FirstOrDefault(x => x.Id == req.Id);
            if (signatureRequests != null)
                signatureRequest.Signs.AddRange(signatureRequests.Signs);
            
            signatureRequest.Signs.Add(sign);
            return signatureRequest;
        }

        /// <summary>
        /// Compares against the first XPS-like file in the object's actual snapshot, using the file
        /// named by the node's FileName attribute.
        /// </summary>
        private async Task StartCompareXpsAsync(XmlNode node, Guid nodeId, int level)
        {
            var currentObject = _repository.GetObject(nodeId);
            var fileName = XmlAttrReader.TryToGetAttribute(node, AttributeNamesXml.FileName, "info.xml", false);
            _fileImporter.GetFilePathOrThrow(fileName);
            var fileToCompare = currentObject.ActualFileSnapshot.Files.FirstOrDefault(p => FileExtensionHelper.IsXpsAlike(p.Name));
            await CompareFileAsync(currentObject, fileToCompare, _ctx.GetFileLoadOperationFactory(), node, fileName, level);

        }

        /// <summary>
        /// Loads the stored file and compares its content with the local file through the resolver.
        /// A new version gets a snapshot, all files imported as new, and overwritten attributes.
        /// Otherwise resolver signatures are added as files, only files and annotations that
        /// changed are merged, and changed attributes are edited; afterwards, unless the file is
        /// the same, differing signature definitions replace the requests. Every exception,
        /// cancellation included, goes to the process listener instead of propagating.
        /// </summary>
        internal async Task CompareFileAsync(IObject currentObject, INFile fileToCompare, IFileLoadOperationFactory factory, XmlNode node, string fileName, int level)
        {
            try
            {
                var cacheObj = new DocumentObject(currentObject, true);
                var path = _fileImporter.GetFilePathOrThrow(fileName);
                using (var stream = await factory.LoadFileAsync(fileToCompare))
                {
                    var downloader = new UpdatableXpsOrPdfPartDownloader(
                        cacheObj.DObject
                        , _ctx.GetFileLoadOperationFactory()
                        , _repository,
                        new GraphicElementContentFactory(_dispatcher),
                        _dispatcher);
                    using (var content = await _xpsFileContentProvider.GetXpsFileAsync(cacheObj, fileToCompare, downloader, stream.CreateMemoryStream()))
                    {
                        using (var file = File.OpenRead(path))
                        {
                            _resolver.Compare(file, content);
                        }
                    }

                    // GetFiles with the object sets IsNew and FileId from the MD5 match against
                    // the actual snapshot.
                    var files = GetFiles(node, currentObject);
                    // в одном снапшоте может быть lбо xps, либо djvu, поэтому files[0] корректен
                    if (_resolver.NewVersion)
                    {
                        var obsoleteReason = GetSnapshotReason(node);
                        _modifier.EditObject(currentObject.Id).CreateSnapshot(obsoleteReason);
                        _importReport.ObjectContentChanged(currentObject.Id, cacheObj.ParentId, cacheObj.GetTitle(), currentObject.Type, _resolver.HasSignatures);
                        var importParams = new ImportFilesParams
                        {
                            CurrentObject = currentObject,
                            ImportFiles = files,
                            Node = node,
                            ObjId = currentObject.Id,
                            Level = level,
                            Create = false,
                            ImportAllFilesAsNew = true,
                            ImportAnnotation = true
                        };
                        await ImportFilesAsync(importParams);
                        ModifyAttributes(node, currentObject.Type, currentObject.Parent.Id, _modifier.EditObject(currentObject.Id));
                        return;
                    }
                    else
                    {
                        // применение подписи
                        if (_resolver.NewSignatures.Any())
                        {
                            var builder = _modifier.EditObject(currentObject.Id);
                            // Each signature found by the resolver is serialized and stored as a
                            // separate file on the object.
                            foreach (var sign in _resolver.NewSignatures)
                            {
                                var signatureStream = DigitalSignatureSerializer.Serialize(sign);
                                var date = DateTime.UtcNow;
                                var di = new DocumentInfo("PilotDigitalSignature", () => signatureStream, date, date, date);
                                builder.AddFile(di, _ctx.GetFileStorage());
                            }
                        }
                        // если файл одинаков, то добавляем его, чтобы могли юзаться атрибуты и аннотации.
                        files[0].IsNew = false;
                        // Annotations are imported only when the resolver found them different,
                        // and only files that did not match by MD5 are imported.
                        var importParams = new ImportFilesParams
                        {
                            CurrentObject = currentObject,
                            ImportFiles = files,
                            Node = node,
                            ObjId = currentObject.Id,
                            Level = level,
                            Create = false,
                            ImportAllFilesAsNew = false,
                            ImportAnnotation = !_resolver.SameAnnotations
                        };
                        await ImportFilesAsync(importParams);
                        EditAttributes(node, currentObject, currentObject.Parent.Id, null);
                    }
                }

                // Signature requests are left as they are when the resolver reports the same file.
                if (_resolver.SameFile)
                    return;

                if (!_resolver.SameSignatureDefinitions)
                {
                    ReplaceSignatureRequests(_modifier.EditObject(currentObject.Id), _resolver);
                    _importReport.SignatureRequestsChanged(currentObject.Id, currentObject.Parent.Id, cacheObj.GetTitle(), currentObject.Type);
                }
            }
            catch (Exception ex)
            {
                // The error reaches the listener, and the walk continues with the next node.
                _processListener.ExceptionOccured(ex);
            }
        }

        /// <summary>
        /// Парсинг аннотаций из Xps документа
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="document"></param>
        private async Task ImportAnnotationsAsync(string filename, INObject document, int level)
        {
            // The package is opened from a memory stream built from the local file, and
            // annotations and messages are extracted from it.
            var xpsImporter = new XpsImporter(_dispatcher, _ctx);
            using (var source = File.Open(filename, FileMode.Open))
            using (var package = Package.Open(source.CreateMemoryStream(), FileMode.Open, FileAccess.ReadWrite))
            {
                xpsImporter.ExtractAnnotationsAndMessages(out var annotations, package, false);
                await ImportAnnotationsAsync(annotations, document, level);
            }
        }

        /// <summary>
        /// Merges annotations into the remark folder tied to the document's actual snapshot
        /// creation time, creating that folder on the first new annotation. Markup annotations are
        /// read from base64 and their latest version is used; other annotations use their newest
        /// container, restamped with the snapshot time. Existing annotations are edited, missing
        /// ones are created or restored, and chat messages are synced. Folder children not in the
        /// package are then marked for deletion one level down.
        /// </summary>
        public async Task ImportAnnotationsAsync(IList<DAnnotation> annotations, INObject document, int level)
        {
            // если нету папки замечаний у документа, то возвращаемся
            if (!_repository.GetType(document.TypeId).Children.Any(x => x.Equals(_remarkFolderType.Id)))
                return;
            // Annotations sit one level below their document, so their deletion marks use a deeper
            // level.
            level++;
            var folderId = await GetFolderIdAsync(document);
            var added = false;
            var changed = false;
            var msgChanged = false;

            // если созданных аннотаций нет, а хотим создавать, то создаем новую папку
            foreach (var annotation in annotations)
            {
                var annotationId = Guid.Empty;
                // Markup annotations are skipped when they have no markups or an empty id.
                if (!string.IsNullOrEmpty(annotation.Markups))
                {
                    var serializedMarkups = MarkupSerializer.Deserialize(Convert.FromBase64String(annotation.Markups));
                    var markups = serializedMarkups?.GetLatestVersion()?.Markups;

                    if (markups == null || !markups.Any() || annotation.AnnotationId == Guid.Empty)
                        continue;

                    annotationId = annotation.AnnotationId;
                    if (!_loadedObjectsManager.IsObjectExists(annotationId))
                    {
                        if (folderId == Guid.Empty)
                            folderId = XpsRenderAnnotationsModifier.CreateFolder(document.Id, document.ActualFileSnapshot.Created, _modifier, _repository);
                        XpsRenderAnnotationsModifier.CreateMarkupAnnotation(document.TypeId, annotationId, folderId, document.ActualFileSnapshot.Created, annotation,
                            markups, _repository, _modifier, _loadedObjectsManager.IsObjectDeleted(annotationId));
                        added = true;
                    }
                    else if (EditMarkupAnnotation(annotation, document.ActualFileSnapshot.Created, markups))
                    {
                        changed = true;
                    }
                }
                else
                {
                    // Annotations without markups need at least one container, or they are
                    // skipped.
                    var containers = ExportImportUtils.ReadAnnotationContainers(annotation);
                    if (!containers.Any())
                        continue;

                    var container = containers.OrderByDescending(x => x.Version).First();
                    annotationId = container.AnnotationId;
                    // The container is stamped with the snapshot creation time so that it is
                    // stored as that version.
                    container.Version = document.ActualFileSnapshot.Created;
                    if (!_loadedObjectsManager.IsObjectExists(annotationId))
                    {
                        if (folderId == Guid.Empty)
                            folderId = XpsRenderAnnotationsModifier.CreateFolder(document.Id, document.ActualFileSnapshot.Created, _modifier, _repository);
                        XpsRenderAnnotationsModifier.CreateAnnotation(document.TypeId, folderId, document.ActualFileSnapshot.Created, annotation, container, _repository,_modifier, _loadedObjectsManager.IsObjectDeleted(annotationId));
                        added = true;
                    }
                    else if (EditAnnotation(annotation, container, document.ActualFileSnapshot.Created))
                    {
                        changed = true;
                    }
                }
                
                // The message sync also runs for an annotation that was skipped by neither branch
                // but left unchanged.
                if (await ImportMessageAsync(annotation, annotationId))
                    msgChanged = true;
            }
            var folder = await _loader.LoadAsync(folderId);
            await SetObjectsToDeleteAsync(folder, level);

            WriteToReport(document, changed, added, msgChanged);
        }

        /// <summary>
        /// Returns true when a chat message was created or edited. An annotation without message
        /// text is left alone. When no message is found but the chat was loaded, nothing is
        /// created. When no chat exists, one is created for the annotation together with its text
        /// message. An existing message is edited only when its text differs.
        /// </summary>
        private async Task<bool> ImportMessageAsync(DAnnotation annotation, Guid annotationId)
        {
            if (string.IsNullOrEmpty(annotation.MessageText))
                return false;

            var messageLoader = new ImportMessageLoader(_ctx, _dispatcher);
            var message =
                (await messageLoader.LoadAsync(annotationId))
                .FirstOrDefault(x => x.Id == annotationId || x.RelatedMessageId == annotationId);

            var messageModifier = _repository.NewMessageModifier();
            if (message == null)
            {
                if (messageLoader.ChatLoaded)
                    return false;

                messageModifier.SendCreateChatMessage(annotationId, annotation.AnnotationText, null, ChatKind.ObjectRelated);
                messageModifier.SendTextMessage(annotationId, annotation.MessageText, null, annotationId);
                return true;
            }
            if (message.GetMessageData<DTextMessageData>().Text != annotation.MessageText)
            {
                messageModifier.SendEditTextMessage(annotationId, annotationId, annotation.MessageText, null);
                return true;
            }
            return false;
        }

        private async Task<Guid> GetFolderIdAsync(INObject document)
        {
            return (await GetFolderAsync(document))?.Id ?? Guid.Empty;
        }

        /// <summary>
        /// Loads each remark folder child in turn and returns the first one tied to the document's
        /// actual snapshot creation time, or null when none is.
        /// </summary>
        private async Task<IObject> GetFolderAsync(INObject document)
        {
            var folders = document.Children.Where(x => x.TypeId == _remarkFolderType.Id).ToList();
            foreach (var folder in folders)
            {
                var tmp = await _loader.LoadAsync(folder.ObjectId);
                if (XpsRenderAnnotationsModifier.IsRemarksFolderRelatedToSnapshot(tmp, document.ActualFileSnapshot.Created))
                    return tmp;
            }
            return null;
        }

        /// <summary>
        /// The text attribute is rewritten only when the stored text differs from both the raw and
        /// the formatted new text. The annotation attribute holds a serialized list of containers,
        /// and the newest one is compared. The attribute is rewritten when no version-specific key
        /// exists (version ticks 5 means key "annotation5"), when there is no old container, or
        /// when the old one differs.
        /// </summary>
        private bool EditAnnotation(DAnnotation newAnnotation, AnnotationContainer newContainer, DateTime version)
        {
            var changed = false;
            var remark = _repository.GetObject(newContainer.AnnotationId);
            var annotationText = ExportImportUtils.GetAnnotationText(remark);
            var newAnnotationText = XpsRenderAnnotationsModifier.GetAnnotationText(newAnnotation);
            if (annotationText != newAnnotation.AnnotationText && annotationText != newAnnotationText)
            {
                _modifier.EditObject(remark.Id).SetAttribute("text", newAnnotationText);
                changed = true;
            }

            AnnotationContainer oldContainer = null;
            var attributeValue = remark.Attributes.FirstOrDefault(x => x.Key == "annotation").Value;
            if (attributeValue != null)
            {
                using (var reader = new StringReader((string)attributeValue))
                {
                    if (AnnotationSerializer.Deserialize(reader) is List<AnnotationContainer> oldContainers)
                        oldContainer = oldContainers.OrderByDescending(c => c.Version).FirstOrDefault();
                }
            }

            if (remark.Attributes.All(x => x.Key != "annotation" + version.Ticks) ||
                oldContainer == null || !oldContainer.Equals(newContainer))
            {
                _modifier.EditObject(remark.Id).SetRemarkAnnotationAttribute(version, newContainer, remark.Source, true);
                changed = true;
            }
                
            return changed;
        }

        /// <summary>
        /// Uses the same text rule as EditAnnotation. The markups attribute is deserialized and its
        /// version for these ticks is compared element by element; a missing attribute, version or
        /// difference causes a rewrite.
        /// </summary>
        private bool EditMarkupAnnotation(DAnnotation newAnnotation, DateTime version, IReadOnlyList<Markup> markups)
        {
            var changed = false;
            var remark = _repository.GetObject(newAnnotation.AnnotationId);
            var annotationText = ExportImportUtils.GetAnnotationText(remark);
            var newAnnotationText = XpsRenderAnnotationsModifier.GetAnnotationText(newAnnotation);
            if (annotationText != newAnnotation.AnnotationText && annotationText != newAnnotationText)
            {
                _modifier.EditObject(remark.Id).SetAttribute("text", newAnnotationText);
                changed = true;
            }

            if (remark.Attributes.TryGetValue("markups", out var value))
            {
                var oldMarkups = MarkupSerializer.Deserialize(value.ArrayByteValue)?.GetVersion(version.Ticks)?.Markups;
                if (oldMarkups == null || !oldMarkups.SequenceEqual(markups))
                {
                    _modifier.EditObject(remark.Id).SetMarkupAttribute(version, markups, remark.Source, true);
                    changed = true;
                }
            }
            else
            {
                _modifier.EditObject(remark.Id).SetMarkupAttribute(version, markups, remark.Source, true);
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// A change in any annotation is reported alone; otherwise additions and message changes
        /// can both be reported for the same document.
        /// </summary>
        private void WriteToReport(INObject document, bool changed, bool added, bool msgChanged)
        {
            var type = _repository.GetType(document.TypeId);
            if (changed)
            {
                _importReport.AnnotationsChanged(document.Id, document.ParentId, document.GetTitle(type), type);
                return;
            }

            if (added)
            {
                _importReport?.AnnotationsAdded(document.Id, document.ParentId, document.GetTitle(type), type);
            }

            if (msgChanged)
            {
                _importReport?.AnnotationMessagesChanged(document.Id, document.ParentId, document.GetTitle(type), type);
            }
        }
        #endregion
    }
}
