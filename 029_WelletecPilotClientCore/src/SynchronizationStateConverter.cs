/*
 * A XAML value converter, usable directly as a markup extension, that maps local-storage
 * synchronization states to SDK synchronization states. GetSynchronizationState applies the same
 * mapping to an object's current state.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore
{
    public class SynchronizationStateConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing a value of any other type throws InvalidCastException; a null value passes
            // through as null.
            SynchronizationState? lsValue = (SynchronizationState?)value;
            return lsValue == null ? null : (object)Convert(lsValue.Value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning itself lets XAML use the converter inline without declaring it as a
            // resource.
            return this;
        }

        #region Static members

        public static SDK.SynchronizationState GetSynchronizationState(IObject source)
        {
            return Convert(source.SynchronizationState);
        }

        private static SDK.SynchronizationState Convert(SynchronizationState lsValue)
        {
            // Synchronized maps to Synchronized, AwaitingForSynchronization to Waiting, and
            // SynchronizationAborted to Rejected. Any other value throws an ArgumentException that
            // names it.
            switch (lsValue)
            {
                case SynchronizationState.Synchronized:
                    return SDK.SynchronizationState.Synchronized;
                case SynchronizationState.AwaitingForSynchronization:
                    return SDK.SynchronizationState.Waiting;
                case SynchronizationState.SynchronizationAborted:
                    return SDK.SynchronizationState.Rejected;
                default:
                    throw new ArgumentException(string.Format("{0} is unknown synchronization state", lsValue));
            }
        }

        #endregion
    }
}
