/*
 * An annotation search context that differs from its parent only by reporting IsInvariantCulture
 * as true. The parent's InvariantCultureContext property creates one of these from the same
 * context wrapper and dialog service.
 */
using Welletec.Pilot.Client.Controls.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ClientCore.Search;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    public class InvariantAnnotationSearchExpressionContext : AnnotationSearchExpressionContext
    {
        public InvariantAnnotationSearchExpressionContext(
            IContextWrapper context,
            IDialogService dialogService)
            : base(context, dialogService)
        {
        }

        public override bool IsInvariantCulture => true;
    }
}
