/*
 * Backs a report designer tab for a single report object node. The constructor loads CurrentReport
 * from the node's title and id, and the host later supplies the designer control through
 * ReportDesigner. Closing depends on the designer's state: a missing or unchanged designer closes
 * at once, while a changed one prompts to save, discard or cancel. Clear raises OnNewReportContent
 * with null content, so listeners can drop this view.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Reports.ReportPreview;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Core;
using Welletec.Pilot.VisualElements.Tools;
using DevExpress.XtraReports.UserDesigner;
using ReportContentView = Welletec.Pilot.Client.Reports.ReportPreview.ReportContentView;

namespace Welletec.Pilot.PilotEnterprise.Reports.Designer
{
    internal class ReportDesignerViewModel : PropertyChangedBase, IReportContent, ICanClose
    {
        public event EventHandler<ReportContentView.NewReportContentEventArgs> OnNewReportContent;

        /// <summary>
        /// Supplies the title and id for CurrentReport and the title shown in the close prompt; the
        /// constructor rejects null.
        /// </summary>
        private readonly IObjectNodeViewModel _reportNode;
        private ReportInfo _currentReport;
        /// <summary>
        /// Stays null until the host assigns ReportDesigner; each close check treats null as
        /// nothing to save.
        /// </summary>
        private IReportDesignerControl _reportDesigner;

        public ReportDesignerViewModel(IObjectNodeViewModel reportNode)
        {
            if (reportNode == null)
                throw new ArgumentNullException("reportNode");

            _reportNode = reportNode;
            ReloadReport();
        }

        public ReportInfo CurrentReport
        {
            get { return _currentReport; }
            private set
            {
                _currentReport = value;
                NotifyOfPropertyChange(() => CurrentReport);
            }
        }

        public IReportDesignerControl ReportDesigner
        {
            get { return _reportDesigner; }
            set
            {
                _reportDesigner = value;
                NotifyOfPropertyChange(() => ReportDesigner);
            }
        }

        public bool CanClose(Action bringIntoView)
        {
            if (ReportDesigner == null)
                return true;

            if (ReportDesigner.ReportState != ReportState.Changed)
                return true;

            // The tab is brought into view before the prompt, so the question appears next to the
            // report it concerns.
            if (bringIntoView != null)
                bringIntoView();

            var result = MessageBox.Show(string.Format(Pilot.Properties.Resources.CloseReportDesignerConfirmation, _reportNode.Title), Pilot.Properties.Resources.CloseReportConfirmationCaption,
                                         MessageBoxButton.YesNoCancel);

            // Yes saves and then closes, No closes without saving, and Cancel keeps the designer
            // open.
            if (result == MessageBoxResult.Yes)
            {
                ReportDesigner.Save();
            }

            return result != MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Asked silently, unsaved changes keep the designer open instead of prompting.
        /// </summary>
        public bool CanClose(Action bringIntoView, bool silently)
        {
            if (silently)
                return ReportDesigner == null || ReportDesigner.ReportState != ReportState.Changed;

            return CanClose(bringIntoView);
        }

        /// <summary>
        /// The designer builds no report, so the arguments are not used.
        /// </summary>
        public void BuildReportFor(object[] args)
        {
        }

        /// <summary>
        /// The isClose flag is ignored, so clearing and closing behave the same way.
        /// </summary>
        public void Clear(bool isClose = false)
        {
            Close();
        }

        /// <summary>
        /// The view model holds nothing to release; the host owns the designer control.
        /// </summary>
        public void Dispose()
        {
        }

        public void ReloadReport()
        {
            // Replaces CurrentReport with a new ReportInfo built from the node's current title and
            // id, and raises a change notification on every call.
            CurrentReport = new ReportInfo(_reportNode.Title, _reportNode.Id);
        }

        private void Close()
        {
            // The event is raised only when a handler is attached, and it carries no report
            // content.
            if (OnNewReportContent != null)
            {
                OnNewReportContent(this, new ReportContentView.NewReportContentEventArgs(null));
            }
        }
    }
}
