/*
 * Replaces two DevExpress preview strings with fixed texts under the Russian UI culture; every
 * other ID, and every other culture, falls through to the base localizer.
 */
using System.Threading;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Localization;

namespace Welletec.Pilot.Pilot.Reports.Preview
{
    /// <summary>
    /// Добавляет недостающие русские локализации
    /// </summary>
    class PreviewLocalizerPatcher : PreviewResLocalizer
    {
        public override string GetLocalizedString(PreviewStringId id)
        {
            // The comparison is exact, so only a culture named "ru" matches, not "ru-RU".
            if (Thread.CurrentThread.CurrentUICulture.Name == "ru")
            {
                if (id == PreviewStringId.PageSetupForm_Reset) return "Сбросить";
                if (id == PreviewStringId.CommonBarCheckItem_DockingStyle_OK) return "OK";
            }

            return base.GetLocalizedString(id);
        }
    }
}
