/*
 * Extends the comparable preview model with a comparable renderer, context-menu building for
 * comparing with a document id, exit handling and a check of whether a document can be compared.
 */
using Welletec.Pilot.DocumentComparer;
using System;

using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Compare
{
    public interface IModelComparator : IComparablePreviewModel
    {
        IComparableRender ComparableRender { get; }
        IComparableRender CreateComparableRender();
        void BuildCompareWithContextMenu(IContextMenuBuilder builder, Guid documentId);
        void OnExitCompareMode();
        bool CanCompareDocument(Guid documentId);
    }
}
