/*
 * Preview localizer that, when the UI culture name is exactly "ru", replaces the text of two
 * preview string ids and otherwise defers to the standard strings.
 */
namespace Welletec.Pilot.Pilot.Reports.Preview
{
    using System.Threading;
    using DevExpress.XtraPrinting.Localization;

    internal class PreviewLocalizerPatcher : PreviewResLocalizer
    {
        public override string GetLocalizedString(PreviewStringId id)
        {
            // A culture such as "ru-RU" has a different name and so gets the base strings.
            if (Thread.CurrentThread.CurrentUICulture.Name == "ru")
            {
                if ((int)id == 627)
                    return "Сбросить";
                if ((int)id == 626)
                    return "OK";
            }
            return base.GetLocalizedString(id);
        }
    }
}
