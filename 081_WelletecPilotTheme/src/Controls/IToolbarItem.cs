namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// An item of a toolbar stripe: found by its name, and shown enabled or not.
    /// </summary>
    public interface IToolbarItem
    {
        string Name { get; }

        bool IsEnabled { get; }
    }

    /// <summary>
    /// A toolbar button: its icon and the command it runs.
    /// </summary>
    public interface IToolbarButtonItem : IToolbarItem
    {
        System.Windows.Media.ImageSource Icon { get; }

        System.Windows.Input.ICommand Command { get; }
    }

    /// <summary>
    /// The kinds of toolbar items the stripe shows each with its own template.
    /// </summary>
    public interface IToolbarMenuButtonItem : IToolbarButtonItem
    {
    }

    public interface IToolbarSplitButtonItem : IToolbarButtonItem
    {
    }

    public interface IToolbarToggleButtonItem : IToolbarButtonItem
    {
    }

    public interface IToolbarDropdownButtonItem : IToolbarButtonItem
    {
    }

    public interface IToolbarInputItem : IToolbarItem
    {
        /// <summary>
        /// The position the field shows (such as the page shown, counted from 1).
        /// </summary>
        void SetCurrentPosition(int position);

        /// <summary>
        /// The total the field counts up to (such as the page count).
        /// </summary>
        void SetTotalCount(int totalCount);
    }

    public interface IToolbarContentItem : IToolbarItem
    {
    }

    /// <summary>
    /// The control that shows the toolbar items that did not fit into the stripe, and how its
    /// buttons show (the stripe moves items only when buttons show image and caption).
    /// </summary>
    public interface IOverflowingItemsHost
    {
        System.Collections.ObjectModel.ObservableCollection<object> OverflowingItems { get; set; }

        Welletec.Pilot.VisualElements.Controls.ToolbarButtonMode ButtonsMode { get; }
    }

    /// <summary>
    /// How an info panel presents its message.
    /// </summary>
    public enum InfoPanelKind
    {
        Info,
        Warning
    }
}
