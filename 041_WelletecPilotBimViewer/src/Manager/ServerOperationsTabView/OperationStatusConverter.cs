/*
 * Turns a server operation's kind and status into a localized text for display. ProvideValue hands
 * back the instance, so the converter can be written inline as a markup extension. The instance
 * Convert unpacks a two-value multi-binding and calls the static Convert, which code can also call
 * directly without a binding. Collision detection and model checking use their own status wording
 * through their own converters, while every other kind shares one status-to-resource table. The
 * conversion works in one direction only.
 */
namespace Welletec.Pilot.BimViewer.Manager.ServerOperationsTabView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;
    using Welletec.Pilot.BimConverters.Core.ServerOperations;
    using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Adapters;
    using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.Adapters;
    using Resources = Welletec.Pilot.BimViewer.Properties.Resources;

    internal class OperationStatusConverter : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return ((IMultiValueConverter)this);
        }
        /// <summary>
        /// Expects the kind at index 0 and the status at index 1. Any other value in those slots,
        /// such as an unset binding value, fails the cast and throws.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var kind = (ServerOperationKind)values[0];
            var status = (ServerOperationStatus)values[1];

            return Convert(kind, status);
        }

        /// <summary>
        /// Only one-way bindings are supported, because converting back always throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Kind is checked before status: for CollisionDetection or BimModelChecking, the status
        /// goes to that kind's converter and the table below is never reached. For example, any
        /// other kind with Done returns ServerOperationStatusDone, while CollisionDetection with
        /// Done returns whatever the collision converter gives for Done.
        /// </summary>
        public static string Convert(ServerOperationKind kind, ServerOperationStatus status)
        {
            if (kind == ServerOperationKind.CollisionDetection)
            {
                return CollisionsDetectionProgressStateToStringConverter.Convert(status);
            }
            if (kind == ServerOperationKind.BimModelChecking)
            {
                return BimModelCheckeStatusConverter.Convert(status);
            }
            switch (status)
            {
                case ServerOperationStatus.BuildBody:
                    return Resources.ServerOperationStatusBuildingBodies;
                case ServerOperationStatus.BuildStructure:
                    return Resources.ServerOperationStatusBuildingStructure;
                case ServerOperationStatus.BuildTessellation:
                    return Resources.ServerOperationStatusBuildingTessellations;
                case ServerOperationStatus.Canceled:
                    return Resources.ServerOperationStatusCanceled;
                case ServerOperationStatus.Done:
                    return Resources.ServerOperationStatusDone;
                case ServerOperationStatus.Error:
                    return Resources.ServerOperationStatusError;
                case ServerOperationStatus.ReadingFile:
                    return Resources.ServerOperationStatusReadingFile;
                case ServerOperationStatus.Started:
                    return Resources.ServerOperationStatusStarted;
                case ServerOperationStatus.Upload:
                    return Resources.ServerOperationStatusUpload;
                case ServerOperationStatus.CancellationRequested:
                    return Resources.ServerOperationStatusCancellationRequested;
                case ServerOperationStatus.Downloading:
                    return Resources.ServerOperationStatusDownloading;
                case ServerOperationStatus.Converting:
                    return Resources.ServerOperationStatusConverting;
                case ServerOperationStatus.Queued:
                    return Resources.ServerOperationStatusQueued;
                case ServerOperationStatus.CloudPointCounting:
                    return Resources.ServerOperationStatusCloudPointCounting;
                case ServerOperationStatus.CloudPointDistributing:
                    return Resources.ServerOperationStatusCloudPointDistributing;
                case ServerOperationStatus.CloudPointIndexing:
                    return Resources.ServerOperationStatusCloudPointIndexing;
                case ServerOperationStatus.ModelUpdating:
                    return Resources.ServerOperationStatusModelUpdating;
                case ServerOperationStatus.PreparingForUpload:
                    return Resources.ServerOperationStatusPreparingForUpload;
                // Any status without a case here is shown as undefined instead of throwing.
                default:
                    return Resources.ServerOperationStatusUndefined;
            }
        }
    }
}
