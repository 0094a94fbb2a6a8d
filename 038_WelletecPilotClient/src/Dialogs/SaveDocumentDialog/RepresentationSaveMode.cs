/*
 * Whether the representation is saved. DoNotSave is the zero default.
 */
namespace Welletec.Pilot.Client.Dialogs.SaveDocumentDialog
{
    public enum RepresentationSaveMode
    {
        DoNotSave,
        Save
    }
}
