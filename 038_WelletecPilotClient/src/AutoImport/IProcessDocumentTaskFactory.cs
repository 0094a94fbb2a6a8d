/*
 * Factory that creates one IProcessDocumentTask for a given DocumentInfo.
 */
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client.AutoImport
{
    public interface IProcessDocumentTaskFactory
    {
        IProcessDocumentTask Create(DocumentInfo document);
    }
}
