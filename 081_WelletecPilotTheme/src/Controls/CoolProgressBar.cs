using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// The theme's progress bar; it runs indeterminate unless told otherwise.
    /// </summary>
    public class CoolProgressBar : ProgressBar
    {
        public CoolProgressBar()
        {
            IsIndeterminate = true;
        }
    }
}
