/*
 * Annotation proxy for the fullscreen view. It passes all its services to the base AnnotationProxy
 * and changes only navigation.
 */
using System;
using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.Client.FullscreenView
{
	public class FullscreenAnnotationProxy : AnnotationProxy
	{
		private readonly FullscreenViewModel _fullscreenViewModel;

		public FullscreenAnnotationProxy(
			FullscreenViewModel fullscreenViewModel,
			IProjectionsRepository repository,
			IContextThreadDispatcher dispatcher,
			Guid objectId,
			IViewModelContext context, 
			IAccessChecker accessChecker) : base(repository, dispatcher, objectId, context, accessChecker)
		{
			_fullscreenViewModel = fullscreenViewModel;
		}

		/// <summary>
		/// The base NavigateTo is not called. The fullscreen view model shows the target in its
		/// actual version.
		/// </summary>
		public override void NavigateTo(Guid targetId)
		{
			_fullscreenViewModel.ShowInActualVersion(targetId);
		}
	}
}
