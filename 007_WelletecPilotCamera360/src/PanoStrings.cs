/*
 * Holds the string constants the plugin uses as system names for its object types, capture states,
 * attributes and remark kind, grouped by what they name. Callers refer to these constants instead
 * of repeating the literals.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Camera360
{
    internal class Camera360SystemTypeNames
    {
        public const string PHOTO360_ALBUM = "photo360Album";
        public const string DOC_PHOTO360_TYPE = "doc_photo360";
        public const string PHOTO36_REMARKS_FOLDER_TYPE = "photo360_remarksFolder";
    }

    /// <summary>
    /// These are four capture-state names that photo objects can carry.
    /// </summary>
    internal class Camera360SystemStateNames
    {
        public const string CAPTURE_REQUIRED_STATE_NAME = "captureRequired";
        public const string CAPTURE_UPDATE_REQUIRED_STATE_NAME = "captureUpdateRequired";
        public const string CAPTURE_COMPLETED_STATE_NAME = "captureCompleted";
        public const string CAPTURE_NOT_REQUIRED_STATE_NAME = "captureNotRequired";
    }

    internal class Camera360SystemAttributeNames
    {
        /// <summary>
        /// Attribute names are used as keys when reading or writing object attributes.
        /// </summary>
        public const string DOCUMENT_REMARK_VERSION = "annotation_version";
        public const string PHOTO_AZIMUTH = "azimuth";
        public const string PHOTO_STATE = "photo360_state";
        public const string DEVIATION_CONDITIONAL_NORTH_FROM_REAL_NORTH = "deviationOfConditionalNorthFromTrueNorth";
    }

    /// <summary>
    /// This is the remark kind used for 360-photo remarks on documents.
    /// </summary>
    internal class Camera360SystemRemarkKinds
    {
        public const string DOC_PHOTO360_REMARK_KIND = "Photo360";
    }
}
