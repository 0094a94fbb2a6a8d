// Stand-in for FastReport's WPF controls (FastReport.WPF): WpfPreviewControl and WpfDesignerControl
// with the designer inside. They hold the report they are given and show nothing.
using System.Windows.Controls;

namespace FastReport.Preview
{
    public class WpfPreviewControl : UserControl
    {
        public Report Report { get; set; }

        /// <summary>Forgets the report shown.</summary>
        public void Clear()
        {
            Report = null;
        }
    }
}

namespace FastReport.Design
{
    public class Designer
    {
        public bool AskSave { get; set; } = true;

        /// <summary>Applies the designer's texts; the library's texts are not here.</summary>
        public void Localize()
        {
        }
    }

    public class WpfDesignerControl : UserControl
    {
        public Report Report { get; set; }

        public Designer InnerDesigner { get; } = new Designer();
    }
}
