using log4net;
using System;
using System.ComponentModel;
using System.Net;

namespace Welletec.Pilot.Transport
{
    public static class HttpListenerResponseWorkaround
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(HttpListenerResponseWorkaround));

        /// <summary>
        /// Implements workaround for enormously large response close time
        /// </summary>
        /// <param name="response">Response to close</param>
        /// <param name="data">Byte array of data to send</param>
        /// <param name="willBlock">If blocking calls needed</param>
        public static void SendAndClose(this HttpListenerResponse response, byte[] data, bool willBlock)
        {
            if (willBlock)
            {
                // Close with willBlock true returns only after the data is sent.
                response.Close(data, true);
            }
            else
            {
                var responseOutput = response.OutputStream;
                // The response travels as the async state, so the callback can finish the write
                // and close it on another thread.
                responseOutput.BeginWrite(data, 0, data.Length, NonBlockingCloseCallback, response);
            }
        }

        private static void NonBlockingCloseCallback(IAsyncResult asyncResult)
        {
            var response = (HttpListenerResponse) asyncResult.AsyncState;
            try
            {
                var responseOutput = response.OutputStream;
                // Finishing the write that BeginWrite started; a Win32Exception from a dropped
                // client is swallowed so the response still gets closed below.
                responseOutput.EndWrite(asyncResult);
            }
            catch (Win32Exception) // There may be exceptions when the client dropped connection
            { }
            // Close runs whether or not EndWrite succeeded, so the response is always released
            // once the write completes.
            try
            {
                response.Close();
            }
            catch (InvalidOperationException ex) // There may be exceptions because 'Close' and 'EndWrite' are both invoked
            {
                _logger.Error(ex.Message, ex);
            }
        }
    }
}
