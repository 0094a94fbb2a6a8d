/*
 * A search expression context that differs from its base only by reporting IsInvariantCulture as
 * true; the constructor passes the context and dispatcher straight to the base.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.Search
{
    public class InvarianCultureSearchExpressionContext : SearchExpressionContext
    {
        public InvarianCultureSearchExpressionContext(IContextWrapper context, IContextThreadDispatcher dispatcher)
            : base(context, dispatcher)
        {            
        }

        public override bool IsInvariantCulture
        {
            get { return true; }
        }
    }
}
