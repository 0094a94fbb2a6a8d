/*
 * Computes auto-fill values from a triggering object asynchronously. One call yields a single
 * attribute value as an object. The other yields an array of element book strings for a given
 * configuration.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataClasses.Configuration.ElementBook;

namespace Welletec.Pilot.ClientCore
{
    public interface IAttachmentToTaskAutoFillWorker
    {
        Task<object> ComputeAttrValueAsync(INAttribute attrToFill, Guid triggerObjectId);
        Task<string[]> ComputeElementBookValueAsync(ElementBookConfiguration configuration, AttachmentToTaskAutoFill autoFillConfiguration, Guid triggerObjectId);
    }
}
