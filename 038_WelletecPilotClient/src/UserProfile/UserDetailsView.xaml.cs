using System;
using System.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.UserProfile
{
    /// <summary>
    /// The user details window over UserDetailsHostViewModel: it closes when the model asks, and
    /// the model stops listening to the repository when the window closes.
    /// </summary>
    public partial class UserDetailsView : Window
    {
        public UserDetailsView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is PropertyChangedBase model)
                    model.CloseViewRequested += (o, result) => Close();
            };
            Closed += (s, e) => (DataContext as IDisposable)?.Dispose();
        }
    }
}
