/*
 * A TextBlock whose XAML-defined content is loaded only when Init is called, not at construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.DocumentComparer.UI
{
    public partial class CompareInfoTextBlock : TextBlock
    {
        public void Init()
        {
            InitializeComponent();
        }
    }
}
