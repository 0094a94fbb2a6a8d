/*
 * Bit flags naming which parts of the view to update. Each member is a single bit, so they
 * combine, e.g. UpdateDisplay | UpdateGraphicLayer = 1 + 64 = 65.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Annotations;
using System;

namespace Welletec.Pilot.XpsRender.Tools
{
    [Flags]
    public enum EUpdateFlag
    {
        UpdateNone = 0,
        UpdateDisplay = 1 << 0,
        UpdateSignatures = 1 << 1,
        UpdateAnnotations = 1 << 2,
        UpdateBarcode = 1 << 3,
        UpdateTextLabels = 1 << 4,
        UpdateAnnotaionChat = 1 << 5,
        UpdateGraphicLayer = 1 << 6,
    }
}
