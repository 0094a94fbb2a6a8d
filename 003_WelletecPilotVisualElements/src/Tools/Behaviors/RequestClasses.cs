/*
 * Wraps a value in a request whose equality comes from a Guid created for each instance rather
 * than from the value. Two requests carrying the same Value are therefore never equal. Request and
 * IntRequest fix the value type to Guid and int.
 */
using System;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class RequestBase<T>
    {
        readonly Guid _requestId;

        public RequestBase (T value)
        {
            Value = value;
            _requestId = Guid.NewGuid();
        }

        public T Value { get; }

        public override bool Equals (object obj)
        {
            var request = obj as RequestBase<T>;
            return request != null && request._requestId == _requestId;
        }

        public override int GetHashCode()
        {
            return _requestId.GetHashCode();
        }
    }

    public class Request : RequestBase<Guid>
    {
        public Request (Guid value) : base (value) { }
    }

    public class IntRequest : RequestBase<int>
    {
        public IntRequest (int value) : base (value) { }
    }
}
