using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;

namespace Welletec.Pilot.ClientCore.ObjectCard
{
    /// <summary>
    /// An object card as the dialogs and the annotation editor hold it: its field view models, the
    /// values entered, whether they changed and are valid, and read-only switching.
    /// </summary>
    public interface IObjectCard
    {
        ReadOnlyObservableCollection<ICardControlViewModel> ViewModelCollection { get; }

        string CreatedBy { get; }

        IReadOnlyDictionary<string, ObjectCardAttributeValue> Values { get; }

        bool IsDataChanged { get; }

        bool IsCardUpdated { get; }

        bool IsValidInput { get; }

        event EventHandler IsValidInputChanged;

        void SetIsReadOnly(bool value);
    }
}
