/*
 * Multi-value converter that reports whether a radio button's horizontal and vertical alignments
 * both equal those held by a MergeSettingsViewModel.
 */
namespace Welletec.Pilot.XpsMerger.Another
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using Welletec.Pilot.Theme.Tools;
    using Welletec.Pilot.VisualElements.Tools;
    using Welletec.Pilot.XpsMerger.ViewModels;

    internal class IsCheckedRadioButtonConverter : BaseValueConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // values[0] must be the RadioButton and values[1] the view model. A missing value,
                // a wrong type or a null view model yields false rather than an error.
                var radioButton = (RadioButton)values[0];
                var viewModel = values[1] as MergeSettingsViewModel;
                if (viewModel != null && radioButton.HorizontalAlignment.Equals(viewModel.HorizontalAlignment) && radioButton.VerticalAlignment.Equals(viewModel.VerticalAlignment))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
