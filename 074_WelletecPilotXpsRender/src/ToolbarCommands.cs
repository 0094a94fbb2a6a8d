/*
 * Holds the automation IDs of the viewer toolbar items and the order in which the toolbar lays
 * them out. GetCommandsOrder groups the IDs into sections, each led by a separator name built from
 * ToolbarSeparator.DefaultName plus an index from 0 to 8. Since the list refers to the constants
 * by name, editing a constant's value changes the ID placed in the order as well.
 */
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.XpsRender
{
    public class ToolbarCommands
    {
        /// <summary>
        /// Each value is matched as a string identifier, so renaming one needs the matching control
        /// identifier to change with it.
        /// </summary>
        public const string SELECT_PAGE = "pageSelector";
        public const string FULLSCREEN_SHOW_NAVIGATION_AUID = "navigationToolbarButton";
        public const string FULLSCREEN_NAVIGATE_LEFT_AUID = "navigateLeftToolbarButton";
        public const string FULLSCREEN_NAVIGATE_RIGHT_AUID = "navigateRightToolbarButton";
        public const string ZOOM_IN_AUID = "zoomInToolbarButton";
        public const string ZOOM_OUT_AUID = "zoomOutToolbarButton";
        public const string SET_ACTUAL_SIZE_AUID = "setActualSizeToolbarButton";
        public const string FIT_TO_PAGE_WIDTH_AUID = "fitToPageToolbarButton";
        public const string FIT_TO_PAGE_HEIGHT_AUID = "fitToPageHeightToolbarButton";
        public const string PRINT_AUID = "printToolbarButton";
        public const string NO_MODE_AUID = "selectNotesToolbarButton";
        public const string ANNOTATION_STATES = "annotationStatesToolbar";
        public const string ANNOTATIONS_TOGGLE_AUID = "miAnnotations";
        public const string DISPLAY_STAMPS_TOGGLE_AUID = "tbiDisplayStamps";
        public const string RENDER_MODE_AUID = "miOptimizeVisualization";
        public const string REGULAR_RENDER_MODE_AUID = "miRegularRenderMode";
        public const string OPTIMIZED_RENDER_MODE_AUID = "miOptimizedRenderMode";
        public const string TURBO_RENDER_MODE_AUID = "miTurboRenderMode";
        public const string PRESENTATION_MODE_AUID = "presentationModeButton";
        public const string RECOGNIZE_TEXT_AUID = "recognizeTextToolbarButton";
        public const string GO_TO_PREVIOUS_PAGE_AUID = "GoToPreviousPageButton";
        public const string GO_TO_NEXT_PAGE_AUID = "GoToNextPageButton";

        /// <summary>
        /// Compare-mode items, placed together in the section after separator 2, between the
        /// navigation items and the page-navigation items.
        /// </summary>
        public const string TEXT_COMPARE_BUTTON = "textCompareToggleButton";
        public const string OVERLAY_COMPARE_BUTTON = "overlayCompareToggleButton";
        public const string MANUAL_COMPARE_BUTTON = "manualCompareToggleButton";
        public const string DRAW_AREA_COMPARE_BUTTON = "drawAreaCompareButton";
        public const string COMPARE_BY_PAGES_BUTTON = "compareByPages";
        public const string PREVIOUS_DIFFERENCE = "previousDifference";
        public const string NEXT_DIFFERENCE = "nextDifference";
        public const string GO_TO_DIFFERENCE = "goToDifference";
        public const string DIFFERENCE_INFO = "differenceInfo";
        public const string PICK_DIFF_COLOR = "pickDiffColor";

        /// <summary>
        /// Open and save head the order in the first section, while FULLSCREEN_AUID comes last in
        /// the zoom section.
        /// </summary>
        public const string SAVE_FILE_AUID = "saveFileToolbarButton";
        public const string OPEN_FILE_AUID = "openFileToolbarButton";
        public const string FULLSCREEN_AUID = "fullScreenToolbarButton";

        /// <summary>
        /// Builds a new list on every call, so a caller may modify its copy without affecting later
        /// calls. Separator names are DefaultName followed by the index, for example DefaultName +
        /// "3" before the page-navigation items. The three calculation buttons are given as string
        /// literals here rather than constants, and the last section holds only the render-mode
        /// item.
        /// </summary>
        public static List<string> GetCommandsOrder()
        {
            // Order matters: the sequence of entries is the left-to-right layout, and each
            // separator index appears once, counting up from 0.
            return new List<string>
            {
                string.Format("{0}{1}", ToolbarSeparator.DefaultName, 0),
                OPEN_FILE_AUID,
                SAVE_FILE_AUID,

                string.Format("{0}{1}", ToolbarSeparator.DefaultName, 1),
                FULLSCREEN_SHOW_NAVIGATION_AUID,
                FULLSCREEN_NAVIGATE_LEFT_AUID,
                FULLSCREEN_NAVIGATE_RIGHT_AUID,

                string.Format("{0}{1}", ToolbarSeparator.DefaultName, 2),

                TEXT_COMPARE_BUTTON,
                OVERLAY_COMPARE_BUTTON,
                MANUAL_COMPARE_BUTTON,
                COMPARE_BY_PAGES_BUTTON,
                DRAW_AREA_COMPARE_BUTTON,
                PICK_DIFF_COLOR,
                PREVIOUS_DIFFERENCE,
                NEXT_DIFFERENCE,
                GO_TO_DIFFERENCE,

                string.Format("{0}{1}", ToolbarSeparator.DefaultName, 3),
                GO_TO_PREVIOUS_PAGE_AUID,
                GO_TO_NEXT_PAGE_AUID,
                SELECT_PAGE,

                string.Format("{0}{1}", ToolbarSeparator.DefaultName, 4),
                ZOOM_IN_AUID,
                ZOOM_OUT_AUID,
                SET_ACTUAL_SIZE_AUID,
                FIT_TO_PAGE_WIDTH_AUID,
                FIT_TO_PAGE_HEIGHT_AUID,
                FULLSCREEN_AUID,

                string.Format("{0}{1}", ToolbarSeparator.DefaultName, 5),
                PRINT_AUID,
                PRESENTATION_MODE_AUID,
                RECOGNIZE_TEXT_AUID,

                string.Format("{0}{1}", ToolbarSeparator.DefaultName, 6),
                NO_MODE_AUID,
                ANNOTATIONS_TOGGLE_AUID,
                DISPLAY_STAMPS_TOGGLE_AUID,

                string.Format("{0}{1}", ToolbarSeparator.DefaultName, 7),
                "lengthCalculationToolbarButton",
                "chainCalculationToolbarButton",
                "areaCalculationToolbarButton",

                string.Format("{0}{1}", ToolbarSeparator.DefaultName, 8),
                RENDER_MODE_AUID
            };
        }
    }
}
