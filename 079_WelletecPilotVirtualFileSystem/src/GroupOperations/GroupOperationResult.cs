using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.GroupOperations
{
	/// <summary>
	/// Gathers the items a group operation left unresolved. Results from sub-operations can be
	/// merged through JoinWith. Constructors are protected, so instances come from subclasses such
	/// as ObjectOperationResult.
	/// </summary>
	public class GroupOperationResult<T>
	{
        readonly List<T> _unresolved = new List<T>();

		protected GroupOperationResult()
		{
		}

		protected GroupOperationResult(T item)
		{
			// A result built around one item starts with that item already unresolved.
			_unresolved.Add(item);
		}

		public IEnumerable<T> Unresolved { get { return _unresolved; } }

		public bool HasUnresolved
		{
			get { return _unresolved.Any(); }
		}

		public void AddUnresolved(IEnumerable<T> @new)
		{
			// Duplicates are kept, so the same item can appear more than once.
			_unresolved.AddRange(@new);
		}

		public void AddUnresolved(T @new)
		{
			_unresolved.Add(@new);
		}

		public void JoinWith(GroupOperationResult<T> appendix)
		{
			// A null or empty appendix leaves this result unchanged.
			if (appendix != null && appendix.HasUnresolved)
			{
				AddUnresolved(appendix.Unresolved);
			}
		}
	}

    public class ObjectOperationResult : GroupOperationResult<IObject>
    {
        public ObjectOperationResult()
        { }

        public ObjectOperationResult(IObject item) : base(item)
        {}
    }
}
