/*
 * Defines the framework's own settings window: centred, closable and resizable. Its scrolling body
 * stacks the tooltip, context menu and theme form elements, and its footer has two reset buttons.
 * The constructor sets the window options first and then builds the content and the footer. The
 * buttons act on the WindowFrameController singleton when clicked.
 */
using CALRERA.WindowFramework.FormElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework
{
    public class WindowFrameSettingsView : WindowFrame
    {
        public WindowFrameSettingsView()
        {
            Title = "Window Framework Settings";
            AllowClose = true;
            AllowResize = true;
            AllowMove = true;
            AllowLock = true;
            StartPosition = WindowFramePosition.Center;
            MinWidth = 400;
            MinHeight = 400;
            DefaultWidth = 700;
            DefaultHeight = 790;
            ShowFooter = true;
            ShowHeader = true;
            Locked = false;
            WindowMemoryEnabled = false;
            AllowMultipleInstances = false;
            ParentObjectId = "WindowFrameSettings";
            Content = CreateContent();
            FooterToolbar = CreateFooter();
        }

        private VisualElement CreateFooter()
        {
            var returnElement = new VisualElement();

            // The controller instance is looked up when the button is clicked, not when the window
            // is built, so it has to exist at click time.
            var resetSettingsButton = new Button(() =>
            {
                WindowFrameController.Instance.ResetSettings();
            });
            resetSettingsButton.text = "Reset Settings";
            resetSettingsButton.style.flexGrow = 1;
            resetSettingsButton.tooltip = "Reset all settings to default values.";
            
            var clearPrefs = new Button(() =>
            {
                WindowFrameController.Instance.ClearPreferences(false);
            });
            clearPrefs.text = "Clear Prefs";
            clearPrefs.style.flexGrow = 1;
            clearPrefs.tooltip = "Clear all saved preferences and reset to defaults.";
            
            
            // Both buttons grow equally, so they split the row's width evenly and space-between
            // has no spare space to spread.
            returnElement.style.flexDirection = FlexDirection.Row;
            returnElement.style.justifyContent = Justify.SpaceBetween;
            returnElement.style.alignItems = Align.Center;
            returnElement.style.flexGrow = 1;
            returnElement.Add(resetSettingsButton);
            returnElement.Add(clearPrefs);
            
            return returnElement;
        }

        private VisualElement CreateContent()
        {
            // The variable is typed as VisualElement, but Add still goes through ScrollView's
            // content container. The three form elements therefore scroll together inside the
            // window body.
            VisualElement contentElement = new ScrollView();
            contentElement.name = "WindowFrameSettingsContent";
            contentElement.style.flexGrow = 1;
            contentElement.style.flexDirection = FlexDirection.Column;
            contentElement.style.justifyContent = Justify.FlexStart;
            contentElement.Add(new TooltipSettingsFormElement());
            contentElement.Add(new ContextMenuSettingsFormElement());
            contentElement.Add(new ThemeSelectorFormElement());
            return contentElement;
        }
    }
}
