/*
 * Is told that the remark with the given id was cancelled.
 */
using System;

namespace Welletec.Pilot.Camera360
{
    interface IRemarksListUpdater
    {
        void OnRemarkCancel(Guid remarkId);
    }

}
