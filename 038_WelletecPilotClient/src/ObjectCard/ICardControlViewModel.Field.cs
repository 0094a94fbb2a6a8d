using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.ClientCore.ObjectCard.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore.ObjectCard.Controls
{
    /// <summary>
    /// The rest of a card field as the card, its multi-selection twins and the layout read it:
    /// the attribute and how its value may be changed.
    /// </summary>
    public partial interface ICardControlViewModel
    {
        INAttribute Attribute { get; }
        INType Type { get; }
        IReadOnlyDictionary<string, DValue> InitAttrsSource { get; }
        InheritedAttributeInfo InheritedAttributeInfo { get; }
        IObjectCardAutoFill AutoFill { get; }
        bool IsReadOnly { get; }
        bool EditMode { get; }
        bool IsDataChanged { get; }
        bool HasValidationError { get; }
        bool IsCreateLink { get; set; }
        IEnumerable<Guid> TargetIds { get; set; }
    }
}
