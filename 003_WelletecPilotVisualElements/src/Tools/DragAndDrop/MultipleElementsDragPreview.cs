namespace Welletec.Pilot.VisualElements.Tools.DragAndDrop
{
    /// <summary>
    /// The preview a drag of several elements shows: how many are dragged.
    /// </summary>
    public class MultipleElementsDragPreview
    {
        public MultipleElementsDragPreview(int count)
        {
            Count = count;
        }

        public int Count { get; }
    }
}
