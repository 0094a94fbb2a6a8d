using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    /// <summary>
    /// A typed value; the general error text names the rejected value, subclasses may give their
    /// own.
    /// </summary>
    public abstract class ArgumentToken : ArgumentTokenBase
    {
        public override string InvalidValueMessage => string.Format(Resources.ArgumentTokenGeneralError, Value);
    }
}
