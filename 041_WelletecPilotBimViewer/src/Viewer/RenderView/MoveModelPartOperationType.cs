/*
 * Lists the three states of a model-part move operation.
 */
namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{

    public enum MoveModelPartOperationType
    {
        /// <summary>
        /// Default value, zero.
        /// </summary>
        None,
        SpecifyModelPart,
        SpecifyPoint
    }
}
