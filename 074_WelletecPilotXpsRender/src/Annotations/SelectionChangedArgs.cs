/*
 * Event data holding one selection flag, set at construction and read-only afterwards.
 */
using System;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public class SelectionChangedArgs : EventArgs
    {
        public SelectionChangedArgs(bool isSelected)
        {
            IsSelected = isSelected;
        }

        public bool IsSelected { get; }
    }
}
