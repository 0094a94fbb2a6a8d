/*
 * Keeps the annotations (remarks) of one document object keyed by remark id and reports changes in
 * them to a listener. Subclasses load remark objects in LoadPilotStoredAnnotations and pass them
 * to ProcessRemarks. ProcessRemarks builds a container for each remark at a given version,
 * compares it with what is already held, and updates the dictionary. It then passes added, edited
 * and deleted annotations through LoadAnnotationFromDatabaseCompleted to the listener. The
 * dictionary and the cancellation token source are shared with subclasses, and
 * CancelAnnotationLoading swaps the token source so that a pass already running stops before it
 * reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.ProjectionsRepository;
using Standard;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Annotations;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    public abstract class AnnotationsBuilderBase : IAnnotationBuilder, IDisposable
    {
        protected readonly IProjectionsRepository _repository;
        protected readonly IOnAnnotationLoadListener _listener;
        /// <summary>
        /// Not readonly because CancelAnnotationLoading replaces it, so a pass has to capture its
        /// token when it starts.
        /// </summary>
        protected CancellationTokenSource _cancellationTokenSource;
        protected INObject _currentObject;
        /// <summary>
        /// Holds the container currently shown for each remark id, including remarks reported as
        /// deleted, which stay here after processing.
        /// </summary>
        protected readonly Dictionary<Guid, AnnotationContainerWithAttributes> _loadedAnnotations;

        protected AnnotationsBuilderBase(IProjectionsRepository repository, IOnAnnotationLoadListener listener, INObject current)
        {
            _repository = repository;
            _listener = listener;
            _cancellationTokenSource = new CancellationTokenSource();
            _currentObject = current;
            _loadedAnnotations = new Dictionary<Guid, AnnotationContainerWithAttributes>();
        }

        public virtual int FullCount { get; protected set; }

        public int LoadedCount
        {
            get { return _loadedAnnotations.Count; }
        }

        public bool IsActualDocXps
        {
            get
            {
                // Fetches the object from the repository again rather than using _currentObject,
                // so it reflects the latest file snapshot; true if any file in that snapshot has
                // an XPS-like name.
                return _repository.GetObject(_currentObject.Id).ActualFileSnapshot.Files.Any(f => FileExtensionHelper.IsXpsAlike(f.Name));
            }
        }

        /// <summary>
        /// Null unless a subclass overrides it.
        /// </summary>
        public virtual DateTime? CurrentVersion
        {
            get { return null; }
        }

        public DateTime ActualVersion
        {
            // Reads the snapshot of the object held since construction, not a value fetched from
            // the repository again.
            get { return _currentObject.ActualFileSnapshot.Created; }
        }

        public abstract void DeleteAnnotations(IEnumerable<Guid> ids);

        public bool HasAnnotationsFolder
        {
            get
            {
                var remarksFolder = _repository.GetType("doc_remarksFolder");
                // True when the object's type lists the "doc_remarksFolder" type among its allowed
                // child types.
                return _repository.GetObject(_currentObject.Id).Type.Children.Any(x => x == remarksFolder.Id);
            }
        }

        public virtual void BuildAnnotations()
        {
            if (_currentObject == null)
            {
                return;
            }

            LoadPilotStoredAnnotations();
        }

        public abstract void Dispose();

        protected abstract void LoadPilotStoredAnnotations();
        
        public IReadOnlyList<(string, INUserState)> GetStates(Guid annotationId)
        {
            // Per-user states are not available from this builder.
            throw new NotSupportedException();
        }

        public AnnotationContainerWithAttributes GetAnnotation(Guid annotationId)
        {
            // Returns null for an unknown id instead of throwing.
            return _loadedAnnotations.TryGetValue(annotationId, out var c) ? c : null;
        }

        public void CancelAnnotationLoading()
        {
            _cancellationTokenSource.Cancel();
            // Cancelling the old source signals passes that captured its token, and the fresh
            // source keeps later passes running.
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public IEnumerable<AnnotationContainerWithAttributes> GetAnnotations()
        {
            return _loadedAnnotations.Select(x => GetAnnotation(x.Key)).Where(x=>x != null);
        }

        public void SetLoadedAnnotation(AnnotationContainerWithAttributes annotation)
        {
        }

        public virtual void SetAnnotationsFilter(string selectedFilter)
        {
        }

        public virtual void AddAnnotation(AnnotationContainerWithAttributes annotation)
        {
            // The first container added for an id is kept, and duplicates are ignored.
            if (!_loadedAnnotations.ContainsKey(annotation.Id))
            {
                _loadedAnnotations.Add(annotation.Id, annotation);
            }
        }

        protected virtual void RemarkProcessed(IObject remark)
        {
        }

        protected void ProcessRemarks(List<IObject> remarks, DateTime version)
        {
            var newAddedAnnotations = new List<AnnotationContainerWithAttributes>();
            var editedAnnotations = new List<AnnotationContainerWithAttributes>();
            var deletedAnnotations = new List<Guid>();
            var loadToken = _cancellationTokenSource.Token;
            // Clones the current state before the loop replaces entries, so later markup
            // comparisons see the previous markups and not the updated ones.
            var oldAnnotations = _loadedAnnotations
                .ToDictionary(x => x.Key, y => y.Value.Clone());

            foreach (var remark in remarks)
            {
                var newContainer = BuildAnnotationContainer(remark, version);
                if (newContainer == null)
                    continue;

                _loadedAnnotations.TryGetValue(remark.Id, out var loadedAnnotation);
                
                // The sync state is updated in place and reported even when the container itself
                // is not replaced.
                if (loadedAnnotation != null && loadedAnnotation.SynchronizationState != newContainer.SynchronizationState)
                {
                    loadedAnnotation.SynchronizationState = newContainer.SynchronizationState;
                    _listener.OnAnnotationSyncStateUpdated(newContainer.Id, newContainer.SynchronizationState);
                }
                // A container is replaced when it is new or its modified date changed; a MinValue
                // modified date always forces replacement.
                if (loadedAnnotation == null || loadedAnnotation.ModifiedDate != newContainer.ModifiedDate || newContainer.ModifiedDate == DateTime.MinValue)
                {
                    _loadedAnnotations[newContainer.Id] = newContainer;

                    // A remark that was already known is reported as deleted when it no longer has
                    // a parent, and otherwise as edited.
                    if (loadedAnnotation == null)
                    {
                        newAddedAnnotations.Add(newContainer);
                    }
                    else if (remark.Parent == null)
                    {
                        deletedAnnotations.Add(remark.Id);
                    }
                    else
                    {
                        editedAnnotations.Add(newContainer);
                    }
                }
            }
            
            // Runs for every remark, including ones whose container could not be built, and before
            // the cancellation check.
            foreach (var remark in remarks)
            {
                RemarkProcessed(remark);
            }
            
            // Uses the token captured at the start, because CancelAnnotationLoading replaces the
            // field during the pass.
            if (loadToken.IsCancellationRequested)
                return;

            LoadAnnotationFromDatabaseCompleted(newAddedAnnotations, editedAnnotations, deletedAnnotations, oldAnnotations);
        }
        
        protected void LoadAnnotationFromDatabaseCompleted(
            IEnumerable<AnnotationContainerWithAttributes> newAddedAnnotations,
            IEnumerable<AnnotationContainerWithAttributes> editedAnnotations,
            IEnumerable<Guid> deletedAnnotations, Dictionary<Guid, AnnotationContainerWithAttributes> oldAnnotations)
        {
            // Checks the source that is current now, not the one the calling pass captured.
            if (_cancellationTokenSource.Token.IsCancellationRequested)
                return;
            
            var deleted = new List<Guid>(deletedAnnotations);
            var actualRemarks = new List<AnnotationContainerWithAttributes>(newAddedAnnotations);

            foreach (var edited in editedAnnotations)
            {
                actualRemarks.Add(edited);
                oldAnnotations.TryGetValue(edited.Id, out var oldAnnotation);
                if (oldAnnotation != null)
                {
                    var oldAnnotationContainer = oldAnnotation;
                    // Comparisons are order-sensitive: old markup pages [0,1] against new pages
                    // [0,2] count as changed.
                    var newPageNumbers = !edited.Markups.Select(x => x.PageNumber).SequenceEqual(oldAnnotationContainer.Markups.Select(x => x.PageNumber));
                    var newMarkupsId = !edited.Markups.Select(x => x.Id).SequenceEqual(oldAnnotationContainer.Markups.Select(x => x.Id));

                    // A changed markup set puts the id in both the actual list and the deleted
                    // list, so the listener gets both.
                    if (newMarkupsId || newPageNumbers)
                    {
                        deleted.Add(edited.Id);
                    }
                }
            }

            // The listener is called only when there is something to report.
            if (actualRemarks.Any() || deleted.Any())
            {
                _listener.OnAnnotationLoadCompleted(actualRemarks, deleted);
            }
        }

        private AnnotationContainerWithAttributes BuildAnnotationContainer(IObject source, DateTime version)
        {
            // The serialized "annotation" string takes precedence, and when it is present the
            // "markups" attribute is never read.
            source.Attributes.TryGetValue("annotation", out var annotationValue);
            if (annotationValue != null)
            {
                using (var reader = new StringReader((string)annotationValue))
                {
                    var deserialized = AnnotationSerializers.AnnotationSerializer.Deserialize(reader) as List<AnnotationContainer>;
                    // Picks the newest container not later than the requested version: versions 1,
                    // 3 and 5 with a request of 4 give 3, and a request below 1 gives null.
                    var annotation = deserialized?.OrderByDescending(c => c.Version).FirstOrDefault(c => c.Version <= version);
                    
                    return annotation != null
                        ? ToContainerWithAttributes(source, new[] { annotation })
                        : null;
                }
            }

            // Binary markup versions are stored as ticks, so they are compared with version.Ticks.
            source.Attributes.TryGetValue("markups", out var binaryValue);
            if (binaryValue != null)
            {
                var binary = binaryValue.ArrayByteValue;
                var markupCollection = MarkupSerializer.Deserialize(binary);
                // Null here means no stored version is old enough, and the remark gets no
                // container.
                var markupVersion = markupCollection?.ToCompact().Versions.OrderByDescending(c => c.Version)
                    .FirstOrDefault(c => c.Version <= version.Ticks);
                if (markupVersion == null)
                    return null;
            
                var markups = ToAnnotationContainers(source.Id, markupVersion);

                return ToContainerWithAttributes(source, markups);
            }
            else
            {
                // A remark with neither attribute still gets a container with no markups, so it is
                // tracked.
                return ToContainerWithAttributes(source, new AnnotationContainer[0]);
            }
        }

        /// <summary>
        /// One container a markup of the version (the XPS viewer reads the markups of its
        /// document's annotation part so too).
        /// </summary>
        public static AnnotationContainer[] ToAnnotationContainers(Guid annotationId, CompactMarkupVersion markupVersion)
        {
            // Pages are converted from 1-based to 0-based, so Page 3 becomes PageNumber 2. When X
            // or Y is 0, the first or second entry of Points is used, or 0 if Points is null; for
            // example X=0 with Points [10,20] places PositionX from 10.
            return markupVersion.Markups.Select(markup => new AnnotationContainer()
            {
                Markup = markup,
                AnnotationId = annotationId,
                Kind = "Markup",
                PageNumber = markup.Page - 1,
                Version = new DateTime(markupVersion.Version),
                PositionX = (double)DpiHelper.STextToDpi(markup.X == 0f ? (markup.Points?[0] ?? 0f) : markup.X),
                PositionY = (double)DpiHelper.STextToDpi(markup.Y == 0f ? (markup.Points?[1] ?? 0f) : markup.Y)
            }).ToArray();
        }

        private AnnotationContainerWithAttributes ToContainerWithAttributes(IObject source, IEnumerable<AnnotationContainer> markups)
        {
            // Copies every attribute of the remark into the container, and computes the user mark
            // from the creator's display name.
            return new AnnotationContainerWithAttributes(source.Id, source.Type.Id, BaseAnnotationProxy.CalcUserMark(source.Creator.DisplayName), source.Attributes.ToDictionary(x=>x.Key, x=> new ClientCore.ObjectCard.ObjectCardAttributeValue(x.Value, false, new List<Guid>())), markups)
                   {
                       Title = source.Title,
                       Author = source.Creator.DisplayName,
                       CreatedDate = source.Created,
                       ModifiedDate = source.ModifiedDate,
                       SynchronizationState = source.SynchronizationState
                   };
        }
    }
}
