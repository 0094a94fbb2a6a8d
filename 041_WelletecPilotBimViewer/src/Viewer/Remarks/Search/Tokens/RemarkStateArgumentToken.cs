/*
 * State value after the state keyword. Custom values are refused and suggestions ignore the typed
 * text, so the value comes from the offered states, and the state end token follows it.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Tools.Search;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkStateArgumentToken : ArgumentToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(RemarkStateEndArgumentToken),
        };

        public override bool AllowCustomValues => false;

        public override bool SuggestIgnoringText => true;
    }
}
