/*
 * Presents an IObject to report code, reading simple values straight from the source object and
 * resolving linked items (type, parent, creator, children, relations, subscribers, history)
 * through the report context. Each linked value is fetched on first access and kept in a field, so
 * later reads reuse the same wrapper instances. A lookup that returns null is not kept and is
 * repeated on the next read. Attributes and the previous file snapshots are rebuilt on every read.
 * Both constructor arguments are required.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Pilot.Reports
{
    public class RObject : IWithId
    {
        private readonly IObject _obj;
        private readonly IReportContext _context;
        private RType _type;
        private RObject _parent;
        private RPerson _creator;
        private IList<RObject> _children;
        private IList<RPerson> _subscribers;
        private IList<RObject> _sourceFiles;
        private IList<RObject> _taskInitiatorAttachments;
        private IList<RRelation> _relations;
        private IList<RHistoryItem> _historyItems;

        public RObject(IObject obj, IReportContext context)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            _obj = obj;
            _context = context;
        }

        public Guid Id => _obj.Id;

        public RType Type => _type ?? (_type = _context.GetType(_obj.Type.Id));

        public RObject Parent
        {
            get
            {
                // A missing source parent returns null without calling the context, and a null
                // from GetObject isn't cached either.
                if (_parent == null)
                {
                    if (_obj.Parent == null)
                        return null;
                    _parent = _context.GetObject(_obj.Parent.Id);
                }
                return _parent;
            }
        }

        public RPerson Creator => _creator ?? (_creator = _context.GetPerson(_obj.Creator.Id));

        public DateTime CreatedUtc => _obj.Created;

        public string Title => _obj.Title;

        /// <summary>
        /// Not cached: each read recomputes the dictionary through GetAttributes.
        /// </summary>
        public IDictionary<string, object> Attributes => GetAttributes();

        public IReadOnlyList<INFile> Files => _obj.ActualFileSnapshot.Files;

        public INFilesSnapshot ActualFilesSnapshot => _obj.ActualFileSnapshot;

        /// <summary>
        /// ToList builds a new list on every read, so a caller changing it affects neither the
        /// source nor other readers.
        /// </summary>
        public IList<INFilesSnapshot> FilesSnapshots => _obj.PreviousFileSnapshots.ToList();

        public IEnumerable<AccessRecord> Access => _obj.Access;

        public bool IsSecret => _obj.SecretInfo.IsSecret;

        public bool IsDeleted => _obj.IsDeleted;

        public bool IsInRecycleBin => _obj.IsInRecycleBin;

        public ObjectState State => _obj.StateInfo.State;

        /// <summary>
        /// The debugger attribute keeps this and the other lazy lists out of debugger views, so
        /// inspecting an RObject doesn't trigger their loads. Children are requested from the
        /// context as one batch of ids.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IList<RObject> Children => _children ?? (_children = _context.GetObjects(_obj.Children.Select(x => x.ObjectId)).ToList());

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IList<RObject> SourceFiles
        {
            get
            {
                // Source files are the targets of SourceFiles relations; task initiator attachments
                // below use TaskInitiatorAttachments relations.
                return _sourceFiles ?? (_sourceFiles = _context.GetObjects(_obj.Relations
                    .Where(x => x.Type == RelationType.SourceFiles).Select(x => x.TargetId)).ToList());
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IList<RObject> TaskInitiatorAttachments
        {
            get { return _taskInitiatorAttachments ?? (_taskInitiatorAttachments = _context.GetObjects(_obj.Relations.Where(x => x.Type == RelationType.TaskInitiatorAttachments).Select(x => x.TargetId)).ToList()); }
        }

        /// <summary>
        /// Each subscriber id is resolved one by one through GetPerson, keeping the source order.
        /// </summary>
        public IList<RPerson> Subscribers => _subscribers ?? (_subscribers = _obj.Subscribers.Select(x => _context.GetPerson(x)).ToList());

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IList<RRelation> Relations => _relations ?? (_relations = _obj.Relations.Select(x => new RRelation(x, _context)).ToList());

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IList<RHistoryItem> HistoryItems => _historyItems ?? (_historyItems = _context.GetHistoryItems(_obj.HistoryItems));

        /// <summary>
        /// Returns the wrapped source object itself, giving report code access to members not
        /// surfaced here.
        /// </summary>
        public IObject GetSource()
        {
            return _obj;
        }

        public override string ToString()
        {
            return Title;
        }

        private IDictionary<string, object> GetAttributes()
        {
            return _obj.GetAttributesWithInherited(x => x.Value);
        }
    }
}
