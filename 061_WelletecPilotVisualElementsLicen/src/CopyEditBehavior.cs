/*
 * Computes a spin-edit value by applying the step function to Workplaces of the bound
 * ProductDisplayParam and writes it as invariant-culture text.
 */
using System;

using System.Globalization;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.SpinEdit;


namespace Welletec.Pilot.VisualElementsLicense {
    class CopyEditBehavior : LongEditBehavior {
        protected override void UpdateValue(ButtonEdit buttonEdit, Func<long,long> func)
        {
            long num= 0;
            var param = buttonEdit.DataContext as ProductDisplayParam;
            if (param != null)
            {
                var workplaces = param.Workplaces;
                num = func(workplaces);
            }
            // If DataContext is not a ProductDisplayParam, num stays 0 and the text becomes "0". A
            // negative result, such as -1, leaves the text unchanged.
            if(num >= 0)
            {
                buttonEdit.Text = num.ToString(CultureInfo.InvariantCulture);
            }
            
        }
    }
}
