using System;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// A change to an object was refused. Names the object (Guid.Empty when the refusal concerns
    /// the change as a whole) and the changeset, so the client can point at the unaccepted change.
    /// </summary>
    [Serializable]
    public class ChangeObjectException : InvalidOperationException, IChangeObjectExceptionInfo
    {
        private const string OBJECT_ID = "ObjectId";
        private const string CHANGESET_IDENTITY = "ChangesetIdentity";
        private const string ERROR_KIND = "ErrorKind";
        private const string CUSTOM_MESSAGE = "CustomMessage";
        private const string CHANGES_EXTENSION_ID = "ChangesExtensionId";

        public ChangeObjectException(string message, Guid changesetIdentity)
            : this(message, Guid.Empty, changesetIdentity)
        {
        }

        public ChangeObjectException(string message, Guid objectId, Guid changesetIdentity,
            ChangeObjectErrorKind errorKind = ChangeObjectErrorKind.GeneralError, Exception innerException = null)
            : base(message, innerException)
        {
            ObjectId = objectId;
            ChangesetIdentity = changesetIdentity;
            ErrorKind = errorKind;
        }

        /// <summary>
        /// The same refusal, marked as caused by the server extension that made the change.
        /// </summary>
        public ChangeObjectException(ChangeObjectException source, Guid? changesExtensionId)
            : base(source.Message, source.InnerException)
        {
            ObjectId = source.ObjectId;
            ChangesetIdentity = source.ChangesetIdentity;
            ErrorKind = source.ErrorKind;
            CustomMessage = source.CustomMessage;
            ChangesExtensionId = changesExtensionId;
        }

        protected ChangeObjectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ObjectId = (Guid)info.GetValue(OBJECT_ID, typeof(Guid));
            ChangesetIdentity = (Guid)info.GetValue(CHANGESET_IDENTITY, typeof(Guid));
            ErrorKind = (ChangeObjectErrorKind)info.GetInt32(ERROR_KIND);
            CustomMessage = info.GetString(CUSTOM_MESSAGE);
            ChangesExtensionId = (Guid?)info.GetValue(CHANGES_EXTENSION_ID, typeof(Guid?));
        }

        public Guid ObjectId { get; }

        public Guid ChangesetIdentity { get; }

        public ChangeObjectErrorKind ErrorKind { get; }

        /// <summary>
        /// Text for the user; shown as it is for CustomChangeObjectErrorKind.
        /// </summary>
        public string CustomMessage { get; set; }

        /// <summary>
        /// The server extension whose change was refused; null for a change made by a user.
        /// </summary>
        public Guid? ChangesExtensionId { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(OBJECT_ID, ObjectId);
            info.AddValue(CHANGESET_IDENTITY, ChangesetIdentity);
            info.AddValue(ERROR_KIND, (int)ErrorKind);
            info.AddValue(CUSTOM_MESSAGE, CustomMessage);
            info.AddValue(CHANGES_EXTENSION_ID, ChangesExtensionId, typeof(Guid?));
        }
    }
}
