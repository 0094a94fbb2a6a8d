/*
 * Wraps a type definition for reports. Its fields are passed straight through, and its child
 * entries are resolved into RType wrappers via the report context. The child list is built once on
 * first access and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Pilot.Reports
{
    public class RType
    {
        private readonly INType _type;
        private readonly IReportContext _context;
        private IList<RType> _children;

        public RType(INType type, IReportContext context)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _type = type;
            _context = context;
        }

        public int Id { get { return _type.Id; } }
        public string Name { get { return _type.Name; } }
        public string Title { get { return _type.Title; } }
        public byte[] Icon { get { return _type.Icon; } }
        public int Sort { get { return _type.Sort; } }
        public bool HasFiles { get { return _type.HasFiles; } }
        public bool IsDeleted { get { return _type.IsDeleted; } }
        public TypeKind Kind { get { return _type.Kind; } }
        public bool IsMountable { get { return _type.IsMountable; } }
        public bool IsProject { get { return _type.IsProject; } }
        public bool IsService { get { return _type.IsService; } }
        /// <summary>
        /// Builds a new list on every read. Callers can change the list without touching the
        /// source, but each access allocates a copy.
        /// </summary>
        public IList<INAttribute> Attributes
        {
            get { return _type.Attributes.ToList(); }
        }

        public IList<RType> Children
        {
            get
            {
                // Each child entry is resolved through the context on first access. Later reads
                // return the same cached list.
                return _children ??
                                    (_children =
                                     _type.Children.Select(x => _context.GetType(x)).ToList());
            }

        }

        public override string ToString()
        {
            return Title;
        }
    }
}
