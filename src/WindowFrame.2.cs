using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework
{
    /// <summary>
    /// Defines the load order for global stylesheets.
    /// </summary>
    public enum GlobalsLoadOrder
    {
        /// <summary>Load globals first.</summary>
        First,
        /// <summary>Load globals last.</summary>
        Last
    }

    /// <summary>
    /// Defines options for applying theme stylesheets.
    /// </summary>
    public enum ThemeApplyMethods
    {
        /// <summary>Apply only to windows.</summary>
        WindowsFramesOnly,
        /// <summary>Apply theme to a specific parent panel.</summary>
        ParentPanel,
        /// <summary>Apply to all panels.</summary>
        AllPanels
    }

    /// <summary>
    /// Options for tooltip fade behavior for window elements.
    /// </summary>
    public enum TooltipFadeType
    {
        /// <summary>Fade tooltip out after delay.</summary>
        FadeOut,

        /// <summary>Fade tooltip in after delay.</summary>
        FadeIn,

        /// <summary>Fade tooltip in and then out after delay.</summary>
        FadeInAndOut,

        /// <summary>Disable tooltip fading.</summary>
        None
    }

    /// <summary>
    /// Tooltip strings for the settings, useful if you have aproveds rules on naming or spelling
    /// </summary>
    public static class TooltipStrings
    {
        /// <summary>
        /// The text is rich text, so tags like &lt;b&gt; only render if the tooltip display
        /// supports rich text. Each \n\n puts a blank line between option descriptions.
        /// </summary>
        public const string ApplyMethodTooltip =
            "The method to use to apply the theme to the window framework.\n\n" +
            "<b>Window Frames Only</b> - Applies theme only to items contained in or derived from the WindowFrame class\n\n" +
            "<b>Parent panel</b> - Applies theme to the entire panel that the WindowFrameController is attached to. This action replaces all stylesheets on the panel with the theme stylesheets and effects ALL elements that are children of the panel.\n\n" +
            "<b>All Panels</b> - The system will attempt to find all active panels in the scene and apply the theme stylesheets to them. ALso, When using multiple layers or panels make sure you the sort order corect and that you set the primary visual element in the layer to <b>Position Ignore</b> or it will block mouse clicks.";

        public const string StyleSheetFieldTooltip =
            "The <b>TSS</b> StyleSheet to use for this theme.\n\n" +
            "Using a <b>TSS (Unity Theme)</b> allows for multiple stylesheets to be applied at once.\n\n" +
            "This has no effect on the Global StyleSheet since it is applied if it exists regardless theme.";

        public const string UIDocumentFieldTooltip =
            "<b>OPTIONAL</b> - The UI Document to use for the window framework.\n\n" +
            "This is optional as the Framework will find the attached document.\n\n" +
            "IF however you are getting strange null ref errors then assigning this may help";

        public const string TooltipsEnabledFieldTooltip = "Enables/Disables tooltips for window elements.";

        public const string MemoryEnabledFieldTooltip =
            "Enables memory saving for window data.\nThis will save the window data to the device's persistent storage.";

        public const string DataFileNameFieldTooltip =
            "The name of the file to save and load window data to and from.\nIt is saved into the Persistant Storage Directory defined in the project";

        public const string DefaultStylesheetFieldTooltip =
            "Default <b>TSS</b> or <b>USS</b> Stylesheet to use if Themes are not enabled or no theme is set.\nThis will return the defined Theme default if Themes are enabled";

        public const string GlobalStylesheetFieldTooltip =
            "Global <b>TSS</b> or <b>USS</b> Stylesheet to apply for all themes.\n" +
            "Using a <b>TSS (Unity Theme)</b> allows for multiple stylesheets to be applied at once.\n\n" +
            "Using a <b>USS (StyleSheet)</b> allows for only the single stylesheet to be applied.\n\n" +
            "This will be added to all windows even when only unsing the default";

        /// <summary>
        /// The option descriptions in this text have to match the members of GlobalsLoadOrder:
        /// First puts the global sheet before the theme, and Last puts it after.
        /// </summary>
        public const string GlobalLoadOrderFieldTooltip =
            "The load order of the <b>Global StyleSheet</b>.\nThis will be used to determine the order in which the global stylesheet is loaded.\n\n" +
            "<b>First</b> - Loads the globals stylesheet (if defined) then the theme stylesheet\n\n" +
            "<b>Last</b> - Loads the theme stylesheets then the global stylesheet (if defined)";

        public const string ThemeDataFieldTooltip =
            "The theme data to use for the window framework.\nThis will be used to set the current theme and stylesheets.";

        public const string RemoveThemeButtonTooltip = "Remove Theme from the system";
        public const string DefaultButtonTooltip = "Set as the Default Theme";
        public const string SetActiveThemeButtonTooltip = "Set as the Active Theme";
        public const string SaveThemeButtonTooltip = "Save Theme to the system";
    }

    /// <summary>
    /// Enum defining available default window frame positions on the screen.
    /// </summary>
    public enum WindowFramePosition
    {
        /// <summary>Top-left corner of the screen.</summary>
        TopLeft,

        /// <summary>Top-center of the screen.</summary>
        Top,

        /// <summary>Top-right corner of the screen.</summary>
        TopRight,

        /// <summary>Left edge center of the screen.</summary>
        Left,

        /// <summary>Center of the screen.</summary>
        Center,

        /// <summary>Right edge center of the screen.</summary>
        Right,

        /// <summary>Bottom-left corner of the screen.</summary>
        BottomLeft,

        /// <summary>Bottom-center of the screen.</summary>
        Bottom,

        /// <summary>Bottom-right corner of the screen.</summary>
        BottomRight
    }
}
