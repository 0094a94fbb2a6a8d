/*
 * A serializable converter exception. The single-exception constructor reuses the wrapped
 * exception's message and keeps it as the inner exception.
 */
using System;

namespace Welletec.Pilot.Converter
{
    [Serializable]
    class ConverterException : Exception
    {
        public ConverterException(Exception exception) : base(exception.Message, exception) { }
        public ConverterException(string message) : base(message) { }
        public ConverterException(string message, Exception exception) : base(message, exception) { }
    }
}
