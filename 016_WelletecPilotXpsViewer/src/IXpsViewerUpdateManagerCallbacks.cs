/*
 * Three ReceiveDownload overloads take no argument, an int percentage, or an Exception.
 */
using System;

namespace Welletec.Pilot.XpsViewer
{
    public interface IXpsViewerUpdateManagerCallbacks
    {
        void ReceiveDownload();
        void ReceiveDownload(int percentage);
        void ReceiveDownload(Exception e);
    }
}
