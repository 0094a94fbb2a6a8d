/*
 * Holds one color palette for markup editing as bindable dependency properties: a caption, the
 * color choices, the current color and the command that applies a color. The constructor sets all
 * four. Colors are copied into a new ObservableCollection, so later changes to the source sequence
 * do not reach the palette, and a null sequence makes the collection constructor throw.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Annotations.Sticker.Palette
{
    public class MarkupPalette : DependencyObject
    {
        /// <summary>
        /// Registered as dependency properties so that XAML bindings and change notification work
        /// on this plain DependencyObject.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(MarkupPalette), new PropertyMetadata(null));
        public static readonly DependencyProperty ColorsProperty = DependencyProperty.Register("Colors", typeof(ObservableCollection<Color>), typeof(MarkupPalette), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(MarkupPalette), new PropertyMetadata(new Color()));
        public static readonly DependencyProperty SetColorCommandProperty = DependencyProperty.Register("SetColorCommand", typeof(ICommand), typeof(MarkupPalette), new PropertyMetadata(null));


        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public ObservableCollection<Color> Colors
        {
            get { return (ObservableCollection<Color>)GetValue(ColorsProperty); }
            set { SetValue(ColorsProperty, value); }
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public ICommand SetColorCommand
        {
            get { return (ICommand)GetValue(SetColorCommandProperty); }
            set { SetValue(SetColorCommandProperty, value); }
        }

        public MarkupPalette(string caption, IEnumerable<Color> colors, Color selectedColor, ICommand setColorCommand)
        {
            Caption = caption;
            // Copies the given colors into the palette's own observable collection.
            Colors = new ObservableCollection<Color>(colors);
            SelectedColor = selectedColor;
            SetColorCommand = setColorCommand;
        }
    }
}
