/*
 * Stores annotations from the XPS renderer in the repository as remark objects. They sit under
 * "doc_remarksFolder" children of a document, and each folder is tagged with a UTC snapshot
 * version. An instance holds the current document object and subscribes to repository
 * notifications for its id, so Notify can reload it after changes. Static helpers create folders
 * and annotation objects from containers or markups, apply initial states through the transition
 * manager, and build the display text. Instance methods save, copy, delete chat message files and
 * move annotations into a "deleted" state. Most helpers only add changes to a caller's modifier
 * and leave applying them to the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.Client.ProjectImport;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations;
using Welletec.Pilot.Common.States;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Signatures;
using static Welletec.Pilot.Client.Xps.Annotations.AnnotationsExtensions;

namespace Welletec.Pilot.Client.Annotations
{
    internal class XpsRenderAnnotationsModifier : IXpsRenderAnnotationModifier, IObjectsListener, IDispatchingListener
    {
        private readonly IProjectionsRepository _repository;
        private IObject _actualObject;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Version passed to every annotation created by the instance SaveToDb. When none is given,
        /// it is the default DateTime converted to UTC.
        /// </summary>
        private readonly DateTime _version;

        public XpsRenderAnnotationsModifier(IProjectionsRepository repository, IContextThreadDispatcher dispatcher, IObject actual, DateTime version = new DateTime())
        {
            _repository = repository;
            _actualObject = actual;
            _dispatcher = dispatcher;
            _version = version.ToUniversalTime();
            // Subscribing for this id is what makes Notify fire, so _actualObject stays current
            // for later snapshot and file lookups.
            repository.Subscribe(new[] { actual.Id }, this);
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public void SaveToDb(IEnumerable<AnnotationContainerWithAttributes> annotations)
        {
            SaveToDb(annotations, _actualObject, _repository);
        }

        /// <summary>
        /// Ensures a remarks folder exists for the target version, creating it in the same modifier
        /// if needed. It then rewrites the annotation attribute on each annotation's source object;
        /// Item2 decides whether the position is updated. Everything is applied in one call at the
        /// end.
        /// </summary>
        public void CopyAnnotations(IEnumerable<Tuple<AnnotationContainerWithAttributes, bool>> annotations, DateTime? versionUtc = null)
        {
            var modifier = _repository.NewModifier();
            if (versionUtc == null)
                versionUtc = _actualObject.ActualFileSnapshot.Created.ToUniversalTime();
            GetAnnotationsFolderForSnapshot(_repository, _actualObject, versionUtc.Value, modifier);
            foreach (var annotated in annotations)
            {
                var document = _repository.GetObject(annotated.Item1.Id).Source;
                modifier.EditObject(document).SetRemarkAnnotationAttribute(versionUtc.Value, annotated.Item1.Annotation, document, updatePosition: annotated.Item2);
            }
            modifier.Apply();
        }

        /// <summary>
        /// Static import path that works from DAnnotation data. It creates one new remarks folder
        /// for the document's current snapshot on every call and adds each annotation to it.
        /// Nothing here calls Apply on the modifier.
        /// </summary>
        public static void SaveToDb(IList<DAnnotation> annotations, INObject document, IModifier modifier, IProjectionsRepository repo)
        {
            // Returns early when there is nothing to save, or when the document's type does not
            // allow a remarks folder child.
            if ((!annotations.Any()) || (!repo.GetType(document.TypeId).Children.Any(x => x.Equals(repo.GetType("doc_remarksFolder").Id))))
                return;

            var version = document.ActualFileSnapshot.Created.ToUniversalTime();
            var folderId = CreateFolder(document.Id, version, modifier, repo);

            foreach (var annotation in annotations)
            {
                Guid id = Guid.Empty;
                if (!string.IsNullOrEmpty(annotation.Markups))
                {
                    // Markups are base64 text holding serialized markup history, and only the
                    // latest version's markups are kept. An annotation whose latest version has no
                    // markups is skipped.
                    var markups = MarkupSerializer.Deserialize(Convert.FromBase64String(annotation.Markups))?.GetLatestVersion()?.Markups;
                    if (markups == null || !markups.Any())
                        continue;
                    id = annotation.AnnotationId;
                    CreateMarkupAnnotation(document.TypeId, id, folderId, version, annotation, markups, repo, modifier);
                }
                else
                {
                    // Non-markup annotations get their newest container, re-identified and
                    // re-versioned. If no container can be read, the annotation is skipped.
                    var container = OverwriteAnnotationContainer(annotation, version);
                    if (container == null)
                        continue;

                    id = container.AnnotationId;
                    CreateAnnotation(document.TypeId, folderId, version, annotation, container, repo, modifier);
                }

                // A chat is created under the annotation id with the annotation text, and then
                // MessageText is posted to it.
                if (!string.IsNullOrEmpty(annotation.MessageText))
                {
                    var messageModifier = repo.NewMessageModifier();
                    messageModifier.SendCreateChatMessage(id, annotation.AnnotationText);
                    messageModifier.SendTextMessage(id, annotation.MessageText, null, id);
                }
            }
        }

        /// <summary>
        /// Each call makes a folder with a fresh GUID, even when one for the same version already
        /// exists. The folder is marked secret and tagged with the version that
        /// IsRemarksFolderRelatedToSnapshot compares against.
        /// </summary>
        public static Guid CreateFolder(Guid actualObjId, DateTime version, IModifier modifier, IProjectionsRepository repository)
        {
            var folderType = repository.GetType("doc_remarksFolder");
            var folderId = Guid.NewGuid();
            var builder = modifier.CreateObject(folderId, actualObjId, folderType.Id);
            builder.SetIsSecret(true);
            builder.SetRemarksVersionAttribute(version);
            return folderId;
        }

        /// <summary>
        /// True only when the folder's version attribute is set and has exactly the same ticks as
        /// versionUtc. The DateTime equality ignores Kind, so callers must pass UTC values. A
        /// folder without the attribute never matches.
        /// </summary>
        public static bool IsRemarksFolderRelatedToSnapshot(IObject remarksFolder, DateTime versionUtc)
        {
            var remarksFolderVersionUtc = remarksFolder.GetRemarksVersionAttributeUtc();
            if (remarksFolderVersionUtc != null && remarksFolderVersionUtc == versionUtc)
                return true;
            return false;
        }

        /// <summary>
        /// Adds a remark under the folder, or returns null if the document type cannot hold remarks
        /// folders. The remark type comes from annotation.TypeName, with "doc_remark" as the
        /// fallback. With isDeleted set, a permanently deleted object with the container's id is
        /// restored instead of created. The builder is returned so callers can add further changes.
        /// </summary>
        public static IObjectChangeBuilder CreateAnnotation(
            int objectType,
            Guid folderId,
            DateTime version,
            DAnnotation annotation,
            AnnotationContainer container,
            IProjectionsRepository repository, 
            IModifier modifier, bool isDeleted = false)
        {
            if (!repository.GetType(objectType).Children.Any(x => x.Equals(repository.GetType("doc_remarksFolder").Id)))
                return null;
            var type = repository.GetType(annotation.TypeName) ?? repository.GetType("doc_remark");
            var builder = isDeleted ? 
                modifier.RestorePermanentlyDeletedObject(container.AnnotationId, folderId, type.Id) : 
                modifier.CreateObject(container.AnnotationId, folderId, type.Id);

            builder.SetRemarkAnnotationAttribute(version, container);
            builder.SetAttribute("text", GetAnnotationText(annotation));
            ExportImportUtils.SetAccessAttributes(type, builder, repository.CurrentPerson().MainPosition());
            SetAnnotationState(annotation, type, builder, repository);

            return builder;
        }

        /// <summary>
        /// Same flow as CreateAnnotation, but the object id comes from annotationId and the content
        /// is stored as markups rather than an annotation container.
        /// </summary>
        public static IObjectChangeBuilder CreateMarkupAnnotation(
            int objectType,
            Guid annotationId,
            Guid folderId,
            DateTime version,
            DAnnotation annotation,
            IEnumerable<Markup> markups,
            IProjectionsRepository repository,
            IModifier modifier, bool isDeleted = false)
        {
            if (!repository.GetType(objectType).Children.Any(x => x.Equals(repository.GetType("doc_remarksFolder").Id)))
                return null;
            var type = repository.GetType(annotation.TypeName) ?? repository.GetType("doc_remark");
            var builder = isDeleted ? 
                modifier.RestorePermanentlyDeletedObject(annotationId, folderId, type.Id) : 
                modifier.CreateObject(annotationId, folderId, type.Id);

            builder.SetMarkupAttribute(version, markups);
            builder.SetAttribute("text", GetAnnotationText(annotation));
            ExportImportUtils.SetAccessAttributes(type, builder, repository.CurrentPerson().MainPosition());
            SetAnnotationState(annotation, type, builder, repository);
            return builder;
        }

        /// <summary>
        /// Each (attribute name, state name) pair is applied only when all three checks pass: the
        /// remark type has that attribute, a user state with that name exists, and the current
        /// person may move from the NONE state to it given the new object's attributes. Pairs that
        /// fail any check are skipped without error.
        /// </summary>
        private static void SetAnnotationState(DAnnotation annotation, INType remarkType, IObjectChangeBuilder changeBuilder, IProjectionsRepository repository)
        {
            var metadata = repository.GetMetadata();
            var manager = new TransitionManager(new MetadataStateDataLoader(() => metadata));
            var userStates = repository.GetUserStates();
            var changedObject = changeBuilder.GetNewObject();
            foreach (var annotationState in annotation.States)
            {
                var remarkAttribute = remarkType.Attributes.FirstOrDefault(x => x.Name == annotationState.Item1);
                if (remarkAttribute != null)
                {
                    var state = userStates.FirstOrDefault(x => x.Name == annotationState.Item2);
                    if (state != null && manager.GetAvailableTransitionsForState(remarkAttribute, SystemStates.NONE_STATE_ID, changedObject.Attributes,
                        repository.CurrentPerson()).Any(x => x.StateTo == state.Id))
                        changeBuilder.SetAttribute(annotationState.Item1, state.Id);
                }
            }
        }

        public static IEnumerable<Tuple<Guid, Guid>> GetActualAnnotationsCopiedIdActualIdPairs(
            IProjectionsRepository repository, IObject document)
        {
            var copiesIdsPairs = new List<Tuple<Guid, Guid>>();
            var folderType = repository.GetType("doc_remarksFolder");
            foreach (var remarkFolder in document.Children.Where(x => x.TypeId == folderType.Id).Select(x => repository.GetObject(x.ObjectId)))
            {
                if (IsRemarksFolderRelatedToSnapshot(remarkFolder, document.ActualFileSnapshot.Created))
                    break;
            }
            return copiesIdsPairs;
        }

        /// <summary>
        /// Searches the document's remarks folders for the one holding copiedFromId as a child and
        /// returns that folder's version. A matching folder without a version attribute is passed
        /// over, and DateTime.MinValue means no folder matched.
        /// </summary>
        public static DateTime GetVersionForCopiedFromAnnotationId(
            IProjectionsRepository repository, IObject document, Guid copiedFromId)
        {
            var folderType = repository.GetType("doc_remarksFolder");

            foreach (var remarkFolder in document.Children.Where(x => x.TypeId == folderType.Id).Select(x => repository.GetObject(x.ObjectId)))
            {
                if (!remarkFolder.Children.Any(x => x.ObjectId == copiedFromId))
                    continue;
                var versionAttr = remarkFolder.GetRemarksVersionAttributeUtc();
                if (versionAttr != null)
                    return versionAttr.Value;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Returns the id of the first remarks folder whose version equals versionUtc. If none
        /// matches, it creates one in the given modifier, which the caller must still apply.
        /// </summary>
        public Guid GetAnnotationsFolderForSnapshot(IProjectionsRepository repository, IObject document, DateTime versionUtc, IModifier modifier)
        {
            var folderType = repository.GetType("doc_remarksFolder");
            var remarksFolders = document.Children.Where(x => x.TypeId == folderType.Id);
            IObject folderWithTargetVersion = null;

            foreach (var dChild in remarksFolders)
            {
                var remarkFolder = repository.GetObject(dChild.ObjectId);
                if (IsRemarksFolderRelatedToSnapshot(remarkFolder, versionUtc))
                {
                    folderWithTargetVersion = remarkFolder;
                    break;
                }
            }

            if (folderWithTargetVersion == null)
                return CreateFolder(document.Id, versionUtc, modifier, repository);

            return folderWithTargetVersion.Id;
        }

        /// <summary>
        /// Uses an annotation modifier and stamps every annotation with _version, not with the
        /// snapshot time.
        /// </summary>
        public void SaveToDb(IEnumerable<AnnotationContainerWithAttributes> annotations,
            IObject document, IProjectionsRepository repo)
        {
            var modifier = repo.NewAnnotationModifier();
            foreach (var annotation in annotations)
            {
                IObjectChangeBuilder builder;
                // A missing annotation body, or the kind "Markup", sends the item down the markup
                // path, which expands the compact markups. Every other kind is stored from its
                // annotation body.
                if (annotation.Annotation == null || annotation.Annotation.Kind == "Markup")
                    builder = modifier.CreateAnnotation(annotation.Id, document.Source,
                        MarkupFactory.FromCompact(annotation.Markups.Select(x => x.Markup).ToList()).ToArray(),
                        annotation.TypeId, _version);
                else
                    builder = modifier.CreateAnnotation(annotation.Id, document.Source,
                        annotation.Annotation,
                        annotation.TypeId, _version);

                var annotationType = repo.GetType(annotation.TypeId);
                ObjectCard.ObjectCreateDialogViewModel.SetObjectAttributesValues(repo, annotationType, modifier, builder, annotation.Attributes);
            }

            // Apply runs only when at least one change was recorded, so an empty input writes
            // nothing.
            if (modifier.AnyChanges())
                modifier.Apply();
        }

        /// <summary>
        /// CreationDate must parse in the round-trip "o" format. Then the text is the author, a
        /// space, the date in local time under the current culture, a newline and the annotation
        /// text. If parsing fails, the date is dropped but the space after the author is kept.
        /// </summary>
        public static string GetAnnotationText(DAnnotation dAnnotation)
        {
            DateTime date;
            if (DateTime.TryParseExact(dAnnotation.CreationDate, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
                return dAnnotation.Author + " " + date.ToLocalTime().ToString() + Environment.NewLine + dAnnotation .AnnotationText;
            return dAnnotation.Author + " " + Environment.NewLine + dAnnotation.AnnotationText;
        }

        public void DeleteMessage(Guid messageGuid)
        {
            var modifier = _repository.NewModifier();
            var changeBuilder = modifier.EditObject(_actualObject.Id);
            // Matches the first file of the current snapshot whose name contains both the
            // lowercase hyphenated form of the GUID and "Note_Chat_Message". Matching is
            // case-sensitive.
            var fileName = _actualObject.ActualFileSnapshot.Files.FirstOrDefault(f => f.Name.Contains(messageGuid.ToString()) && f.Name.Contains("Note_Chat_Message"));
            if (fileName != null)
                changeBuilder.DeleteFile(fileName.Id);
            if (modifier.AnyChanges())
                modifier.Apply();
        }

        public void DeleteFromDb(Guid annotationId, IAnnotationProxy annotationProxy)
        {
            var modifier = _repository.NewModifier();
            // Looks for the first available transition whose target state is named "deleted". The
            // annotation is moved by setting that transition's attribute to the target state. If
            // no such transition exists, nothing changes.
            var stateTransCommandArg = (annotationProxy.GetStatesInfo(annotationId) as AnnotationStatesInfo).AvailableTransitions.FirstOrDefault(t => t.StateTo.Name == "deleted");
            if (stateTransCommandArg != null)
            {
                modifier.EditObject(annotationId)
                    .SetAttribute(stateTransCommandArg.AttrName, stateTransCommandArg.StateTo.Id);
                if (modifier.AnyChanges())
                    modifier.Apply();
            }
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Only object notifications that include the current object's id trigger a reload; all
            // other notifications are ignored.
            if (notificationType == NotificationType.Object)
            {
                if (ids.ToList().All(id => id != _actualObject.Id))
                    return;
                _actualObject = _repository.GetObject(_actualObject.Id);
            }
        }

        /// <summary>
        /// Takes the container with the highest Version; for versions v1 and v2 with v1 &lt; v2,
        /// the v2 container is kept. It gets a new GUID and the new version. The DAnnotation's
        /// Annotation string is then replaced with that single container, so the caller's
        /// annotation is changed in place.
        /// </summary>
        private static AnnotationContainer OverwriteAnnotationContainer(DAnnotation annotation, DateTime newVersion)
        {
            var containers = ExportImportUtils.ReadAnnotationContainers(annotation);
            if (containers == null || !containers.Any())
                return null;

            var container = containers.OrderByDescending(x => x.Version).First();
            container.AnnotationId = Guid.NewGuid();
            container.Version = newVersion;

            annotation.Annotation = Welletec.Pilot.Common.Annotations.AnnotationSerializers.SerializeToString(new List<AnnotationContainer>() { container });

            return container;
        }
    }
}
