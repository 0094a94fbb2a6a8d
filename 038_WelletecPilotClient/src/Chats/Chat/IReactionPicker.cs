using System;

namespace Welletec.Pilot.Client.Chats.Chat
{
    /// <summary>
    ///     Контракт для открытия пикера реакций из ViewModel.
    /// </summary>
    public interface IReactionPicker
    {
        /// <summary>
        /// onPicked gets the chosen emoji.
        /// </summary>
        void PickReaction(Action<string> onPicked);
    }
}
