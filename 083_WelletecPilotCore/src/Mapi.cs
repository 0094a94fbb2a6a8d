/*
 * Collects recipients and attachment paths in lists, then SendMail turns them into native Simple
 * MAPI structures and calls MAPISendMail. ToArray lays each list out as one unmanaged block of
 * structs, and Free releases those blocks and the strings marshaled into them. Both lists are
 * cleared after every send, whatever the outcome, so each message starts empty. GetError turns a
 * result code into text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// A mail through the system's mail program, by Simple MAPI (MAPI32.DLL's MAPISendMail): the
    /// recipients and attachments added are put into the program's new-message window, where the
    /// user sends it. SendMail gives MAPI's result code: 0 sent, 1 cancelled by the user, above
    /// that an error, which GetError names.
    /// </summary>
    public class Mapi : IMapi
    {
        /// <summary>
        /// LOGON_UI lets MAPI prompt for a logon if needed. DIALOG makes the mail program show the
        /// message for editing instead of sending it at once.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;
        private const int MAPI_TO = 1;

        /// <summary>
        /// The array is indexed by the result code, so its order must follow the codes. For
        /// example, code 3 gives "MAPI login failure".
        /// </summary>
        private static readonly string[] Errors =
        {
            "OK", "User abort", "General MAPI failure", "MAPI login failure", "Disk full",
            "Insufficient memory", "Access denied", "Unknown error", "Too many sessions",
            "Too many files were specified", "Too many recipients were specified",
            "A specified attachment was not found", "Attachment open failure", "Attachment write failure",
            "Unknown recipient", "Bad recipient type", "No messages", "Invalid message", "Text too large",
            "Invalid session", "Type not supported", "A recipient was specified ambiguously",
            "Message in use", "Network failure", "Invalid edit fields", "Invalid recipients",
            "Not supported"
        };

        private readonly List<MapiRecipDesc> _recipients = new List<MapiRecipDesc>();
        private readonly List<string> _attachments = new List<string>();

        public void AddAttachment(string file)
        {
            _attachments.Add(file);
        }

        public bool AddRecipientTo(string email)
        {
            // The "SMTP:" prefix gives MAPI an explicit SMTP address, while the bare address is
            // the display name. The method always returns true.
            _recipients.Add(new MapiRecipDesc { recipClass = MAPI_TO, name = email, address = "SMTP:" + email });
            return true;
        }

        public int SendMail(string subject, string body)
        {
            var message = new MapiMessage { subject = subject, noteText = body };
            // Position -1 attaches each file without placing it at a point in the body text. The
            // file name alone is the attachment's display name.
            var files = _attachments.ConvertAll(f => new MapiFileDesc { position = -1, path = f, name = Path.GetFileName(f) });
            // ToArray also writes the element count into the message's count field. An empty list
            // gives a zero pointer and a count of 0.
            message.recips = ToArray(_recipients, out message.recipCount);
            message.files = ToArray(files, out message.fileCount);
            try
            {
                // A zero session makes MAPI use its own logon, and a zero window handle gives the
                // dialog no owner.
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            }
            finally
            {
                // The finally block runs on success, on a non-zero result and on an exception, so
                // the unmanaged blocks are always freed and the lists are always emptied.
                Free(message.recips, message.recipCount, typeof(MapiRecipDesc));
                Free(message.files, message.fileCount, typeof(MapiFileDesc));
                _recipients.Clear();
                _attachments.Clear();
            }
        }

        public string GetError(int error)
        {
            // Codes outside the table fall back to a generic text. Example: 14 gives "Unknown
            // recipient", while 40 or -1 give "MAPI error 40" or "MAPI error -1".
            return error >= 0 && error < Errors.Length ? Errors[error] : $"MAPI error {error}";
        }

        /// <summary>
        /// Lays the items out back to back in one block. Example: with two items of size s, the
        /// block is 2s bytes and the second item starts at array + s.
        /// </summary>
        private static IntPtr ToArray<T>(List<T> items, out int count)
        {
            count = items.Count;
            if (count == 0)
                return IntPtr.Zero;
            var size = Marshal.SizeOf(typeof(T));
            var array = Marshal.AllocHGlobal(size * count);
            for (var i = 0; i < count; i++)
                Marshal.StructureToPtr(items[i], array + i * size, false);
            return array;
        }

        /// <summary>
        /// DestroyStructure frees the ANSI strings that StructureToPtr allocated for each element,
        /// and only then is the block itself released. The count and type must be the same ones
        /// that ToArray used.
        /// </summary>
        private static void Free(IntPtr array, int count, Type type)
        {
            if (array == IntPtr.Zero)
                return;
            var size = Marshal.SizeOf(type);
            for (var i = 0; i < count; i++)
                Marshal.DestroyStructure(array + i * size, type);
            Marshal.FreeHGlobal(array);
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// These layouts must match the Simple MAPI message, file and recipient structs field for
        /// field. Unset string and pointer fields go out as null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }
    }
}
