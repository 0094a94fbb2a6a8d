namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Shown when the client loses its server; bound to the main view model, it offers the
    /// connection settings and exit.
    /// </summary>
    public partial class ConnectionErrorView
    {
        public ConnectionErrorView()
        {
            InitializeComponent();
        }
    }
}
