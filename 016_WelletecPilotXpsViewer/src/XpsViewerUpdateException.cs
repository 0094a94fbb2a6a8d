/*
 * Exception type for viewer update failures, carrying a message and, optionally, the inner
 * exception that caused it.
 */
using System;

namespace Welletec.Pilot.XpsViewer
{
    public class XpsViewerUpdateException : Exception
    {
        public XpsViewerUpdateException(string errorMessage) : base(errorMessage)
        { }

        public XpsViewerUpdateException(string errorMessage, Exception e) : base(errorMessage, e)
        { }
    }
}
