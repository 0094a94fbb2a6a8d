/*
 * Carries the opened document object to handlers of the document-opened automation event.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.AutomationScripts
{
    public class DocumentOpenedAutomationEventArgs : AutomationEventArgs
    {
        public DocumentOpenedAutomationEventArgs(INObject document)
        {
            Document = document;
        }

        public INObject Document { get; }
    }
}
