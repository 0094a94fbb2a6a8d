/*
 * Internal listener that follows a changeset through upload: it is added with its data, uploaded
 * bytes are reported by Guid identity, and it is removed by identity.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    interface IUploadProgressListener
    {
        void OnChangesetAdded(INChangesetData changeset);
        void OnUploaded(Guid identity, long bytesUploaded);
        void OnChangesetRemoved(Guid identity);
    }
}
