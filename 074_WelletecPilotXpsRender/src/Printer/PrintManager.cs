/*
 * Exposes an assignable print command, forwards save-as-image progress subscriptions to the dialog
 * view model, and shows a factory-built print dialog.
 */
using System;
using System.Printing;
using System.Windows;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender.Viewer;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class PrintManager
    {
        public DelegateCommand PrintCommand { get; set; }

        /// <summary>
        /// Throws if PrintCommand is unset, as does Execute; only CanExecute checks for null.
        /// </summary>
        public void RaiseCanExecute()
        {
            PrintCommand.RaiseCanExecuteChanged();
        }

        public void Execute()
        {
            PrintCommand.Execute();
        }

        public bool CanExecute()
        {
            return PrintCommand != null && PrintCommand.CanExecute();
        }

        public event EventHandler<SaveAsImageProgressChangedEventArgs> SaveAsImageProgressChanged
        {
            // Subscribes to a static event, so handlers stay attached regardless of this instance
            // until removed.
            add { CustomPrintDialogViewModel.SaveAsImageProgressChanged += value; }
            remove { CustomPrintDialogViewModel.SaveAsImageProgressChanged -= value; }
        }

        public void StartPtinting(IPrintDialogFactory dialogFactory, IDocumentViewer documentViewerEx)
        {
            var view = dialogFactory.CreateView(documentViewerEx);
            // Blocks until the dialog closes.
            view.ShowDialog();
        }
    }
}
