/*
 * Base for WPF document-preview controls; subclasses supply the view model, a clear step and a
 * version combo-box binding action.
 */
using System;
using System.Windows.Controls;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public abstract class DocumentUserControl : UserControl
    {
        public abstract IPreviewModel ViewModel { get; set; }
        public abstract void Clear();
        public abstract Action<ComboBox> BindVersionsControlAction { get; set; }
    }
}
