using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools.DragAndDrop
{
    /// <summary>
    /// What a drag source hands over: the data object and what the drag shows meanwhile.
    /// </summary>
    public class DragData
    {
        public DragData(IDataObject data, object preview)
        {
            Data = data;
            Preview = preview;
        }

        public IDataObject Data { get; }

        public object Preview { get; }
    }

    /// <summary>
    /// A drop target's answer before the drop: the effect it allows and the hint it shows.
    /// </summary>
    public class PreviewDragDropResult
    {
        public PreviewDragDropResult(DragDropEffects effects, string hint = null)
        {
            Effects = effects;
            Hint = hint;
        }

        public DragDropEffects Effects { get; }

        public string Hint { get; }
    }
}
