/*
 * Contract for XPS content held as full, text, geometry and image memory streams, with a divide
 * step that reports completion through an event.
 */
using System;
using System.IO;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IXps
    {
        bool HasImages { get; }
        bool IsDevided { get; }
        MemoryStream Text { get; }
        MemoryStream Geometry { get; }
        MemoryStream Image { get; }
        MemoryStream Full { get; }
        void DivideProcess();
        event EventHandler DivideCompleted;
        void DisposeWithoutImage();
    }
}
