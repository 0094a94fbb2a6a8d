/*
 * Bundles the services that the pipeline and its actions need: the context wrapper, extension
 * container, dialog service, loading notifier, exception listener and the command that restarts
 * the client. Every dependency is checked at construction. The properties have private setters
 * assigned only in the constructor, so a constructed context always holds all six.
 */
using System;
using System.Windows.Input;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Extensions
{
    class PipelineContext : IPipelineContext
    {
        public PipelineContext(
            IContextWrapper contextWrapper,
            IExtensionContainer extensionContainer,
            IDialogService dialogService,
            IExtensionObserverNotifier extensionNotifier,
            Welletec.Pilot.Common.IExceptionListener exceptionListener,
            ICommand restartClientCommand)
        {
            // Each null argument throws before any property is assigned, with an exception that
            // names the parameter.
            if (contextWrapper == null)
                throw new ArgumentNullException("contextWrapper");
            if (extensionContainer == null)
                throw new ArgumentNullException("extensionContainer");
            if (dialogService == null)
                throw new ArgumentNullException("dialogService");
            if (extensionNotifier == null)
                throw new ArgumentException("extensionNotifier");
            if (exceptionListener == null)
                throw new ArgumentNullException("exceptionListener");
            if (restartClientCommand == null)
                throw new ArgumentNullException("restartClientCommand");

            ContextWrapper = contextWrapper;
            ExtensionContainer = extensionContainer;
            DialogService = dialogService;
            ExtensionNotifier = extensionNotifier;
            ExceptionListener = exceptionListener;
            RestartClientCommand = restartClientCommand;
        }

        public IContextWrapper ContextWrapper { get; private set; }
        public IExtensionContainer ExtensionContainer { get; private set; }
        public IDialogService DialogService { get; private set; }
        public IExtensionObserverNotifier ExtensionNotifier { get; private set; }
        public Welletec.Pilot.Common.IExceptionListener ExceptionListener { get; private set; }
        public ICommand RestartClientCommand { get; private set; }
    }
}
