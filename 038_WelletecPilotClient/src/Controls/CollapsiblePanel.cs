/*
 * A templated control with two content slots, LeftContent and RightContent, registered as
 * dependency properties and routed into its template. The static constructor registers both
 * properties and sets the default style key to this type, so the theme style keyed by
 * CollapsiblePanel supplies the template. When the template is applied, OnApplyTemplate finds the
 * root grid and binds each named content presenter it finds to the matching property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// Represents a control with two column panels.
    /// </summary>
    [TemplatePart(Name = "PART_LayoutRoot", Type = typeof(Grid))]
    public class CollapsiblePanel : Control
    {
        #region Constructors
        /// <summary>
        /// Static constructor for CollapsiblePanel to intialize DependencyProperties.
        /// </summary>
        static CollapsiblePanel()
        {
            // Both properties default to null and have no change callbacks; their values reach the
            // screen only through the bindings made in OnApplyTemplate.
            RightContentProperty = DependencyProperty.Register("RightContent",
                                                               typeof(object),
                                                               typeof(CollapsiblePanel),
                                                               new FrameworkPropertyMetadata(null));

            LeftContentProperty = DependencyProperty.Register("LeftContent",
                                                               typeof(object),
                                                               typeof(CollapsiblePanel),
                                                               new FrameworkPropertyMetadata(null));

            // Makes WPF look up the style keyed by this type in the theme resources instead of
            // inheriting the base control's style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CollapsiblePanel),
                                                                      new FrameworkPropertyMetadata(typeof(CollapsiblePanel)));
        }
        #endregion Constructors

        #region Public Properties
       
        #region RightContent

        /// <summary>
        /// DependencyProperty for RightContent.
        /// </summary>
        public static readonly DependencyProperty RightContentProperty;

        /// <summary>
        /// Gets or sets RightContent. This is a DependencyProperty.
        /// </summary>
        public object RightContent
        {
            get { return GetValue(RightContentProperty); }
            set { SetValue(RightContentProperty, value); }
        }

        #endregion RightContent

        #region LeftContent
        /// <summary>
        /// DependencyProperty for LeftContent.
        /// </summary>
        public static readonly DependencyProperty LeftContentProperty;

        /// <summary>
        /// Gets or sets LeftContent. This is a DependencyProperty.
        /// </summary>
        public object LeftContent
        {
            get { return GetValue(LeftContentProperty); }
            set { SetValue(LeftContentProperty, value); }
        }

        #endregion LeftContent

        #endregion Public Properties
        
        #region Protected Properties

        /// <summary>
        /// LayoutRoot is the root grid for the control template.
        /// </summary>
        public Grid LayoutRoot { get; private set; }
        #endregion Protected Properties

        #region Overridden Methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A missing part yields null here; an element of another type makes the cast throw.
            LayoutRoot = (Grid)Template.FindName("PART_LayoutRoot", this);
            
            // Presenters are looked up by name and bound only if present, so a template may leave
            // out either side.
            var leftContentPresenter = GetTemplateChild("leftContentPresenter") as ContentPresenter;
            if (leftContentPresenter != null)
            {
                // Source = this ties the presenter to this control's property no matter what the
                // presenter's DataContext is.
                leftContentPresenter.SetBinding(ContentPresenter.ContentProperty, new Binding("LeftContent") { Source = this });
            }

            var rightContentPresenter = GetTemplateChild("rightContentPresenter") as ContentPresenter;
            if (rightContentPresenter != null)
            {
                rightContentPresenter.SetBinding(ContentPresenter.ContentProperty, new Binding("RightContent") { Source = this });
            }
        }
        #endregion Overridden Methods
    }
}
