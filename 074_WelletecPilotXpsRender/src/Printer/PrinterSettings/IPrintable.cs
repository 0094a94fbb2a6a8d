/*
 * Full set of user print settings behind the print dialog. It covers the printer queue, the fit,
 * rotate, paper source and image flags, quality, copies, page range, tiling with overlap, scale
 * and annotations, plus events that tell listeners when the settings change.
 */
using Welletec.Pilot.XpsRender.Printer.PrinterManager;
using System;
using System.Collections.Generic;
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterSettings
{
    public interface IPrintable
    {
        PrintQueue CurrentPrintQueue { get; set; }

        string PrinterFullName { get; }

        /// <summary>
        /// Nullable, so each flag can hold a third state besides on and off, as the three-state
        /// check boxes of IThreeStateCheckBoxHandler need.
        /// </summary>
        bool? NeedFitToPaper { get; set; }
        bool? NeedAutoRotateAndCenter { get; set; }

        bool? NeedAutoSelectPaperSource { get; set; }

        bool? NeedPrintAsImage { get; set; }
        
        string SelectedQuality { get; set; }

        int CopyCount { get; set; }
        string UserPageRange { get; set; }

        bool CanChangeCopyCount { get; }

        List<string> QualityList { get; }

        void UpdateStringSettings();
        /// <summary>
        /// Three separate events let listeners react separately to a preview refresh, a new
        /// settings string, or a manual change by the user.
        /// </summary>
        event EventHandler UpdatePreviewEvent;
		event EventHandler UpdateSettingsString;
		event EventHandler SettingsChangedManuallyEvent;

        void SetPrintList(List<PrintQueue> printersList);

        /// <summary>
        /// Copies values from another IPrintable, whereas GetSettingsCopy returns a PrintSettings
        /// value instead.
        /// </summary>
        void ApplySettings(IPrintable settings);

        PrintHelper PrintHelper { get; set; }
		bool? NeedToPrintAnnotations { get; set; }
        bool? NeedTilePages { get; set; }
        int OverLap { get; set; }
        double Scale { get; set; }

        void Raise();

        int PageCount { get; set; }

        /// <summary>
        /// Builds a text of paper formats from the page sizes for the given current pages.
        /// </summary>
        string GetPagesFormats(IList<PaperSizeEx> pages, int[] currentPages);
        string SettingsString { get; }

        PrintSettings GetSettingsCopy();
        void SetDefault();
    }
}
