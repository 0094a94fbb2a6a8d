/*
 * Populates a toolbar for the batch document list, where each item is an identified button or
 * toggle bound to one of the view model's commands and given an icon from the shared icon set.
 * Items appear in the order they are added, and the three separators split them into four groups.
 * The toggle items copy the model's current enabled flags as their initial checked state while the
 * toolbar is being built.
 */
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    internal class BatchPrintToolbarFiller : IBatchPrintToolbarFiller
    {
        /// <summary>
        /// Entry point of the filler interface; all the work is done in BuildToolbar with the same
        /// builder and model.
        /// </summary>
        public void Fill(IToolbarBuilder builder, BatchDocumentListViewModel model)
        {
           BuildToolbar(builder, model);
        }

        private void BuildToolbar(IToolbarBuilder builder, BatchDocumentListViewModel model)
        {
            builder
                .AddButtonItem("addFiles")
                    .WithIcon(Icons.Instance.PlusIcon)
                    .WithCommand(model.AddFilesCommand);

            builder
                .AddButtonItem("applyPrintingRules")
                    .WithIcon(Icons.Instance.ApplyRulesIcon)
                    .WithCommand(model.ApplyPrintingRulesCommand);

            builder.AddSeparator();

            builder
                .AddButtonItem("copyBatchTask")
                .WithIcon(Icons.Instance.CloneIcon)
                .WithCommand(model.CloneCommand);

            builder
                .AddButtonItem("resetStatus")
                .WithIcon(Icons.Instance.RefreshIcon)
                .WithCommand(model.ResetStatusCommand);

            builder
                .AddButtonItem("removeDoc")
                    .WithIcon(Icons.Instance.MinusIcon)
                    .WithCommand(model.RemoveCommand);

            builder.AddSeparator();

            // The checked state is read from IsMicromarksEnabled only once, at build time; the
            // settings button that follows stays in the same group as this toggle.
            builder.AddToggleItem("micromarks")
                    .WithIsChecked(model.IsMicromarksEnabled)
                    .WithIcon(Icons.Instance.Micromarks)
                    .WithCommand(model.MicromarksCommand);
            builder
                .AddButtonItem("micromarksSettings")
                    .WithIcon(Icons.Instance.NumerationSettingsIcon)
                    .WithCommand(model.MicromarksSettingsCommand);

            builder.AddSeparator();

            builder.AddToggleItem("autoShowingPreviewCommand")
                    .WithIsChecked(model.IsAutoShowingPreviewEnabled)
                    .WithIcon(Icons.Instance.AutoShowingPreviewIcon)
                    .WithCommand(model.AutoShowingPreviewCommand);
        }
    }
}
