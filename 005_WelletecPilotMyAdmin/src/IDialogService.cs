namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// MyAdmin's dialogs and message boxes, as its view models call them.
    /// </summary>
    public interface IDialogService
    {
        void ShowError(string message);
    }
}
