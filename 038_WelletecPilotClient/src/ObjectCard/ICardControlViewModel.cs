namespace Welletec.Pilot.Client.ObjectCard
{
    using System;

    /// <summary>
    /// Minimal contract for one card field: a value, its setter and a change event.
    /// </summary>
    public interface ICardControlViewModel
    {
        event EventHandler<ValueChangedEventArgs> ValueChanged;

        object Value { get; }

        void SetValue(object value);
    }
}
