/*
 * Event data that wraps one value of any type, fixed once constructed.
 */
using System;

namespace Welletec.Pilot.Common
{
    public class SingleEventArgs<T> : EventArgs
    {
        public T Value { get; private set; }

        public SingleEventArgs(T value)
        {
            Value = value;
        }
    }
}
