/*
 * Exception for annotation errors, built from a message and, optionally, the inner exception that
 * caused it.
 */
using System;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public class PilotAnnotationException : Exception
    {
        public PilotAnnotationException(string message, Exception inner) : base(message, inner)
        {

        }

        public PilotAnnotationException(string message) : base(message)
        {

        }
    }
}
