/*
 * Abstract keyword tokens whose text form is their Alias. They are suggestible unless a subclass
 * overrides IsSuggestible. NonTerminalKeywordToken only changes IsTerminal to false.
 */
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.Theme.Controls.SearchBox.Grammar
{
    public abstract class NonTerminalKeywordToken : KeywordToken
    {
        public override bool IsTerminal
        {
            get { return false; }
        }
    }

    public abstract class KeywordToken : TokenBase, IKeywordToken
    {
        public abstract string Alias
        {
            get;
        }

        public virtual bool IsSuggestible
        {
            get { return true; }
        }

        public abstract string Hint
        {
            get;
        }

        public abstract string SerializationAlias { get; }

        public override string ToString()
        {
            return Alias;
        }
    }
}
