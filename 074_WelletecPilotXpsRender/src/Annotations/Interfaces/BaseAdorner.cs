/*
 * Base adorner that keeps a protected handler slot for AnnotationChangedArgs events;
 * SubscribeOnCargoChanged here does nothing unless a derived adorner overrides it.
 */
using System;
using System.Windows;
using System.Windows.Documents;

namespace Welletec.Pilot.XpsRender.Annotations.Interfaces
{
    public class BaseAdorner : Adorner
    {
        protected EventHandler<Welletec.Pilot.XpsRender.Adorners.AnnotationChangedArgs> AnnotationCargoChanged { get; set; }

        public BaseAdorner(UIElement adornedElement)
            : base(adornedElement)
        { }

        public virtual void SubscribeOnCargoChanged(Action<object, Welletec.Pilot.XpsRender.Adorners.AnnotationChangedArgs> onAnnotationCargoChanged)
        { }
    }
}
