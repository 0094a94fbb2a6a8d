/*
 * Decides whether a change can be processed and whether it touches files a processing rule refers
 * to.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process.ChangeProcessor
{
    internal interface IFileProcessingService : IDisposable
    {
        bool CanProcessChange(INChange change);
        bool IsRuleRelatedFilesChanged(INChange change, DRule fileProcessingRule);
    }
}
