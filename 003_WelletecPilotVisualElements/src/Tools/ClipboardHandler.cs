/*
 * Wraps the WPF Clipboard so that a failing call is retried once after a short sleep and then
 * turned into a fallback result (false, null or an empty string) instead of an exception. Clear
 * swallows the second failure. On top of these wrappers it builds clipboard payloads: a file drop
 * list with a drop-effect stream that IsCut later reads back, and link data set both as plain text
 * and as HTML in the clipboard HTML format, whose offset header MakeLink computes before the
 * markup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using IDataObject = System.Windows.IDataObject;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class ClipboardHandler
    {
        /// <summary>
        /// Only a COMException triggers the retry here; any other exception from
        /// Clipboard.ContainsData reaches the caller, unlike the other wrappers, which catch
        /// everything.
        /// </summary>
        public static bool ContainsData(string dataType)
        {
            try
            {
                return Clipboard.ContainsData(dataType);
            }
            catch (COMException)
            {
                // Sleep(0) only yields the rest of the time slice, so this retry follows almost at
                // once, whereas the other wrappers wait 10 ms.
                Thread.Sleep(0);
                try
                {
                    return Clipboard.ContainsData(dataType);
                }
                catch (COMException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Puts the paths on the clipboard as a file drop list tagged with a four-byte value under
        /// Preferred DropEffect: the first byte is 2 when cut is true and 5 otherwise, the other
        /// three are zero. IsCut reads that first byte back. The filenames sequence is enumerated
        /// once.
        /// </summary>
        public static void CopyFileToClipboard(IEnumerable<string> filenames, bool cut = false)
        {
            var dropEffect = new byte[] { (byte)(cut ? 2 : 5), 0, 0, 0 };
            var dropEffectStream = new MemoryStream(4);

            dropEffectStream.Write(dropEffect, 0, dropEffect.Length);
            var filenamesStringCollection = new System.Collections.Specialized.StringCollection();

            foreach (var filename in filenames)
            {
                filenamesStringCollection.Add(filename);
            }

            var dataObject = new DataObject("Preferred DropEffect", dropEffectStream);
            dataObject.SetFileDropList(filenamesStringCollection);
            // The clipboard is cleared before the write, and the result of SetDataObject is not
            // checked, so if both attempts fail the clipboard stays empty and no error reaches the
            // caller.
            Clear();
            SetDataObject(dataObject);
        }

        /// <summary>
        /// Returns false when there is no drop-effect stream. Any byte other than 2 or 5 is treated
        /// as a copy, and so is an empty stream, where ReadByte gives -1.
        /// </summary>
        public static bool IsCut(IDataObject data)
        {
            // GetData is asked with autoConvert true; the result is cast to MemoryStream and
            // disposed when the check ends.
            using (var stream = (MemoryStream)data.GetData("Preferred DropEffect", true))
            {
                if (stream != null)
                {
                    var value = stream.ReadByte();
                    if (value == 2 || value == 5)
                    {
                        return value == 2;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Both attempts catch every exception; after two failures the caller gets null, the same
        /// result as a format that is absent.
        /// </summary>
        public static object GetData(string dataType)
        {
            try
            {
                return Clipboard.GetData(dataType);
            }
            catch
            {
                Thread.Sleep(10);
                try
                {
                    return Clipboard.GetData(dataType);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// A second failure is swallowed, so the caller cannot tell whether the clipboard was
        /// actually cleared.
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
                {
                }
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
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true once either attempt succeeds and false after both fail; SetText follows the
        /// same pattern.
        /// </summary>
        public static bool SetDataObject(Object data)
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
                    return false;
                }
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
                    return false;
                }
            }
        }

        /// <summary>
        /// Falls back to an empty string, not null, after two failed reads, so the result can be
        /// used without a null check.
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
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// After two failed attempts the result is null, so callers must check it before reading
        /// formats from it.
        /// </summary>
        public static IDataObject GetDataObject()
        {
            try
            {
                return Clipboard.GetDataObject();
            }
            catch
            {
                Thread.Sleep(10);
                try
                {
                    return Clipboard.GetDataObject();
                }
                catch
                {
                    return null;
                }
            }
        }

        public static bool ContainsFileDropList()
        {
            try
            {
                return Clipboard.ContainsFileDropList();
            }
            catch
            {
                Thread.Sleep(10);
                try
                {
                    return Clipboard.ContainsFileDropList();
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Fills one data object with two views of the same links: plain text with one link per
        /// line, and an HTML fragment from MakeLink, both set with autoConvert true. The clipboard
        /// itself is not touched; the caller still has to place the object.
        /// </summary>
        public static void FillLinks(DataObject data, IList<string> links)
        {
            var htmlData = MakeLink(links);
            var textData = string.Join(Environment.NewLine, links);
            data.SetData(DataFormats.Text, textData, true);
            data.SetData(DataFormats.Html, htmlData, true);
        }

        /// <summary>
        /// Each target becomes an anchor whose text is the target itself, joined by &lt;br&gt; with
        /// none after the last, and the markup follows a header of offsets into the whole string.
        /// </summary>
        public static string MakeLink(IList<string> targets)
        {
            //Стандартный заголовок для 99% случаев
            var prefix =
"<html><body>\r\n<!--StartFragment-->";

            var suffix =
"<!--EndFragment-->\r\n</body>\r\n</html>";

            var scriptHtml = string.Empty;
            for (int i = 0; i < targets.Count; i++)
            {
                var target = targets[i];
                var script = "<a href=\"" + target + "\">" + target + "</a>";
                if (i < targets.Count - 1)
                {
                    script += "<br>";
                }

                scriptHtml += script;
            }

            // The header length is fixed because every offset is written as eight zero-padded
            // digits and the source URL is always about:blank: 13 + 20 + 18 + 24 + 22 + (10 + 11 +
            // 2) = 120, so the HTML starts right after it.
            int cbHeaderSizeEstimate =
                //Version:0.9\r\n
                13 +
                //StartHTML:00000000\r\n
                20 +
                //EndHTML:00000000\r\n
                18 +
                //StartFragment:00000000\r\n
                24 +
                //EndFragment:00000000\r\n
                22 +
                //SourceURL:http://... </-- The length of the URL + '\r\n'
                "SourceURL:".Length + "about:blank".Length + 2;

            // Worked example for one target x: StartHTML = 120, StartFragment = 120 + 34 (prefix)
            // = 154, the anchor <a href="x">x</a> is 17 long so EndFragment = 171, and EndHTML =
            // 171 + 36 (suffix) = 207.
            var startHTML = cbHeaderSizeEstimate;
            var startFragment = startHTML + prefix.Length;
            var endFragment = startFragment + scriptHtml.Length;
            var endHtml = endFragment + suffix.Length;

            // Собираем большую строку для заголовка данных для вставки
            var sb = new StringBuilder();
            // These lines must stay in step with the estimate above: changing a label, the digit
            // count or the source URL shifts every offset.
            sb.AppendFormat("Version:0.9\r\n");
            sb.AppendFormat("StartHTML:{0:00000000}\r\n", startHTML);
            sb.AppendFormat("EndHTML:{0:00000000}\r\n", endHtml);
            sb.AppendFormat("StartFragment:{0:00000000}\r\n", startFragment);
            sb.AppendFormat("EndFragment:{0:00000000}\r\n", endFragment);
            sb.AppendFormat("SourceURL:{0}\r\n", "about:blank");

            sb.Append(prefix).Append(scriptHtml).Append(suffix);

            return sb.ToString();
        }

        /// <summary>
        /// Single-link variant with the same 120-character header, but the anchor shows title
        /// instead of the target, so EndFragment grows with both lengths.
        /// </summary>
        public static string MakeLink(string target, string title)
        {
            //Стандартный заголовок для 99% случаев
            var prefix =
"<html><body>\r\n<!--StartFragment-->";

            var suffix =
"<!--EndFragment-->\r\n</body>\r\n</html>";


            var html = "<a href=\"" + target + "\">" + title + "</a>";
            
            int cbHeaderSizeEstimate =
                //Version:0.9\r\n
                13 +
                //StartHTML:00000000\r\n
                20 +
                //EndHTML:00000000\r\n
                18 +
                //StartFragment:00000000\r\n
                24 +
                //EndFragment:00000000\r\n
                22 +
                //SourceURL:http://... </-- The length of the URL + '\r\n'
                "SourceURL:".Length + "about:blank".Length + 2;

            var startHTML = cbHeaderSizeEstimate;
            var startFragment = startHTML + prefix.Length;
            var endFragment = startFragment + html.Length;
            var endHtml = endFragment + suffix.Length;

            // Собираем большую строку для заголовка данных для вставки
            var sb = new StringBuilder();
            sb.AppendFormat("Version:0.9\r\n");
            sb.AppendFormat("StartHTML:{0:00000000}\r\n", startHTML);
            sb.AppendFormat("EndHTML:{0:00000000}\r\n", endHtml);
            sb.AppendFormat("StartFragment:{0:00000000}\r\n", startFragment);
            sb.AppendFormat("EndFragment:{0:00000000}\r\n", endFragment);
            sb.AppendFormat("SourceURL:{0}\r\n", "about:blank");

            sb.Append(prefix).Append(html).Append(suffix);

            return sb.ToString();
        }
    }
}
