using System.Windows.Controls;

namespace Welletec.Pilot.XpsRender.Compare
{
    /// <summary>
    /// Панелька для ввода диапазонов сравнения по страницам
    /// </summary>
    public partial class CompareByPagesToolBar : UserControl
    {
        /// <summary>
        /// Toolbar for entering the page ranges to compare.
        /// </summary>
        public CompareByPagesToolBar()
        {
            InitializeComponent();
        }
    }
}
