/*
 * Holds the single application-wide colour used to mark differences, persisted through
 * SettingsSerializer. Creating Instance runs the private constructor, which restores the saved
 * value. Setting Color raises PropertyChanged and ColorChanged and then saves. BindBrush ties a
 * WPF property to the colour through a one-way binding whose converter turns the ColorS into a
 * SolidColorBrush.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Render
{
    public class DiffColor : INotifyPropertyChanged, ISupportSettingsSerialization
    {
        /// <summary>
        /// An alpha of 0xFF makes the default fully opaque; FillDefaultValues hands it to the
        /// serializer.
        /// </summary>
        public static readonly ColorS DefaultColor = new ColorS(0xFF, 0xdf, 0x4e, 0x4e);
        /// <summary>
        /// Static fields initialise in textual order, so DefaultColor is already set when this
        /// constructor runs and its restore can reach FillDefaultValues.
        /// </summary>
        public static readonly DiffColor Instance = new DiffColor();
        private static readonly ColorSToSolidColorBrushConverter Converter = new ColorSToSolidColorBrushConverter();

        private ColorS _color;
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _colorChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();

        private DiffColor()
        {
            SettingsSerializer.Current.Restore(this);
        }

        [SerializableSetting]
        public ColorS Color
        {
            get { return _color; }
            set
            {
                // Null and equal values are ignored, so no events fire and nothing is saved.
                // Equality is decided by ColorS.Equals.
                if (value == null || value.Equals(_color))
                    return;
                _color = value;
                OnPropertyChanged(nameof(Color));
                _colorChangedEvent.Raise(this, EventArgs.Empty);
                // Saving happens after both notifications, so listeners see the new colour before
                // it is persisted.
                SettingsSerializer.Current.Save(this);
            }
        }

        public event EventHandler ColorChanged
        {
            add { _colorChangedEvent.Add(value); }
            remove { _colorChangedEvent.Remove(value); }
        }

        public void BindBrush(FrameworkElement element, DependencyProperty property)
        {
            // Because the binding source is this instance and the path is Color, each change
            // raised through PropertyChanged refreshes the bound property with a new brush.
            element.SetBinding(property, new Binding(nameof(Color))
            {
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = Converter
            });
        }

        #region ISupportSettingsSerialization

        public string UniqueName
        {
            get { return "DiffColor"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            defaultValuesByName[nameof(Color)] = DefaultColor;
        }

        /// <summary>
        /// Returns false for every stored value and version, and value is left untouched.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private class ColorSToSolidColorBrushConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A null colour yields a null brush, while any other type that is not ColorS
                // throws.
                if (value == null)
                    return null;
                var colorS = value as ColorS;
                if (colorS != null)
                    return new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorS.A, colorS.R, colorS.G, colorS.B));
                var type = value.GetType();
                throw new InvalidOperationException("Unsupported type [" + type.Name + "]");
            }

            /// <summary>
            /// The binding is one-way, so converting back always returns null.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
        }
    }
}
