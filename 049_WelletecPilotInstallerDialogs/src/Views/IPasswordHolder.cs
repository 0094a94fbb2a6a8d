/*
 * Declares two settable SecureString properties: a password and its repeated entry.
 */
namespace Welletec.Pilot.Installer.Dialogs.Views
{
    using System.Security;

    public interface IPasswordHolder
    {
        SecureString Password { get; set; }
        SecureString RepeatPassword { get; set; }
    }
}
