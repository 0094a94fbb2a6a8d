using System;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls.TagsManager
{
    /// <summary>
    /// A tag of a task as it is stored: its text. A tag whose text is a Guid names a project (the
    /// project the task's attachments lie in) and is shown by that project's title.
    /// </summary>
    public class TagItem : PropertyChangedBase
    {
        public TagItem(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public bool IsGuidTag => Guid.TryParse(Value, out _);

        public virtual string Title => Value;

        public override string ToString()
        {
            return Title;
        }
    }
}
