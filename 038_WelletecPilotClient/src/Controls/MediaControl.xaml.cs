using System.Windows.Controls;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// Логика взаимодействия для MediaControl.xaml
    /// </summary>
    public partial class MediaControl : UserControl
    {
        public MediaElement MediaElement { get; private set; }
        
        public MediaControl()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            
            // Get the retained part from the template
            MediaElement = GetTemplateChild("element") as MediaElement;
        }
    }
}
