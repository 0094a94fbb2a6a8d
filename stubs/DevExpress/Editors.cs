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

        public string FormatString { get; set; } = string.Empty;

        /// <summary>The value as the format shows it: a custom formatter's text, else the value's own.</summary>
        public string GetDisplayText(object value)
        {
            if (FormatType == FormatType.Custom && Format?.GetFormat(typeof(ICustomFormatter)) is ICustomFormatter formatter)
                return formatter.Format(FormatString, value, Format);
            return value?.ToString() ?? string.Empty;
        }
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

        public event ButtonPressedEventHandler ButtonClick;

        /// <summary>Raised by the editor that uses this item when its button is pressed.</summary>
        public void RaiseButtonClick(XtraEditors.ButtonEdit editor) => ButtonClick?.Invoke(editor, new ButtonPressedEventArgs());
    }
}

namespace DevExpress.XtraEditors
{
    public class ButtonEdit : System.Windows.Forms.Control
    {
        public ButtonEdit(Repository.RepositoryItemButtonEdit properties = null)
        {
            Properties = properties ?? new Repository.RepositoryItemButtonEdit();
        }

        public Repository.RepositoryItemButtonEdit Properties { get; }

        public object EditValue { get; set; }

        public void PerformClick() => Properties.RaiseButtonClick(this);
    }
}
