using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Values shared by the client and the server message stores.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Message types a person reads as content of a chat (and that may carry attachments):
        /// text messages, replies, files, locations and encrypted messages. Service records such as
        /// read marks, edits and reactions are not among them.
        /// </summary>
        public static readonly IReadOnlyList<MessageType> ReadableMessageTypes = new[]
        {
            MessageType.TextMessage,
            MessageType.MessageAnswer,
            MessageType.File,
            MessageType.Location,
            MessageType.Encrypted
        };

        /// <summary>
        /// Characters that split attribute text into words for the full-text index: white space
        /// and punctuation. Letters, digits and the underscore stay inside words.
        /// </summary>
        public static readonly char[] Separators =
        {
            ' ', '\t', '\r', '\n', '.', ',', ';', ':', '!', '?', '"', '\'', '(', ')', '[', ']', '{', '}', '<', '>', '/', '\\', '|', '-', '+', '=', '*', '&', '%', '#', '@', '~'
        };
    }
}
