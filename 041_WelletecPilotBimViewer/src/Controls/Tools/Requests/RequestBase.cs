/*
 * Wraps a value with a random id generated once per construction. Equality and hash code use only
 * that id, never the value.
 */
using System;

namespace Welletec.Pilot.BimViewer.Controls.Tools.Requests
{
    public class RequestBase<T>
    {
        private readonly Guid _requestId;

        public RequestBase(T value)
        {
            Value = value;
            _requestId = Guid.NewGuid();
        }

        public T Value { get; }

        /// <summary>
        /// Two requests with equal values are never equal to each other. Only an instance compared
        /// with itself is equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var value = obj as RequestBase<T>;
            return value != null && value._requestId == _requestId;
        }

        public override int GetHashCode()
        {
            return _requestId.GetHashCode();
        }
    }
}
