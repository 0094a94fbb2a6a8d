/*
 * Lists the edit states an access record can be in: unchanged, new, modified or deleted.
 */
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.SharingSettings
{
    public enum AccessRecordModificationKind
    {
        None,
        New,
        Modified,
        Deleted,
    }
}
