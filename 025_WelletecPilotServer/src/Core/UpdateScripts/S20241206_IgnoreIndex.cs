/*
 * Sets IgnoreIndex to true on chosen attributes of existing metadata types. It covers annotation
 * on the remark and issue types, placement on each type listed as a child of the model-remarks
 * folder, and processing hashes and geo data on the model part types. It also covers camera, clip
 * and image data on view points. Types are found by name among non-deleted types and attributes by
 * name, and anything missing is skipped. The helpers are public and are reused by a later script.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.UpdateScripts
{
    public static class S20241206_IgnoreIndex
    {
        public const string BIM_OBJECT_ATTRIBUTE_PLACEMENT = "placement";

        public const string BIM_OBJECT_ATTRIBUTE_IFC_MD5 = "last_processed_ifc_md5";
        public const string BIM_OBJECT_ATTRIBUTE_MD5 = "last_processed_md5";
        public const string BIM_OBJECT_ATTRIBUTE_GEO_DATA = "geoData";
        
        public const string BIM_VIEW_POINT_ATTRIBUTE_CAMERA_POSITION = "cameraPosition";
        public const string BIM_VIEW_POINT_ATTRIBUTE_CLIP_PLANES = "clipPlanes";
        public const string BIM_VIEW_POINT_ATTRIBUTE_CLIP_BOXES = "clipBoxes";
        public const string BIM_VIEW_POINT_ATTRIBUTE_IMAGE = "image";
        
        public const string BIM_MODEL_REMARKS_FOLDER = "bim_modelRemarksFolder";
        public const string BIM_MODEL_PART = "bim_modelPart";
        public const string BIM_MODEL_PART_OTHER_3D_MODEL = "bim_modelPart_other3Dmodel";
        public const string BIM_MODEL_PART_CLOUD_POINTS = "bim_modelPart_pointCloud";
        public const string BIM_VIEW_POINT = "bim_viewPoint";

         /// <summary>
         /// Lazily yields the three model part type names in a fixed order, and each enumeration
         /// starts again from the first.
         /// </summary>
         public static IEnumerable<string> AllModelParts()
        {
            yield return BIM_MODEL_PART;
            yield return BIM_MODEL_PART_OTHER_3D_MODEL;
            yield return BIM_MODEL_PART_CLOUD_POINTS;
        }

        /// <summary>
        /// The literal is parsed again on every access, because the property has no backing field.
        /// </summary>
        public static Guid SettingsObjectId => Guid.Parse("45E06BFC-C1C2-44AD-A89C-00B82E9EFC92");

        public static int Version => 20241206;

        /// <summary>
        /// There is no early return, so each run increments metaData.Version and calls the updater
        /// even when every flag was already set.
        /// </summary>
        public static async Task UpdateAsync(Func<Task<DMetadata>> metadataSelector, Func<DMetadata, Task> metadataUpdater)
        {
            var metaData = await metadataSelector() ?? throw new Exception("Failed to read metadata.");

            SetIgnore(metaData, "doc_remark", "annotation");
            SetIgnore(metaData, "doc_issue", "annotation");

            UpdateRemarksTypes(metaData);

            foreach (var modelPart in AllModelParts())
            {
                SetIgnore(metaData, modelPart, BIM_OBJECT_ATTRIBUTE_IFC_MD5);
                SetIgnore(metaData, modelPart, BIM_OBJECT_ATTRIBUTE_MD5);
                SetIgnore(metaData, modelPart, BIM_OBJECT_ATTRIBUTE_GEO_DATA);
            }

            SetIgnore(metaData, BIM_VIEW_POINT, BIM_VIEW_POINT_ATTRIBUTE_CAMERA_POSITION);
            SetIgnore(metaData, BIM_VIEW_POINT, BIM_VIEW_POINT_ATTRIBUTE_CLIP_BOXES);
            SetIgnore(metaData, BIM_VIEW_POINT, BIM_VIEW_POINT_ATTRIBUTE_CLIP_PLANES);
            SetIgnore(metaData, BIM_VIEW_POINT, BIM_VIEW_POINT_ATTRIBUTE_IMAGE);

            metaData.Version++;
            await metadataUpdater(metaData);
        }

        /// <summary>
        /// Takes the first non-deleted type with the given name; an unknown or deleted type name
        /// leaves the metadata unchanged.
        /// </summary>
        public static void SetIgnore(DMetadata metaData, string typeName, string attrName)
        {
            var type = metaData.Types.FirstOrDefault(x => x.Name == typeName && !x.IsDeleted);
            if (type != null)
                SetIgnore(attrName, type);
        }

        /// <summary>
        /// Only the first attribute with the name is flagged, and a missing attribute is ignored
        /// without error.
        /// </summary>
        private static void SetIgnore(string attrName, MType type)
        {
            var attribute = type.Attributes.FirstOrDefault(x => x.Name == attrName);
            if (attribute != null)
                attribute.IgnoreIndex = true;
        }

        public static void UpdateRemarksTypes(DMetadata metadata)
        {
            // The folder type must be live; its Children holds type ids, and each id is resolved
            // below against all types.
            var folderType = metadata.Types.FirstOrDefault(t => t.Name == BIM_MODEL_REMARKS_FOLDER && t.IsDeleted == false);
            if (folderType == null)
                return;

            foreach (var folderTypeChild in folderType.Children)
            {
                // Unlike the name lookups, this lookup does not filter out deleted types, so a
                // deleted child type still gets its placement flag set.
                var mType = metadata.Types.FirstOrDefault(t => t.Id == folderTypeChild);
                if (mType == null)
                    continue;

                SetIgnore(BIM_OBJECT_ATTRIBUTE_PLACEMENT, mType);
            }
        }
    }
}
