using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore.ObjectCard
{
    /// <summary>
    /// An object card as the dialogs and the annotation editor hold it: the values entered, whether
    /// they changed and are valid, and read-only switching.
    /// </summary>
    public interface IObjectCard
    {
        IReadOnlyDictionary<string, ObjectCardAttributeValue> Values { get; }

        bool IsDataChanged { get; }

        bool IsCardUpdated { get; }

        bool IsValidInput { get; }

        event EventHandler IsValidInputChanged;

        void SetIsReadOnly(bool value);
    }
}
