/*
 * Lets a caller read an object card control's state (valid input, changed data, open child
 * dialog), get its values by name and adjust its display.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.ObjectCard
{
    public interface IObjectCardControlInteraction
    {
        event EventHandler OnObjectCardUpdated;
        bool GetIsValidInput();
        bool GetIsDataChanged();
        bool GetIsChildDialogOpen();
        IDictionary<string, ObjectCardValue> GetValues();
        void HideCreatedByInfo();
        void UseCompactScrollbar();
    }
}
