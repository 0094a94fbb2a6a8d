/*
 * A content control for a message panel whose look comes from a themed default style keyed to the
 * InfoPanel type. It exposes the kind of message, Info by default, whether closing is allowed, off
 * by default, and a command the template can bind to for closing. The panel itself never runs
 * CloseCommand or checks CanClose. Its automation peer is an AlwaysVisibleUiElementAutomationPeer.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.Theme.Controls
{
    public class InfoPanel : ContentControl
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(
                "Kind",
                typeof(InfoPanelKind),
                typeof(InfoPanel),
                new PropertyMetadata(InfoPanelKind.Info));

        public static readonly DependencyProperty CanCloseProperty =
            DependencyProperty.Register(
                "CanClose",
                typeof(bool),
                typeof(InfoPanel),
                new PropertyMetadata(false));

        public static readonly DependencyProperty CloseCommandProperty =
            DependencyProperty.Register(
                "CloseCommand",
                typeof(ICommand),
                typeof(InfoPanel),
                new PropertyMetadata(null));

        static InfoPanel()
        {
            // Points the default style key at this type, so the theme's InfoPanel style applies
            // instead of the ContentControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoPanel), new FrameworkPropertyMetadata(typeof(InfoPanel)));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AlwaysVisibleUiElementAutomationPeer(this);
        }

        public InfoPanelKind Kind
        {
            get { return (InfoPanelKind) GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        public bool CanClose
        {
            get { return (bool) GetValue(CanCloseProperty); }
            set { SetValue(CanCloseProperty, value); }
        }

        public ICommand CloseCommand
        {
            get { return (ICommand) GetValue(CloseCommandProperty); }
            set { SetValue(CloseCommandProperty, value); }
        }
    }
}
