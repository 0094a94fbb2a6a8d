/*
 * Declares three argument token types, none of which adds its own behaviour beyond a constructor.
 * OrgUnitMeArgumentToken only inherits from OrgUnitAttributeValueToken. The two abstract
 * ArgumentToken subclasses only override AllowCustomValues to return false, so their subclasses
 * inherit that setting unless they override it again.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.Regexp;


namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class OrgUnitMeArgumentToken : OrgUnitAttributeValueToken
    {
        public OrgUnitMeArgumentToken()
        {
            
        }
    }

    public abstract class MeArgumentToken : ArgumentToken
    {
        public override bool AllowCustomValues
        {
            get { return false; }
        }

        protected MeArgumentToken()
        {
        }
    }

    public abstract class OrgUnitArgumentToken : ArgumentToken
    {
        public override bool AllowCustomValues
        {
            get { return false; }
        }

        protected OrgUnitArgumentToken()
        {
        }
    }
}
