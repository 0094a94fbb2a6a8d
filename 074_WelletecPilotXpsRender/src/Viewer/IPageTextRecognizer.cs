/*
 * Declares page text recognition that delivers a RecognitionResult through a callback;
 * CanRecognize can be checked beforehand.
 */
using System;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IPageTextRecognizer
    {
        bool CanRecognize { get; }
        void RecognizePage(int pageIndex, Action<RecognitionResult> done);
    }
}
