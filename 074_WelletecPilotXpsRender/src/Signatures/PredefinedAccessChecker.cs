using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.XpsRender.Signatures
{
	/// <summary>
	/// Access fixed when made: with true everything may be done (the standalone viewer, a document
	/// being created), with false nothing. It never changes, so no listener is told of a change.
	/// </summary>
	public class PredefinedAccessChecker : IAccessChecker
	{
		private readonly bool _isAllowed;

		public PredefinedAccessChecker(bool isAllowed)
		{
			_isAllowed = isAllowed;
		}

		public bool CanCreateAnnotation(int? annotationTypeId)
		{
			return _isAllowed;
		}

		public bool IsSigningAvailable()
		{
			return _isAllowed;
		}

		public bool IsSignRequestCreationAvailable()
		{
			return _isAllowed;
		}

		public void SubscribeAccessChanged(IAccessChangedListener listener)
		{
		}

		public bool CanEdit(IObject obj)
		{
			return _isAllowed;
		}

		public bool CanEdit()
		{
			return _isAllowed;
		}
	}
}
