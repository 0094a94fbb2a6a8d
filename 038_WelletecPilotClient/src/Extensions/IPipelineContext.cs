/*
 * Internal read-only bundle handed to install steps, as GetNextAction shows: the context wrapper,
 * extension container, dialogs, notifier, exception listener and restart command.
 */
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Extensions
{
    interface IPipelineContext
    {
        IContextWrapper ContextWrapper { get; }
        IExtensionContainer ExtensionContainer { get; }
        IDialogService DialogService { get; }
        IExtensionObserverNotifier ExtensionNotifier { get; }
        IExceptionListener ExceptionListener { get; }
        ICommand RestartClientCommand { get; }
    }
}
