/*
 * Backs a report designer view for one report data object. CurrentReport is built from the node's
 * display name and id at construction and on every ReloadReport. ReportDesigner is assigned from
 * outside once a designer control exists. CanClose asks the designer whether it holds unsaved
 * changes and may prompt the user to save. Dispose only sets IsClosed and raises its change
 * notification.
 */
using System;
using System.Windows;
using Welletec.Pilot.Reports.DevExpress.Commands;
using Welletec.Pilot.Reports.DevExpress.Properties;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;
using DevExpress.XtraReports.UserDesigner;

namespace Welletec.Pilot.EnterpriseFeatures.Reports.Designer
{
    internal class ReportDesignerViewModel : PropertyChangedBase, IReportContent, IDisposable
    {
        /// <summary>
        /// Cannot be null (the constructor enforces this). It is read for every CurrentReport and
        /// every confirmation message.
        /// </summary>
        private readonly Welletec.Pilot.SDK.IDataObject _reportNode;
        private ReportInfo _currentReport;
        private IReportDesignerControl _reportDesigner;
        public event EventHandler<NewReportContentEventArgs> OnNewReportContent;
        /// <summary>
        /// Set after the user answers Yes or No, so later CanClose calls return true without asking
        /// again.
        /// </summary>
        private bool _canClose;
        private bool _isClosed;

        public ReportDesignerViewModel(Welletec.Pilot.SDK.IDataObject reportNode)
        {
            _reportNode = reportNode ?? throw new ArgumentNullException(nameof(reportNode));
            ReloadReport();
        }

        public ReportInfo CurrentReport
        {
            get
            {
                return _currentReport;
            }

            private set
            {
                _currentReport = value;
                NotifyOfPropertyChange();
            }
        }

        public IReportDesignerControl ReportDesigner
        {
            get
            {
                return _reportDesigner;
            }
            set
            {
                _reportDesigner = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsClosed
        {
            get
            {
                return _isClosed;
            }
            set
            {
                _isClosed = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// With no designer, or after an earlier confirmation, it returns true. An unchanged report
        /// also returns true. A changed report checked silently returns false with no prompt.
        /// Otherwise a Yes/No/Cancel box appears: Yes saves and allows closing, No allows closing
        /// without saving, and Cancel returns false and asks again next time.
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

            var result = MessageBox.Show(string.Format(Resources.CloseReportDesignerConfirmation, _reportNode.DisplayName),
                Resources.CloseReportConfirmationCaption, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);

            if (result == MessageBoxResult.Yes)
            {
                ReportDesigner.Save();
            }

            if (result != MessageBoxResult.Cancel)
                _canClose = true;

            return result != MessageBoxResult.Cancel;
        }

        public void ReloadReport()
        {
            // A new ReportInfo is created each time, so the property notification fires even when
            // the name and id are unchanged.
            CurrentReport = new ReportInfo(_reportNode.DisplayName, _reportNode.Id);
        }

        public void BuildReportFor(object[] args)
        {
        }

        private void Close()
        {
            OnNewReportContent?.Invoke(this, new NewReportContentEventArgs(null));
        }

        public void Dispose()
        {
            IsClosed = true;
        }
    }

    /// <summary>
    /// Immutable pair of a report's display name and object id; the designer host opens reports by
    /// ReportObjectId.
    /// </summary>
    public class ReportInfo : PropertyChangedBase
    {
        public string ReportName { get; private set; }
        public Guid ReportObjectId { get; private set; }

        public ReportInfo(string reportName, Guid reportObjectId)
        {
            ReportName = reportName;
            ReportObjectId = reportObjectId;
        }
    }
}
