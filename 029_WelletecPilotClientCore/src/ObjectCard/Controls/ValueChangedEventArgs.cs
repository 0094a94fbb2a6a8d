using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore.ObjectCard.Controls
{
    /// <summary>
    /// A card attribute's value changed: the value before and after, and the attribute it belongs to.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(object oldValue, object newValue, INAttribute attribute)
        {
            OldValue = oldValue;
            NewValue = newValue;
            Attribute = attribute;
        }

        public object OldValue { get; }
        public object NewValue { get; }
        public INAttribute Attribute { get; }
    }
}
