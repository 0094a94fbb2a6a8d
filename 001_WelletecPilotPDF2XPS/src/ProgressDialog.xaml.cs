using System.Windows.Controls;

namespace Welletec.Pilot.PDF2XPS
{
    public partial class ProgressDialog : IView
    {
    }
}
