using System;
using System.Windows.Input;

namespace Welletec.Pilot.VisualElements.Tools.Commands
{
    /// <summary>
    /// A command that carries a checked state and tells when it changed.
    /// </summary>
    public interface IToggleDelegateCommand : ICommand
    {
        event EventHandler IsCheckedChanged;

        bool IsChecked { get; set; }
    }
}
