/*
 * Chooses the WPF editor template for a card attribute from its type, and for strings and dates
 * also from the parsed attribute configuration. Every template comes from the shared
 * CardEditorTemplates instance. A null item yields no template, and attribute types or
 * configuration values without a matching case throw an exception instead of falling back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;

namespace Welletec.Pilot.Client.ObjectCard
{
    internal class CardEditorTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var viewModel = (CardControlViewModel)item;
            if (viewModel == null)
                return null;

            switch (viewModel.Attribute.Type)
            {
                case MAttrType.String:
                    // A non-empty configuration marks a string as a reference book. If parsing
                    // gives no reference-book section, the plain string editor is still used.
                    var isReferenceBook = !string.IsNullOrEmpty(viewModel.Attribute.Configuration);
                    if (isReferenceBook)
                    {
                        var referenceBookConfiguration = viewModel.Attribute.ParsedConfiguration().ReferenceBookConfiguration;
                        if (referenceBookConfiguration == null)
                            return CardEditorTemplates.Instance.StringEditTemplate;

                        switch (referenceBookConfiguration.EditorType)
                        {
                            case ReferenceBookAttributeEditorType.ComboBox:
                                // Combo boxes differ by what they list; a kind outside these four
                                // cases throws.
                                switch (referenceBookConfiguration.Kind)
                                {
                                    case ReferenceBookConfigurationKind.Enum:
                                        return CardEditorTemplates.Instance.ReferenceBookComboBoxEnumEditTemplate;
                                    case ReferenceBookConfigurationKind.Object:
                                        return CardEditorTemplates.Instance.ReferenceBookComboBoxEditTemplate;
                                    case ReferenceBookConfigurationKind.OrgUnit:
                                        return CardEditorTemplates.Instance.ReferenceBookComboBoxOrgUnitEditTemplate;
                                    case ReferenceBookConfigurationKind.Type:
                                        return CardEditorTemplates.Instance.ReferenceBookComboBoxTypeEditTemplate;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            case ReferenceBookAttributeEditorType.Dialog:
                                return CardEditorTemplates.Instance.ReferenceBookDialogEditTemplate;
                        }

                        // Reached for an editor type other than ComboBox or Dialog; the message
                        // names the unmatched value.
                        throw new NotSupportedException($"{nameof(ReferenceBookAttributeEditorType)}.{referenceBookConfiguration.EditorType}");
                    }
                    return CardEditorTemplates.Instance.StringEditTemplate;
                case MAttrType.Int64:
                    return CardEditorTemplates.Instance.LongEditTemplate;
                case MAttrType.Double:
                    return CardEditorTemplates.Instance.DoubleEditTemplate;
                case MAttrType.DateTime:
                    // The extended editor is used only when the control is editable, a
                    // configuration exists and that configuration turns the extended editor on.
                    // Read-only dates always get the plain editor.
                    if (!viewModel.IsReadOnly 
                        && !string.IsNullOrEmpty(viewModel.Attribute.Configuration) 
                        && viewModel.Attribute.ParsedConfiguration().DateTimeAttributeConfiguration.UseExtendedDateTimeEditor)
                        return CardEditorTemplates.Instance.ExtendedDateEditTemplate;

                    return CardEditorTemplates.Instance.DateEditTemplate;
                case MAttrType.Decimal:
                    return CardEditorTemplates.Instance.DecimalEditTemplate;
                case MAttrType.Numerator:
                    {
                        // A string value that begins with the deferred marker has no assigned
                        // number yet, so it is previewed even in edit mode. For example, EditMode
                        // true with a non-deferred value gives the assigned template, while
                        // EditMode false always gives the preview.
                        var deferred = viewModel.Value is string && ((string)viewModel.Value).StartsWith(NumeratorDescription.Deferred);
                        return viewModel.EditMode && !deferred ?
                            CardEditorTemplates.Instance.AssignedNumeratorTemplate :
                            CardEditorTemplates.Instance.PreviewNumeratorTemplate;
                    }
                case MAttrType.UserState:
                    return CardEditorTemplates.Instance.UserStateEditTemplate;
                case MAttrType.OrgUnit:
                    return CardEditorTemplates.Instance.OrgUnitEditTemplate;
            }

            // Attribute types without a case above end up here.
            throw new NotSupportedException();
        }
    }
}
