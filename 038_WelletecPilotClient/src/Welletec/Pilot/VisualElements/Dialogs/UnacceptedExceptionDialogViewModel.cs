using System;
using System.Reflection;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.VisualElements.Dialogs
{
    /// <summary>
    /// The model of the dialog telling that the server refused a change; one dialog is kept a
    /// changeset, found by its Identity.
    /// </summary>
    public class UnacceptedExceptionDialogViewModel : PropertyChangedBase
    {
        private readonly IChangeObjectExceptionInfo _exceptionInfo;

        public UnacceptedExceptionDialogViewModel(IChangeObjectExceptionInfo exceptionInfo, Assembly entry, ImageSource icon,
            IContextWrapper wrapper, INavigationProvider navigationProvider, IContextThreadDispatcher dispatcher)
        {
            _exceptionInfo = exceptionInfo;
        }

        public Guid Identity => _exceptionInfo.ChangesetIdentity;
    }
}
