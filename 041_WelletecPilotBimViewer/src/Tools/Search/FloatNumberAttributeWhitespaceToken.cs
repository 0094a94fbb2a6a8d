/*
 * Space after a float attribute: the base continuations plus FloatNumberAttributeIsSetToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class FloatNumberAttributeWhitespaceToken : NumberAttributeWhitespaceTokenBase
    {
        protected override List<Type> ValidNextTypes =>
            base.ValidNextTypes.Union(new[] { typeof(FloatNumberAttributeIsSetToken) }).ToList();
    }
}
