/*
 * Declares a callback delegate that receives whether a document was processed.
 */
namespace Welletec.Pilot.Client.AutoImport
{
    public delegate void ProcessDocumentCompletedCallback(bool processed);
}
