namespace Welletec.Pilot.Converter.Tools
{
    using System;
    using System.Runtime.InteropServices;

    using Welletec.Pilot.Converter.Cache;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.LocalStorage;

    /// <summary>
    /// Shared rules of the exporters: the PDM's attribute type codes, project items and the
    /// message pump that keeps the host's window alive during long exports.
    /// </summary>
    internal static class ExporterHelper
    {
        private const string ProjectFileTypeName = "File";
        private const string ProjectFolderTypeName = "Project_folder";
        private const string ProjectTypeName = "Project";

        private static readonly SvgImageDictionary SvgImages = new SvgImageDictionary();

        /// <summary>
        /// Dispatches the Windows messages waiting in the calling thread's queue, as WinForms'
        /// Application.DoEvents does; where there is no Windows message queue nothing waits.
        /// </summary>
        public static void DoEvents()
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }

            while (PeekMessage(out var msg, IntPtr.Zero, 0, 0, PM_REMOVE))
            {
                TranslateMessage(ref msg);
                DispatchMessage(ref msg);
            }
        }

        /// <summary>
        /// Project files and project folders: their objects carry a file name instead of a key
        /// attribute.
        /// </summary>
        public static bool IsProjectItemType(MType type)
        {
            var name = type.Name.Trim('#');
            return name == ProjectFileTypeName || name == ProjectFolderTypeName;
        }

        /// <summary>
        /// The project type, whose objects are mounted as project folders.
        /// </summary>
        public static bool IsProjectType(MType type)
        {
            return type.Name.Trim('#') == ProjectTypeName;
        }

        /// <summary>
        /// The PDM's product name as a file name: trimmed, the characters a file name cannot hold
        /// replaced by '_'.
        /// </summary>
        public static string GetProjectItemName(string product)
        {
            return (product ?? string.Empty).Trim().ReplaceInvalidPathCharacters('_');
        }

        /// <summary>
        /// The SVG icon of a PDM type name; null for a type with no icon of its own.
        /// </summary>
        public static byte[] GetIconByTypeName(string typeName)
        {
            return SvgImages.GetValue(typeName) as byte[];
        }

        public static bool IsGuid(string value)
        {
            return Guid.TryParse(value, out _);
        }

        /// <summary>
        /// The PDM's attribute type codes: 0 string, 1 integer, 2 float, 3 date, 4 text. Other
        /// codes are not carried over and read as strings.
        /// </summary>
        public static MAttrType GetAttrType(int pdmAttrType)
        {
            switch (pdmAttrType)
            {
                case 1: return MAttrType.Integer;
                case 2: return MAttrType.Double;
                case 3: return MAttrType.DateTime;
                default: return MAttrType.String;
            }
        }

        private const uint PM_REMOVE = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int ptX;
            public int ptY;
        }

        [DllImport("user32.dll")]
        private static extern bool PeekMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

        [DllImport("user32.dll")]
        private static extern bool TranslateMessage(ref MSG lpMsg);

        [DllImport("user32.dll")]
        private static extern IntPtr DispatchMessage(ref MSG lpMsg);
    }
}
