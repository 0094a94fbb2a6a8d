namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// Represents a layer inside the current document.
    /// </summary>
    public class DocumentLayer
    {
        /// <summary>
        /// Initialized an instance of <see cref="DocumentLayer"/>.
        /// </summary>
        public DocumentLayer(int index, string name, int depth, DocumentLayerKind kind, bool isVisible, bool isLocked)
        {
            Index = index;
            Name = name;
            Depth = depth;
            Kind = kind;
            IsVisible = isVisible;
            IsLocked = isLocked;
        }

        /// <summary>
        /// 0-based index of this layer.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Displayed name of this layer.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Distance to the document root/parent layer.
        /// </summary>
        public int Depth { get; }

        /// <summary>
        /// Kind of the layer.
        /// </summary>
        public DocumentLayerKind Kind { get; }

        /// <summary>
        /// Specifies whether the layer is visible.
        /// </summary>
        public bool IsVisible { get; }

        /// <summary>
        /// Specifies whether the layer is locked and thus cannot be toggled via <see cref="IsVisible"/>.
        /// </summary>
        public bool IsLocked { get; }
    }
}
