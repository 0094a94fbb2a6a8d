/*
 * Disposable loader with an asynchronous Process step and an annotation setter.
 */
using System;

using System.Threading.Tasks;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Camera360.Panorama
{
    interface IPanoramaRemarksLoader : IDisposable
    {
        Task Process();
        void SetAnotation(XpsAnnotation annotation);
    }
}
