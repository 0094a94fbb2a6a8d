/*
 * A content control that carries a caption and a list of commands alongside its content. Its look
 * comes from the default style keyed by the LayoutGroup type.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class LayoutGroup : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(LayoutGroup), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandsProperty = DependencyProperty.Register("Commands", typeof(IList), typeof(LayoutGroup), new PropertyMetadata(null));

        static LayoutGroup()
        {
            // This points WPF at the theme style keyed by LayoutGroup instead of the
            // ContentControl one, so the control has no template unless that style exists.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LayoutGroup), new FrameworkPropertyMetadata(typeof(LayoutGroup)));
        }

        public LayoutGroup()
        {
            // The list is created per instance here, because a list given as the metadata default
            // would be one object shared by every LayoutGroup.
            Commands = new List<object>();
        }

        public IList Commands
        {
            get { return (IList)GetValue(CommandsProperty); }
            set { SetValue(CommandsProperty, value); }     
        }

        public string Caption
        {
            get { return (string) GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }
    }
}
