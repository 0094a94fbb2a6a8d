/*
 * Code-behind of the progress window, exposing the application icon for binding.
 */
using System.Reflection;
using System.Windows.Media;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client
{
    public partial class ProcessView : PureWindow
    {
        /// <summary>
        /// Falls back to the calling assembly when no entry assembly exists; the assembly name
        /// locates the 16-pixel icon.
        /// </summary>
        public ImageSource AppIcon => ImageLoader.LoadIcon((Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Name, "Images/icon.ico", 16);

        public ProcessView()
        {
            InitializeComponent();
        }
    }
}
