/*
 * Turns a server operation status into the localized text shown for a model check, for use from
 * XAML as a multi-binding converter. The first bound value is the nullable status; the second is
 * extra data that is appended only while detection runs. The static Convert overload maps each
 * status to its resource string and is reused by the instance method. ProvideValue returns the
 * converter itself, so it can be written inline as a markup extension without a resource entry,
 * and conversion back is not supported.
 */
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimViewer.Properties;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Adapters
{
    public class BimModelCheckeStatusConverter : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
            => this;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null status yields null, so nothing is shown until a status arrives.
            ServerOperationStatus? status = (ServerOperationStatus?)values[0];

            if (!status.HasValue)
            {
                return null;
            }

            string progressBar = Convert(status.Value);
            object data = values[1];

            switch (status)
            {
                case ServerOperationStatus.Stopped:
                case ServerOperationStatus.ReadingData:
                case ServerOperationStatus.BuildingSolids:
                case ServerOperationStatus.SavingGeometry:
                case ServerOperationStatus.Completed:
                case ServerOperationStatus.Error:
                case ServerOperationStatus.Canceled:
                case ServerOperationStatus.CancellationRequested:
                case ServerOperationStatus.WaitingInQueue:
                    return progressBar;
                // For the two detection states, the second bound value is appended directly after
                // the status text with no separator; for example, data "12/40" gives the running
                // text immediately followed by "12/40".
                case ServerOperationStatus.Detection:
                case ServerOperationStatus.DetectionWithFilter:
                    return $"{progressBar}{data}";
            }

            throw new ArgumentException($"ServerOperationStatus {status} is not supported.");
        }

        public static string Convert(ServerOperationStatus state)
        {
            // Both detection states share one resource string; any status not listed here throws
            // ArgumentException.
            switch (state)
            {
                case ServerOperationStatus.Stopped:
                    return Resources.DetectionStateStopped;
                case ServerOperationStatus.WaitingInQueue:
                    return Resources.ServerOperationStatusQueued;
                case ServerOperationStatus.ReadingData:
                    return Resources.DetectionStateReadingData;
                case ServerOperationStatus.BuildingSolids:
                    return Resources.DetectionStateBuildingSolids;
                case ServerOperationStatus.Detection:
                case ServerOperationStatus.DetectionWithFilter:
                    return Resources.BimModelCheckerRunning;
                case ServerOperationStatus.SavingGeometry:
                    return Resources.DetectionStateSavingResults;
                case ServerOperationStatus.Completed:
                    return Resources.DetectionStateCompleted;
                case ServerOperationStatus.Error:
                    return Resources.DetectionStateError;
                case ServerOperationStatus.Canceled:
                    return Resources.ServerOperationStatusCanceled;
                case ServerOperationStatus.CancellationRequested:
                    return Resources.ServerOperationStatusCancellationRequested;
            }

            throw new ArgumentException($"ServerOperationStatus {state} is not supported.");
        }

        /// <summary>
        /// Only one-way bindings can use this converter.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
