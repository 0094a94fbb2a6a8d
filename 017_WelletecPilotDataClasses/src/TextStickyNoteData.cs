namespace Welletec.Pilot.DataClasses
{
    using System;

    /// <summary>
    /// Data of a text sticky note annotation, stored XML-serialized in the annotation's Data like
    /// PencilData. FixedTextRange holds the note's anchor ranges joined with ";".
    /// </summary>
    [Serializable]
    public class TextStickyNoteData
    {
        public string FixedTextRange { get; set; }
    }
}
