// Stand-in for the native renderer's move modes of a model part (RendererCLI), as 041's render controller reads them.
namespace RendererCLI
{
    public static class MoveModelPart
    {
        /// <summary>
        /// Same numbers as the viewer's MoveModelPartType: none 0, the manipulator (gizmo) 4.
        /// </summary>
        public enum MoveModelPartType
        {
            MODEL_PART_NONE = 0,
            MODEL_PART_MANIPULATOR = 4
        }
    }
}
