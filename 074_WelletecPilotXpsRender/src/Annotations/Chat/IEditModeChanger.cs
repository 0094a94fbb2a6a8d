/*
 * Defines a single-method contract taking an edit-mode flag and a message timestamp.
 */
using System;

namespace Welletec.Pilot.XpsRender.Annotations.Chat
{
    public interface IEditModeChanger
    {
        void SetEditMode(bool isEditMode, DateTime messageTime);
    }
}
