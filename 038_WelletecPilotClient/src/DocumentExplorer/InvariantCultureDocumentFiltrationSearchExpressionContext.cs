/*
 * Same document filtration context, except that IsInvariantCulture reports true; the base class's
 * InvariantCultureContext property returns an instance of it.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.Client.DocumentExplorer
{
    public class InvariantCultureDocumentFiltrationSearchExpressionContext : DocumentFiltrationSearchExpressionContext
    {
        public InvariantCultureDocumentFiltrationSearchExpressionContext(
            IContextWrapper context,
            IDialogService dialogService)
            : base(context, dialogService)
        { }

        public override bool IsInvariantCulture => true;
    }
}
