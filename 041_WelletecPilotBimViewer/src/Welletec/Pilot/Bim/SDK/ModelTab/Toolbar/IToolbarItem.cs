namespace Welletec.Pilot.Bim.SDK.ModelTab.Toolbar
{
    /// <summary>
    /// An item of the model tab's toolbar that an add-on can reach, known by its id.
    /// </summary>
    public interface IToolbarItem
    {
        string Id { get; }
    }

    /// <summary>
    /// A separator line between toolbar items.
    /// </summary>
    public interface IToolbarSeparator : IToolbarItem
    {
    }

    /// <summary>
    /// A toolbar item that runs something: its title, icon (SVG bytes), tooltip and whether it
    /// is enabled and shows its title.
    /// </summary>
    public interface IToolbarCommandItem : IToolbarItem
    {
        string Title { get; set; }

        byte[] Icon { set; }

        bool IsEnabled { get; set; }

        bool IsTitleVisible { get; set; }

        string Tooltip { get; set; }
    }

    /// <summary>
    /// A button; OnClick sets what a click runs.
    /// </summary>
    public interface IToolbarButtonItem : IToolbarCommandItem
    {
        System.Action OnClick { set; }
    }

    /// <summary>
    /// A toggle button; OnClick is told the new checked state.
    /// </summary>
    public interface IToolbarToggleItem : IToolbarCommandItem
    {
        bool IsChecked { get; set; }

        System.Action<bool> OnClick { set; }
    }

    /// <summary>
    /// Items an add-on can add to, list and remove from a toolbar or a drop-down menu, by
    /// position.
    /// </summary>
    public interface IToolbarItemsContainer
    {
        System.Collections.Generic.IEnumerable<IToolbarItem> GetItems();

        void AddSeparator(int index);

        IToolbarButtonItem AddToolbarButtonItem(int index);

        IToolbarToggleItem AddToolbarToggleItem(int index);

        IToolbarMenuItem AddToolbarMenuItem(int index);

        void RemoveToolbarItem(int index);
    }

    /// <summary>
    /// A button with a drop-down menu of items.
    /// </summary>
    public interface IToolbarMenuItem : IToolbarButtonItem, IToolbarItemsContainer
    {
    }

    /// <summary>
    /// The model tab's toolbar as an add-on sees it.
    /// </summary>
    public interface IToolbarManager : IToolbarItemsContainer
    {
    }
}
