/*
 * Backs the report designer view for one object node. It builds a ReportInfo from the node's title
 * and id, and holds the designer control that is assigned from outside. It decides whether the
 * view may close, asking the user when the designer has unsaved changes. Dispose marks the model
 * as closed through a change-notified property.
 */
using System;
using System.Windows;
using Welletec.Pilot.Client.Reports.ReportPreview;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.VisualElements.Tools;
using DevExpress.XtraReports.UserDesigner;

namespace Welletec.Pilot.EnterpriseFeatures.Reports.Designer
{
    internal class ReportDesignerViewModel : PropertyChangedBase, IReportContent, IDisposable
    {
        private readonly IObjectNodeViewModel _reportNode;
        private ReportInfo _currentReport;
        private IReportDesignerControl _reportDesigner;
        /// <summary>
        /// Once set, this skips all later unsaved-change checks. It is set after the user answers
        /// Yes or No.
        /// </summary>
        private bool _canClose;
        private bool _isClosed;

        public event EventHandler<ReportContentView.NewReportContentEventArgs> OnNewReportContent;

        public ReportDesignerViewModel(IObjectNodeViewModel reportNode)
        {
            _reportNode = reportNode ?? throw new ArgumentNullException(nameof(reportNode));
            ReloadReport();
        }

        public ReportInfo CurrentReport
        {
            get => _currentReport;
            private set 
            { 
                _currentReport = value;
                NotifyOfPropertyChange(nameof(CurrentReport));
            }
        }

        public IReportDesignerControl ReportDesigner
        {
            get => _reportDesigner;
            set
            {
                _reportDesigner = value;
                NotifyOfPropertyChange(nameof(ReportDesigner));
            }
        }

        public bool IsClosed
        {
            get => _isClosed;
            set
            {
                _isClosed = value;
                NotifyOfPropertyChange(nameof(IsClosed));
            }
        }

        /// <summary>
        /// Example: with ReportState.Changed and silently false, answering No returns true without
        /// saving and sets _canClose. Cancel returns false and leaves _canClose unset, so the next
        /// call asks again. With silently true, unsaved changes return false without a prompt.
        /// Without a designer, the method returns true.
        /// </summary>
        public bool CanClose(Action bringIntoView, bool silently)
        {
            if (_canClose || ReportDesigner == null)
                return true;

            if (ReportDesigner.ReportState != ReportState.Changed)
                return true;

            if (silently)
                return false;

            bringIntoView?.Invoke();

            var result = MessageBox.Show(
                string.Format(Welletec.Pilot.Pilot.Properties.Resources.CloseReportDesignerConfirmation, _reportNode.Title),
                Welletec.Pilot.Pilot.Properties.Resources.CloseReportConfirmationCaption,
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Exclamation);

            if (result == MessageBoxResult.Yes)
                ReportDesigner.Save();

            if (result != MessageBoxResult.Cancel)
                _canClose = true;

            return result != MessageBoxResult.Cancel;
        }

        /// <summary>
        /// A new ReportInfo is created even when the title and id are unchanged. The change
        /// notification therefore always fires, and a listener such as ReportDesignerHost reopens
        /// the report.
        /// </summary>
        public void ReloadReport()
        {
            CurrentReport = new ReportInfo(_reportNode.Title, _reportNode.Id);
        }

        public void BuildReportFor(object[] args)
        {
        }

        private void Close()
        {
            OnNewReportContent?.Invoke(this, new ReportContentView.NewReportContentEventArgs(null));
        }

        #region IDisposable

        /// <summary>
        /// Dispose frees nothing itself. It only raises the IsClosed notification so that listeners
        /// can react.
        /// </summary>
        public void Dispose()
        {
            IsClosed = true;
        }

        #endregion
    }
}
