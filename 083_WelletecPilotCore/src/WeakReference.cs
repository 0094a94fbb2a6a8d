/*
 * Adds a typed Target to the non-generic WeakReference; every constructor passes straight through
 * to the base.
 */
using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Core
{
    [Serializable]
    public class WeakReference<T> : WeakReference
    {
        public WeakReference(T target)
            : base(target)
        {
        }

        public WeakReference(T target, bool trackResurrection)
            : base(target, trackResurrection)
        {
        }

        public WeakReference(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public new T Target
        {
            get
            {
                // Once the target has been collected, the base returns null, so for a
                // reference-type T this getter returns null.
                return (T)base.Target;
            }
        }
    }
}
