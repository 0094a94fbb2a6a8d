/*
 * A playback-speed option button that shows itself only when its Speed equals the current
 * attachment's PlaybackSpeed, or when its parent list is expanded. A companion multi-value
 * converter reports whether two values are equal as integers. Visibility is recomputed on
 * DataContext, Speed and IsParentExpanded changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems.ExternalFiles;

namespace Welletec.Pilot.Client.Controls
{
    class PlaybackSpeedIsSelectedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both values go through Convert.ToInt32, so null becomes 0 and 1.5 rounds to 2,
            // making 1.5 and 2 compare equal.
            var value = System.Convert.ToInt32(values[0]);
            var current = System.Convert.ToInt32(values[1]);

            return value == current;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public partial class PlaybackSpeedButton
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(
                "Icon",
                typeof(System.Windows.Media.DrawingImage),
                typeof(PlaybackSpeedButton)
            );

        public static readonly DependencyProperty SpeedProperty =
            DependencyProperty.Register(
                "Speed",
                typeof(int),
                typeof(PlaybackSpeedButton),
                new PropertyMetadata(0, (o, args) => UpdateVisibility(o, false))
            );

        public static readonly DependencyProperty IsParentExpandedProperty =
            DependencyProperty.Register(
                "IsParentExpanded",
                typeof(bool),
                typeof(PlaybackSpeedButton),
                new PropertyMetadata(false, (o, args) => UpdateVisibility(o, (bool)args.NewValue))
            );

        public PlaybackSpeedButton()
        {
            InitializeComponent();

            // Uses the new DataContext from the event args and only the selection test, not
            // IsParentExpanded.
            DataContextChanged += (sender, args) => Visibility = IsSelected(args.NewValue) ? Visibility.Visible : Visibility.Collapsed;
        }

        public System.Windows.Media.DrawingImage Icon
        {
            get => (System.Windows.Media.DrawingImage)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public int Speed
        {
            get => System.Convert.ToInt32(GetValue(SpeedProperty));
            set => SetValue(SpeedProperty, value);
        }

        public bool IsParentExpanded
        {
            get => (bool)GetValue(IsParentExpandedProperty);
            set => SetValue(IsParentExpandedProperty, value);
        }

        private bool IsSelected(object dataContext = null)
        {
            // A DataContext that is not a playable attachment gives null, which never equals an
            // int, so the button counts as unselected.
            var playbackSpeed = (dataContext ?? DataContext) is ExternalFilePlayableAttachmentBase model ? (int?)model.PlaybackSpeed : null;
            var target = Speed;

            return playbackSpeed == target;
        }

        static void UpdateVisibility(DependencyObject target, bool isParentExpanded)
        {
            var item = (PlaybackSpeedButton)target;
            // An expanded parent shows every button; a collapsed one shows only the selected
            // speed.
            if (isParentExpanded)
                item.Visibility = Visibility.Visible;
            else
                item.Visibility = item.IsSelected() ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
