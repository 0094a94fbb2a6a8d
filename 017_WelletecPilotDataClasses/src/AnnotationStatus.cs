/*
 * Pairs a status name with an icon string; ToString returns the name, so a status displays as its
 * StatusName.
 */
namespace Welletec.Pilot.DataClasses
{
    public class AnnotationStatus
    {
        public AnnotationStatus() { }

        public AnnotationStatus(string statusName, string iconString)
        {
            StatusName = statusName;
            IconString = iconString;
        }

        public override string ToString()
        {
            return StatusName;
        }

        public string StatusName { get; set; }

        public string IconString { get; set; }
    }
}
