/*
 * Holds string constants for storing annotations in an XPS package and for loading the annotation
 * tool cursors and status icons.
 */
namespace Welletec.Pilot.XpsRender.Annotations
{
    public class AnnotationConstants
    {
        /// <summary>
        /// The relationship type and the content types identify the annotations part and the fixed
        /// document sequence inside the package; ANNOTATION_FILE is the part name.
        /// </summary>
        public const string ANNOT_RELS_TYPE = @"http://schemas.microsoft.com/xps/2005/06/annotations";

        public const string ANNOT_CONTENT_TYPE = "application/vnd.ms-package.annotations+xml";

        public const string FIXED_DOCUMENT_SEQUENCE_CONTENT_TYPE = "application/vnd.ms-package.xps-fixeddocumentsequence+xml";

        public const string ANNOTATION_FILE = "/Annotations.xml";

        public const string ANNOT_NAMESPACE = "http://schemas.microsoft.com/windows/annotations/2003/11/base";

        /// <summary>
        /// Cursor names use the dotted namespace.folder.file form of embedded resource names.
        /// </summary>
        public const string NOTES_POINT_CURSOR = "Welletec.Pilot.XpsRender.Resources.notesPoint.cur";

        public const string NOTES_TEXT_CURSOR = "Welletec.Pilot.XpsRender.Resources.notesText.cur";

        public const string CALC_LENGTH_CURSOR = "Welletec.Pilot.XpsRender.Resources.calcLength.cur";

        public const string CALC_AREA_CURSOR = "Welletec.Pilot.XpsRender.Resources.calcArea.cur";

        public const string ACCEPTED_STATUS_ICON = "acceptedStatus.svg";
        public const string REJECTED_STATUS_ICON = "rejectedStatus.svg";

        public const string TEXT_STICKY_NOTE_NAME = "TextStickyNote";
    }
}
