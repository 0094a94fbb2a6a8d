/*
 * Holds event data for an attribute change: the old and new values as untyped objects, plus the
 * object card context. All three are set once in the constructor and are get-only.
 */
using System;

namespace Welletec.Pilot.SDK.ObjectCard
{
    public class AttributeValueChangedEventArgs : EventArgs
    {
        public AttributeValueChangedEventArgs(object oldValue, object newValue, ObjectCardContext context)
        {
            OldValue = oldValue;
            NewValue = newValue;
            Context = context;
        }

        public object OldValue { get; }
        public object NewValue { get; }
        public ObjectCardContext Context { get; }
    }
}
