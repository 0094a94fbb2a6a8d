/*
 * Wraps the WPF Clipboard calls so that each failing call gets one retry after a short sleep,
 * after which the wrapper returns a default (false, null or an empty string) instead of throwing.
 * CopyFileToClipboard builds a file drop list tagged with a "Preferred DropEffect" stream and
 * replaces the clipboard contents through Clear and SetDataObject. IsCut reads that same tag back
 * from a pasted data object to tell a cut from a copy.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimViewer.Tools
{
    public static class ClipboardHandler
    {
        /// <summary>
        /// Only COMException triggers the retry, which first yields with Sleep(0); any other
        /// exception propagates, and a second COMException reports false.
        /// </summary>
        public static bool ContainsData(string dataType)
        {
            try
            {
                return Clipboard.ContainsData(dataType);
            }
            catch (COMException)
            {
                Thread.Sleep(0);
                try
                {
                    return Clipboard.ContainsData(dataType);
                }
                catch (COMException)
                { }
                return false;
            }
        }

        public static void CopyFileToClipboard(IEnumerable<string> filenames, bool cut = false)
        {
            // The effect is stored as a four-byte little-endian integer, so only the first byte
            // carries the value.
            var dropEffect = new byte[] { (byte)(cut ? 2 : 5), 0, 0, 0 };        //CF_COPY=5,CF_MOVE=2
            var dropEffectStream = new MemoryStream(4);
            dropEffectStream.Write(dropEffect, 0, dropEffect.Length);
            // SetFileDropList takes a StringCollection, so the enumerable of names is copied into
            // one.
            var files = new StringCollection();

            foreach (var item in filenames)
            {
                files.Add(item);
            }

            var dataobject = new DataObject("Preferred DropEffect", dropEffectStream);
            dataobject.SetFileDropList(files);

            // The clipboard is cleared before the new object is set; if SetDataObject still fails
            // after its retry, nothing is reported, because its result is not checked here.
            Clear();
            SetDataObject(dataobject);
        }

        /// <summary>
        /// Reads only the first byte of the stream, matching the layout written by
        /// CopyFileToClipboard; an absent format yields false, meaning a copy. The stream is
        /// disposed after reading.
        /// </summary>
        public static bool IsCut(IDataObject data)
        {
            using (MemoryStream dropEffect = (MemoryStream)data.GetData("Preferred DropEffect", autoConvert: true))
            {
                if (dropEffect != null)
                {
                    int output = dropEffect.ReadByte();
                    switch (output)
                    {
                        case 2:     //CF_MOVE
                        case 5:     //CF_COPY
                            return (output == 2);
                        default:
                            // Any byte other than the two known values is treated as copy.
                            return false;
                    }
                }
            }
            return false;
        }

        public static object GetData(string dataType)
        {
            try
            {
                // The first attempt checks ContainsData and returns null when the format is
                // absent; the retry calls GetData directly and returns null only if it throws
                // again.
                if (Clipboard.ContainsData(dataType))
                    return Clipboard.GetData(dataType);
                return null;
            }
            catch
            {
                Thread.Sleep(10);
                try
                {
                    return Clipboard.GetData(dataType);
                }
                catch
                { }
                return null;
            }
        }

        /// <summary>
        /// A failure on both attempts is swallowed without any signal to the caller.
        /// </summary>
        public static void Clear()
        {
            try
            {
                Clipboard.Clear();
            }
            catch
            {
                Thread.Sleep(10);
                try
                {
                    Clipboard.Clear();
                }
                catch
                { }
            }
        }

        public static bool ContainsText()
        {
            try
            {
                return Clipboard.ContainsText();
            }
            catch
            {
                Thread.Sleep(10);
                try
                {
                    return Clipboard.ContainsText();
                }
                catch
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true as soon as either attempt succeeds, and false when both throw.
        /// </summary>
        public static bool SetDataObject(object data)
        {
            try
            {
                Clipboard.SetDataObject(data);
                return true;
            }
            catch
            {
                Thread.Sleep(10);
                try
                {
                    Clipboard.SetDataObject(data);
                    return true;
                }
                catch
                {
                }
                return false;
            }
        }

        public static bool SetText(string text)
        {
            try
            {
                Clipboard.SetText(text);
                return true;
            }
            catch
            {
                Thread.Sleep(10);
                try
                {
                    Clipboard.SetText(text);
                    return true;
                }
                catch
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string, not null, when both attempts fail.
        /// </summary>
        public static string GetText()
        {
            try
            {
                return Clipboard.GetText();
            }
            catch
            {
                Thread.Sleep(10);
                try
                {
                    return Clipboard.GetText();
                }
                catch
                {
                }
                return string.Empty;
            }
        }
    }
}
