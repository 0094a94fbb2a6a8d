/*
 * Append shortcuts for IToolbarBuilder. Each helper passes builder.Count as the index, so the new
 * item or separator goes at the end of the list.
 */
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.BimViewer.Properties;


namespace Welletec.Pilot.BimViewer.Controls.ToolbarItems
{
    public static class ToolbarBuilderExtensions
    {
        public static IToolbarBuilder AddSeparator(this IToolbarBuilder builder)
        {
            builder.AddSeparator(builder.Count);
            return builder;
        }

        /// <summary>
        /// Appends a button whose header is the MoreHeader resource and which starts out disabled.
        /// </summary>
        public static IToolbarButtonItemBuilder AddShowMoteButtonItem(this IToolbarBuilder builder, string name)
        {
            return builder.AddButtonItem(name, builder.Count)
                .WithHeader(Resources.MoreHeader)
                .WithIsEnabled(false);
        }

        public static IToolbarButtonItemBuilder AddButtonItem(this IToolbarBuilder builder, string name)
        {
            return builder.AddButtonItem(name, builder.Count);
        }

        public static IToolbarMenuButtonItemBuilder AddMenuItem(this IToolbarBuilder builder, string name)
        {
            return builder.AddMenuItem(name, builder.Count);
        }

        public static IToolbarToggleButtonItemBuilder AddToggleItem(this IToolbarBuilder builder, string name)
        {
            return builder.AddToggleItem(name, builder.Count);
        }

        /// <summary>
        /// This is the only index check ToolbarBuilder uses: negative values fail, and any value
        /// from zero up passes, even one beyond Count.
        /// </summary>
        public static bool IsCorrectIndex(int index)
        {
            return index >= 0;
        }
    }
}
