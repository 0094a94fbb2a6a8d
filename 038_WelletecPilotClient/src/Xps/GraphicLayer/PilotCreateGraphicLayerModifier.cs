/*
 * Implements the graphic-layer modifier contract with members that do nothing: saving and deleting
 * elements have no effect, and Apply returns false for any builder.
 */
using System;
using System.Windows;
using Welletec.Pilot.XpsRender.GraphicLayer;

namespace Welletec.Pilot.Client.Xps.GraphicLayer
{
    public class PilotCreateGraphicLayerModifier : IGraphicLayerModifier
    {
        /// <summary>
        /// Subscribes empty handlers, so the event field is non-null from construction onward and
        /// can be raised without a null check.
        /// </summary>
        public PilotCreateGraphicLayerModifier()
        {
            WasChangedGraphicLayersElement += (sender, args) => { };
            if (WasChangedGraphicLayersElement != null)
            {
                WasChangedGraphicLayersElement += (sender, args) => { };
            }
        }

        public event EventHandler WasChangedGraphicLayersElement;

        public void SaveGraphicLayerElement(GraphicLayerElement element)
        {
        }

        public bool Apply(object builder)
        {
            return false;
        }

        public void DeleteGraphicLayerElement(GraphicLayerElement element)
        {
        }
    }
}
