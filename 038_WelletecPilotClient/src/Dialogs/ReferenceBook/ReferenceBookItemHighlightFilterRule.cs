/*
 * Matches an object only when it is an INodeViewModel whose Title contains the filter text,
 * ignoring case, so an empty filter matches every node.
 */
using System;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.Dialogs.ReferenceBook
{
    class ReferenceBookItemHighlightFilterRule : IFilterRule
    {
        public bool Matches(object obj, string filter)
        {
            return (obj as INodeViewModel)?.Title.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) > -1;
        }
    }
}
