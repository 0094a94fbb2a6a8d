// Stand-in for DevExpress.XtraEditors and DevExpress.Utils (XtraEditors.v*.dll, Utils.v*.dll): the
// button editor a report parameter is edited with and its display format. No control is drawn.
using System;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.Utils
{
    public enum FormatType
    {
        None,
        Numeric,
        DateTime,
        Custom
    }

    public class FormatInfo
    {
        public FormatType FormatType { get; set; }

        public IFormatProvider Format { get; set; }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum TextEditStyles
    {
        Standard,
        DisableTextEditor,
        HideTextEditor
    }

    public class ButtonPressedEventArgs : EventArgs
    {
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem
    {
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
    }

    public class RepositoryItemButtonEdit : RepositoryItem
    {
        public TextEditStyles TextEditStyle { get; set; }

        /// <summary>
        /// Nothing here ever raises this event, unlike DevExpress, which raises it when an editor
        /// button is clicked.
        /// </summary>
        public event ButtonPressedEventHandler ButtonClick;
    }
}

namespace DevExpress.XtraEditors
{
    public class ButtonEdit : System.Windows.Forms.Control
    {
        public object EditValue { get; set; }
    }
}
