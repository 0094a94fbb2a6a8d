/*
 * Whitespace token after the attribute keyword in remark search, listing which attribute name
 * tokens may follow. After the base updates the token context, it stores RemarkWhitespaceToken
 * under the AttributeArgumentEndToken key, scoped to AttributeArgumentEndToken, so the end of an
 * attribute argument leads back into the remark-specific grammar.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Tools.Search;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using FloatNumberAttributeNameToken = Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens.FloatNumberAttributeNameToken;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkAttributeNameWhitespaceToken : AttributeNameWhitespaceToken
    {
        protected override void UpdateTokenContext(TokenContext context)
        {
            // The base runs first here, the reverse of RemarkMustNotToken, which sets its own
            // entry before calling the base.
            base.UpdateTokenContext(context);

            context["AttributeArgumentEndToken"] = new ContextItem(typeof(RemarkWhitespaceToken),
                                                                   new[] { typeof(AttributeArgumentEndToken) });
        }

        /// <summary>
        /// Eight attribute name kinds; the float token comes from a different namespace through the
        /// alias at the top.
        /// </summary>
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(StringAttributeNameToken),
            typeof(DateAttributeNameToken),
            typeof(IntegerNumberAttributeNameToken),
            typeof(FloatNumberAttributeNameToken),
            typeof(UserStateAttributeNameToken),
            typeof(OrgUnitAttributeNameToken),
            typeof(ElementBookAttributeNameToken),
            typeof(BooleanAttributeNameToken),
        };
    }
}
