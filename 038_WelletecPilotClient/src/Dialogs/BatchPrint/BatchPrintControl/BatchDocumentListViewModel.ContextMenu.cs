/*
 * Builds the list's context menu from the view model's commands and, for the selected document, a
 * submenu of its print rules whose checked entry mirrors the active rule; picking an entry hands
 * that rule to SelectPrintRuleForDocument.
 */
using System;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Printer;
using System.Linq;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    partial class BatchDocumentListViewModel
    {
        /// <summary>
        /// Добавляет пункты контекстного меню для списка документов.
        /// </summary>
        /// <param name="builder">Построитель контекстного меню</param>
        public void BuildContextMenu(ContextMenuBuilder builder)
        {
            // The menu is rebuilt from scratch on every call, so entries and check marks follow
            // the current selection.
            builder.Clear();
            builder.AddItem("miClone").WithCommand(CloneCommand);
            builder.AddItem("miClone").WithCommand(ResetStatusCommand);
            builder.AddItem("miClone").WithCommand(ShowLocationCommand);
            // The rule submenu is always added but stays disabled while nothing is selected or the
            // selected document has no rules.
            var subMenu = builder.AddItem("miClone").WithHeader(Resources.PrintRuleForDocument)
                .WithIsEnabled(SelectedDocument != null && SelectedDocument.PrintUserControlModel.PrintRules.Any())
                .CreateSubMenu(null);
            if (SelectedDocument != null)
            {
                // The first entry stands for no rule: it is checked while ActivePrintRule is null
                // and passes null as the command parameter.
                subMenu.AddCheckableItem("miNullRule")
                    .WithIsChecked(SelectedDocument.PrintUserControlModel.ActivePrintRule == null)
                    .WithCommand(SelectPrintRuleForDocumentCommand)
                    .WithCommandParameter(null)
                    .WithHeader(SelectedDocument.PrintUserControlModel.NullActiveRuleText);
                var converter = new PrintRuleToStringConverter();
                for (int i = 0; i < SelectedDocument.PrintUserControlModel.PrintRules.Count; i++)
                {
                    var printRule = SelectedDocument.PrintUserControlModel.PrintRules[i];
                    // Entry names are 1-based, so the first rule in PrintRules becomes miRule1; an
                    // entry is checked when its rule equals the active one.
                    subMenu.AddCheckableItem(string.Format("miRule{0}", i + 1))
                        .WithIsChecked(SelectedDocument.PrintUserControlModel.ActivePrintRule == printRule)
                        .WithCommand(SelectPrintRuleForDocumentCommand)
                        .WithCommandParameter(printRule)
                        .WithHeader(converter.Convert(printRule));
                }
            }
            builder.AddSeparator();
            builder.AddItem("miClone").WithCommand(RemoveCommand);
        }

        /// <summary>
        /// Receives the command parameter from the submenu; null clears the selected document's
        /// active rule.
        /// </summary>
        private void SelectPrintRuleForDocument(FormatSettingsParams batchPrintDisplayParam)
        {
            SelectedDocument.PrintUserControlModel.ActivePrintRule = batchPrintDisplayParam;
        }
    }
}
