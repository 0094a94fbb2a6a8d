/*
 * Partial contract for a card control's value, made of a settable Value, a SetValue method and a
 * ValueChanged event.
 */
namespace Welletec.Pilot.ClientCore.ObjectCard.Controls
{
    using System;

    public partial interface ICardControlViewModel
    {
        event EventHandler<ValueChangedEventArgs> ValueChanged;

        object Value { get; set; }

        void SetValue(object value);
    }
}
