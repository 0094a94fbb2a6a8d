using System;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class ContextItem
    {
        public object Value { get; private set; }
        public Type[] ValidUpTo { get; private set; }

        /// <param name="value">Отображаемый токен</param>
        /// <param name="validUpTo">Набор токенов, которые не сбрасывают контекст</param>
        public ContextItem(object value, params Type[] validUpTo)
        {
            Value = value;
            // An explicitly passed null array becomes empty, so ValidUpTo is never null for
            // callers that read it.
            ValidUpTo = validUpTo ?? new Type[0];
        }
    }
}
