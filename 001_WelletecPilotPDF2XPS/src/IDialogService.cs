using System;

namespace Welletec.Pilot.PDF2XPS
{
    /// <summary>
    /// The plug-in's dialogs. ShowProgressDialog runs func behind a modal progress dialog and
    /// returns the dialog result (null when the dialog was cancelled), with func's result in result.
    /// </summary>
    public interface IDialogService
    {
        bool? ShowProgressDialog(Func<string> func, out string result);

        void ShowAboutDialog();
    }
}
