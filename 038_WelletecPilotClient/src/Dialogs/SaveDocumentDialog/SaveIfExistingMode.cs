/*
 * What to do when the target file already exists: overwrite it, or generate a unique file name.
 */
namespace Welletec.Pilot.Client.Dialogs.SaveDocumentDialog
{
    public enum SaveIfExistingMode
    {
        Overwrite,
        GenerateUniqueFileName
    }
}
