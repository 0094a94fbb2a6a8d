/*
 * Converts user-state attribute configurations that are a bare Guid into a UserStateRootNode XML
 * element carrying that Guid as StateMachineId. It then raises the metadata version by one and
 * saves it, even when nothing was converted. Null metadata is ignored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using System.Xml.Linq;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public class s20210405
    {
        public static async Task UpdateAsync(DMetadata metadata, Func<DMetadata, Task> update)
        {
            if (metadata == null) return;
            foreach (var type in metadata.Types)
            {
                foreach (var attr in type.Attributes.Where(a => a.Type == MAttrType.UserState))
                {
                    // A configuration that does not parse as a Guid, such as one already in XML
                    // form, is left unchanged.
                    if(Guid.TryParse(attr.Configuration, out var stateMachineId))
                    {
                        var root = new XElement("UserStateRootNode");
                        root.Add(new XAttribute("StateMachineId", stateMachineId.ToString()));
                        attr.Configuration = root.ToString();
                    }
                }
            }

            metadata.Version = metadata.Version + 1;
            await update(metadata);
        }
    }
}
