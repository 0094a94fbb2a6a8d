/*
 * Saves the rotation for the document described by a DocumentContext.
 */
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.External
{
    public interface IRotationSaver
    {
        void SaveRotation(DocumentContext  context);
    }
}
