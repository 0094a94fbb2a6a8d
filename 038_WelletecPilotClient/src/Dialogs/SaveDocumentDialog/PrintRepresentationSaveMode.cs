/*
 * Defines the two save choices that the converter maps to resource display strings.
 */
namespace Welletec.Pilot.Client.Dialogs.SaveDocumentDialog
{
    public enum PrintRepresentationSaveMode
    {
        DoNotSave,
        Save
    }
}
