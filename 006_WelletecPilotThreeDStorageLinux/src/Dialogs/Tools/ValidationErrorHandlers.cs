/*
 * Two validation contracts. One keeps a list of error strings for each validated key and exposes a
 * change notice; the other takes a single validity flag and one error text.
 */
using System.Collections;
using System.Collections.Generic;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.Tools
{
    public interface IValidationErrorsHandler
    {
        Dictionary<object, IList<string>> Errors { get; }
        void OnErrorsChanged();
    }

    public interface ISingleValidationErrorHandler
    {
        bool SettingsIsValid { set; }
        string Error { set; }
    }
}
