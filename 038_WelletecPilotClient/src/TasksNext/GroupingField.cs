using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext
{
    public class GroupingField
    {
        public string Title { get; set; }

        public string Name { get; set; }

        public string LuceneName { get; set; }

        public MAttrType AttributeType { get; set; }

        public override string ToString()
        {
            return Title;
        }

        /// <summary>
        /// Equality and the hash both use Title only. Two fields with
        /// the same title but different types are equal and hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            var field = obj as GroupingField;
            return field != null && Title == field.Title;
        }

        public override int GetHashCode()
        {
            return (Title ?? string.Empty).GetHashCode();
        }
    }
}
