/*
 * Update script that adds a service Json "markups" attribute to every type listed as a child of
 * the doc_remarksFolder or bim_modelRemarksFolder type. Types that already have a markups
 * attribute are left alone, so a repeat run adds nothing, though the metadata version is still
 * raised and saved once. Missing metadata ends the script without saving, and a missing folder
 * type is simply skipped.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public class S20260120_Markups_Base
    {
        public static int Version => 20260120;

        public static async Task UpdateAsync(Func<Task<DMetadata>> metadataSelectFunc, Func<DMetadata, Task> metadataUpdateFunc)
        {
            var meta = await metadataSelectFunc();
            if (meta is null)
                return;

            var helper = new CyrillicHelper(meta);

            UpdateAnnotations(meta, "doc_remarksFolder", helper);
            UpdateAnnotations(meta, "bim_modelRemarksFolder", helper);

            meta.Version++;
            await metadataUpdateFunc(meta);
        }

        private static void UpdateAnnotations(DMetadata meta, string annotationsFolderName, CyrillicHelper helper)
        {
            // The folder type is found by name, and only its Children ids decide which types get
            // the attribute.
            var remarksFolder = meta.Types.FirstOrDefault(t => t.Name == annotationsFolderName);
            if (remarksFolder is null)
                return;

            var types = meta.Types.Where(t => remarksFolder.Children.Contains(t.Id));
            foreach (var type in types)
            {
                if (type.Attributes.Any(a => a.Name == "markups"))
                    continue;

                // DisplaySortOrder is the attribute count before the add plus one, so 3 existing
                // attributes give 4 and markups sorts after them.
                var markupsAttr = new MAttribute
                {
                    IsService = true,
                    Name = "markups",
                    Title = helper.IsCyrillic ? "Пометки" : "Markups",
                    Type = MAttrType.Json,
                    UniquenessType = AttributeUniquenessType.NotUnique,
                    IgnoreIndex = true,
                    DisplaySortOrder = type.Attributes.Count + 1
                };
                type.Attributes.Add(markupsAttr);
            }
        }
    }
}
