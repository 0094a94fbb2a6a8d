/*
 * Computes an edit box's new value from the reservation amount in its data context rather than
 * from the text already in the box.
 */
using System;
using System.Windows;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.VisualElements.SpinEdit;
using System.Globalization;

namespace Welletec.Pilot.MyAdmin
{
    class CopyEditBehavior : LongEditBehavior
    {
        protected override void UpdateValue(Welletec.Pilot.Theme.Controls.ButtonEdit buttonEdit, Func<long, long> func)
        {
                long amount = 0; 
                var reservationAmountInfo = (buttonEdit as FrameworkElement).DataContext as ReservationAmountInfo;
                if (reservationAmountInfo != null)
                {
                    int value = reservationAmountInfo.Amount;
                    amount = func(value);
                }

                // Only a positive result is written, so the text stays unchanged when the data
                // context is not a ReservationAmountInfo; for example, an amount of 5 with func x
                // => x - 10 gives -5 and writes nothing.
                if(amount > 0)
                    buttonEdit.Text = amount.ToString(CultureInfo.InvariantCulture);
        }
    }
}
