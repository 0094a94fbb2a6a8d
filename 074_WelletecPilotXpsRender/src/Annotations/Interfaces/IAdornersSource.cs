/*
 * Adorner source with an event for added adorners, a public InvokeOnAdornerAdded method alongside
 * it, and a hook for selection changes.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK.XpsViewer;
using Welletec.Pilot.XpsRender.Adorners;

namespace Welletec.Pilot.XpsRender.Annotations.Interfaces
{
    public interface IAdornersSource
    {
        event EventHandler OnAdornerAdded;
        void InvokeOnAdornerAdded();
        void OnSelectedAdornerChanged();
    }
}
