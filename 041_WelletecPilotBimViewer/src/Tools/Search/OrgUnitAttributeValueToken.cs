/*
 * OrgUnit value that rejects custom input, reports errors with its own resource format, and may be
 * followed by the closing token or by a comma for another value.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class OrgUnitAttributeValueToken : ArgumentToken
    {
        public override bool AllowCustomValues => false;

        public override string InvalidValueMessage => string.Format(
            Resources.AuthorArgumentTokenError,
            Value);
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
            {typeof(AttributeArgumentEndToken), typeof(OrgUnitAttributeComma)};
    }
}
