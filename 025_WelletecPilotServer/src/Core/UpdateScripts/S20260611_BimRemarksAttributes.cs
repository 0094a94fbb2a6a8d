/*
 * Adds an integer loaded-parts attribute to every type listed as a child of the BIM model remarks
 * folder type. UpdateAsync returns without writing when the metadata is null. Otherwise it runs
 * UpdateAnnotations, then raises the version and writes, even when no remarks folder was found.
 */
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.UpdateScripts
{
    public static class S20260611_BimRemarksAttributes
    {
        public const string BIM_REMARK_LOADED_STATES = "saveLoadedStates";
        private const string BIM_REMARKS_FOLDER = "bim_modelRemarksFolder";

        public static int Version => 20260611;

        public static async Task UpdateAsync(
            Func<Task<DMetadata>> metadataSelectFunc,
            Func<DMetadata, Task> metadataUpdateFunc)
        {
            var meta = await metadataSelectFunc();
            if (meta == null)
                return;
            var helper = new CyrillicHelper(meta);

            UpdateAnnotations(meta, BIM_REMARKS_FOLDER, helper);

            meta.Version++;
            await metadataUpdateFunc(meta);
        }

        private static void UpdateAnnotations(DMetadata meta, string folderName, CyrillicHelper helper)
        {
            var remarksFolder = meta.Types.FirstOrDefault(t => t.Name == folderName);
            if (remarksFolder == null)
                return;

            // Children holds type ids, so the remarks types are the metadata types whose Id
            // appears there. The query is lazy and is evaluated by the loop below.
            var remarksTypes = meta.Types.Where(t => remarksFolder.Children.Contains(t.Id));

            foreach (var type in remarksTypes)
            {
                // Types that already have the attribute are skipped, so reruns add it only once.
                // The new attribute sorts after the current count: a type with 3 attributes gives
                // it order 4.
                if (!type.Attributes.Any(a => a.Name == BIM_REMARK_LOADED_STATES))
                {
                    var attribute = new MAttribute
                    {
                        IsService = false,
                        Name = BIM_REMARK_LOADED_STATES,
                        Title = helper.IsCyrillic ? "Загруженные части модели" : "Loaded model parts",
                        Type = MAttrType.Integer,
                        UniquenessType = AttributeUniquenessType.NotUnique,
                        IgnoreIndex = true,
                        DisplaySortOrder = type.Attributes.Count + 1
                    };
                    type.Attributes.Add(attribute);
                }
            }
        }
    }
}
