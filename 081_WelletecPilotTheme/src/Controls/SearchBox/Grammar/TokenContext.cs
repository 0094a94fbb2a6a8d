/*
 * Holds per-token context values in a dictionary keyed by string. Each ContextItem pairs a value
 * with a ValidUpTo array of types.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Theme.Controls.SearchBox.Grammar
{
    public class TokenContext : ITokenContext
    {
        protected Dictionary<string, ContextItem> _context = new Dictionary<string, ContextItem>();

        public IEnumerable<string> Keys
        {
            get { return _context.Keys; }
        }

        public ContextItem this[string key]
        {
            get
            {
                // A missing key returns a fresh item with null Value and empty ValidUpTo instead
                // of throwing, and that item is not stored. Setting a key overwrites any entry
                // already there.
                return !_context.ContainsKey(key) ? 
                    new ContextItem(null, Array.Empty<Type>()) : _context[key];
            }
            set { _context[key] = value; }
        }
    }

    public class ContextItem
    {
        public object Value { get; private set; }
        public Type[] ValidUpTo { get; private set; }

        public ContextItem(object value, params Type[] validUpTo)
        {
            Value = value;
            // An explicit null argument becomes an empty array, so ValidUpTo is never null.
            ValidUpTo = validUpTo ?? new Type[0];
        }
    }
}
