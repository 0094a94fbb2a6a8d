/*
 * Generates HTML for an export object with organisation details and a logo. It takes a
 * cancellation token and a progress listener, and source files are left out unless
 * includeSourceFile is true.
 */
using System.Threading;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces
{
    internal interface IHtmlCreator
    {
        void GetHtml(ExportObjectGost exportObjectGost, string organizationName, string organizationWebsite, string companyLogo, CancellationToken token, IProgressListener progressListener, bool includeSourceFile = false);
    }
}
