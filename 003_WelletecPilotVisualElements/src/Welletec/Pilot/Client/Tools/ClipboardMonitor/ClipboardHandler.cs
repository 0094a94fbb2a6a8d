/*
 * Wraps WPF Clipboard calls so that a COMException, as raised when the clipboard cannot be opened,
 * gets one retry after Thread.Sleep(0); a second failure yields a default result instead of an
 * exception.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace Welletec.Pilot.Client.Tools.ClipboardMonitor
{
    public static class ClipboardHandler
    {
        public static bool ContainsData(string dataType)
        {
            try
            {
                return Clipboard.ContainsData(dataType);
            }
            catch (COMException)
            {
                // Sleep(0) gives the rest of the time slice to other ready threads before the
                // single retry; there is no further loop.
                Thread.Sleep(0);
                try
                {
                    return Clipboard.ContainsData(dataType);
                }
                catch (COMException)
                {
                    // A second failure reads the same as the clipboard holding no data of that
                    // type.
                    return false;
                }
            }
        }

        public static object GetData(string dataType)
        {
            try
            {
                return Clipboard.GetData(dataType);
            }
            catch (COMException)
            {
                Thread.Sleep(0);
                try
                {
                    return Clipboard.GetData(dataType);
                }
                catch (COMException)
                {
                    // Null here cannot be told apart from a clipboard that simply holds no data of
                    // that type.
                    return null;
                }
            }
        }

        /// <summary>
        /// A second failure is swallowed, so callers cannot tell whether the clipboard was cleared.
        /// </summary>
        public static void Clear()
        {
            try
            {
                Clipboard.Clear();
            }
            catch (COMException)
            {
                Thread.Sleep(0);
                try
                {
                    Clipboard.Clear();
                }
                catch (COMException)
                { }
            }
        }

        public static bool SetDataObject(object data)
        {
            try
            {
                Clipboard.SetDataObject(data);
                return true;
            }
            catch (COMException)
            {
                Thread.Sleep(0);
                try
                {
                    Clipboard.SetDataObject(data);
                    return true;
                }
                catch (COMException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Only COMException is caught; other exceptions, such as ArgumentNullException for null
        /// text, reach the caller.
        /// </summary>
        public static bool SetText(string text)
        {
            try
            {
                Clipboard.SetText(text);
                return true;
            }
            catch (COMException)
            {
                Thread.Sleep(0);
                try
                {
                    Clipboard.SetText(text);
                    return true;
                }
                catch (COMException)
                {
                    return false;
                }
            }
        }
    }
}
