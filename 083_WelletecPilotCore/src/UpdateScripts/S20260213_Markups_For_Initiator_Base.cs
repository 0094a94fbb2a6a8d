/*
 * Update script that sets EditableForPositionsSource to the single entry "&initiator" on the
 * markups attribute of every child type of the two remarks folder types. Only types that already
 * have a markups attribute, such as those added by S20260120_Markups_Base, are changed. The
 * metadata version is raised and saved even when no attribute changed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public class S20260213_Markups_For_Initiator_Base
    {
        public static int Version => 20260213;

        public static async Task UpdateAsync(Func<Task<DMetadata>> metadataSelectFunc, Func<DMetadata, Task> metadataUpdateFunc)
        {
            var meta = await metadataSelectFunc();
            if (meta is null)
                return;

            UpdateMarkupsAttribute(meta, "doc_remarksFolder");
            UpdateMarkupsAttribute(meta, "bim_modelRemarksFolder");

            meta.Version++;
            await metadataUpdateFunc(meta);
        }

        private static void UpdateMarkupsAttribute(DMetadata meta, string annotationsFolderName)
        {
            var remarksFolder = meta.Types.FirstOrDefault(t => t.Name == annotationsFolderName);
            if (remarksFolder is null)
                return;

            // Child types are selected from the folder type's Children ids, the same selection
            // S20260120_Markups_Base uses.
            var types = meta.Types.Where(t => remarksFolder.Children.Contains(t.Id));
            foreach (var type in types)
            {
                var markupsAttr = type.Attributes.FirstOrDefault(a => a.Name == "markups");
                if (markupsAttr is null)
                    continue;

                var initiatorEditableForPosition = "&initiator";
                // A new one-entry array replaces whatever list was there before, rather than
                // adding to it.
                markupsAttr.EditableForPositionsSource = new[] { initiatorEditableForPosition };
            }
        }
    }
}
