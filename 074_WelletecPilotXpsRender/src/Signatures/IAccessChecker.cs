/*
 * Answers permission questions about annotations, signing, signature requests and editing, and
 * registers listeners for access changes.
 */
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.XpsRender.Signatures
{
	public interface IAccessChecker
	{
		bool CanCreateAnnotation(int? annotationTypeId);

		bool IsSigningAvailable();
		bool IsSignRequestCreationAvailable();
		void SubscribeAccessChanged(IAccessChangedListener listener);

		bool CanEdit(IObject obj);
		bool CanEdit();
	}

}
