/*
 * Outcome of recognizing page text: failed, recognized, or nothing to recognize.
 */
namespace Welletec.Pilot.XpsRender.TileRender
{
    public enum RecognitionResult
    {
        Failed = 0,
        Recognized = 1,
        NothingToRecognize = 2
    }
}
