using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore.ObjectCard.Controls
{
    /// <summary>
    /// One field of an object card as the card, its multi-selection twins and the layout see it:
    /// the attribute, its value and how it may be changed.
    /// </summary>
    public interface ICardControlViewModel
    {
        event EventHandler<ValueChangedEventArgs> ValueChanged;

        INAttribute Attribute { get; }
        INType Type { get; }
        IReadOnlyDictionary<string, DValue> InitAttrsSource { get; }
        InheritedAttributeInfo InheritedAttributeInfo { get; }
        IObjectCardAutoFill AutoFill { get; }
        object Value { get; set; }
        bool IsReadOnly { get; }
        bool EditMode { get; }
        bool IsDataChanged { get; }
        bool HasValidationError { get; }
        bool IsCreateLink { get; set; }
        IEnumerable<Guid> TargetIds { get; set; }

        void SetValue(object value);
    }
}
