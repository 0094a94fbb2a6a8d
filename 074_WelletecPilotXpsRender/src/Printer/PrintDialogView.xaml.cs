using System;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.XpsRender.Printer
{
    /// <summary>
    /// The print dialog's content over a PrintUserControlModel: the window it stands in closes
    /// with DialogResult true once the model has printed. The repository and the services are
    /// those a preview of the printed pages would take; this dialog shows no preview.
    /// </summary>
    public partial class PrintDialogView
    {
        public PrintDialogView(IProjectionsRepository repository, IContextThreadDispatcher dispatcher, IExtensionsService extensionsService,
            IClientCommandProvider clientCommandProvider)
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is PrintUserControlModel oldModel)
                oldModel.Printed -= OnPrinted;
            if (e.NewValue is PrintUserControlModel newModel)
                newModel.Printed += OnPrinted;
        }

        private void OnPrinted(object sender, EventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window != null)
                window.DialogResult = true;
        }
    }
}
