/*
 * Applies a spin step to the copy count from the bound print model's settings and shows the result
 * in the box's text.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.SpinEdit;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.XpsRender.Printer
{
    /// <summary>
    /// Поведение для работы textBox кол-ва копий
    /// </summary>
    internal class CopyEditBehavior : LongEditBehavior
    {
        protected override void UpdateValue(ButtonEdit buttonEdit, Func<long, long> func)
        {
            // Stays 0 when the DataContext is not a PrintUserControlModel, so the text is left
            // unchanged.
            long tmp = 0;
            var printUserControlModel = ((FrameworkElement)buttonEdit).DataContext as PrintUserControlModel;
            if (printUserControlModel != null)
            {
                var copyCount = printUserControlModel.PrintSettings.CopyCount;
                tmp = func(copyCount);
            }

            // Zero or negative results are dropped, so a step from 1 to 0 keeps the old text.
            if (tmp > 0)
            {
                ((TextBox)buttonEdit).Text = string.Format(LocalizationResources.CopiesStringFormat, tmp.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
