/*
 * Free-text value of an ElementBook attribute, followed only by the argument's closing token.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class ElementBookAttributeValueToken : ArgumentToken
    {
        public override bool AllowCustomValues => true;

        /// <summary>
        /// An empty message replaces the general format inherited from ArgumentToken.
        /// </summary>
        public override string InvalidValueMessage => string.Empty;

        protected override bool ValidateAttributeValue(IPresetItem argumentValue)
        {
            // Even when the base check passes, a null item or one with a null or empty
            // DisplayValue is rejected.
            return base.ValidateAttributeValue(argumentValue) && !string.IsNullOrEmpty(argumentValue?.DisplayValue);
        }

        protected override List<Type> ValidNextTypes { get; } = new List<Type>
            {typeof(AttributeArgumentEndToken)};
    }
}
