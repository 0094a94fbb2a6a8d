using System;
using Welletec.Pilot.VisualElements;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Opens the connection settings dialog; true when the user accepted new settings.
    /// </summary>
    public interface IConnectionDialogService
    {
        bool ChangeSettings(Action<Action> openFilesValidation, IOidcAuthHandler oidcAuthHandler, DialogShowMode mode);
    }
}
