/*
 * A filter item pairing a caption with a search string and its search expression. ToString returns
 * Caption, so list controls show it as the label.
 */
using Welletec.Pilot.Common.Annotations.Filters;
using Welletec.Pilot.Theme.Controls.SearchBox;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.XpsRender.Annotations.Filter
{
    public class AnnotationCommonFilterItem : IAnnotationFilterItem
    {
        public string Caption { get; set; }

        public ISearchExpression SearchExpression { get; set; }

        public string SearchString { get; set; }

        public override string ToString()
        {
            return Caption;
        }
    }
}
