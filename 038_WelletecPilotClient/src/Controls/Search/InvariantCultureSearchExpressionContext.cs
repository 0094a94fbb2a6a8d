/*
 * Search expression context that differs from its base only in always reporting IsInvariantCulture
 * as true, passing the context and dialog service straight to the base.
 */
namespace Welletec.Pilot.Client.Controls.Search
{
    public class InvariantCultureSearchExpressionContext : SearchExpressionContext
    {
        public InvariantCultureSearchExpressionContext(Welletec.Pilot.ProjectionsRepository.IContextWrapper context, IDialogService dialogService)
          : base(context, dialogService)
        {
        }

        public override bool IsInvariantCulture
        {
            get
            {
                return true;
            }
        }
    }
}
