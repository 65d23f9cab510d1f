/*
 * Tests the window frame through the demo on a 1920 by 1080 screen. The tests cover placement at
 * start, moving, resizing, full screen, the options menu, focus, tooltips, the settings forms,
 * themes, remembered windows, screen resizes and a caller's show, hide and close. Most expected
 * rectangles follow from centring or edge alignment on that screen. Each test reads the
 * controller, the element tree or the data file only after commands have given the frame loop time
 * to run. Settings and window memory both pass through the data file in the folder that DemoPlay
 * provides.
 */
using System;
using System.IO;
using System.Linq;
using CALRERA.WindowFramework;
using CALRERA.WindowFramework.Demo;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace WindowFramework.Tests
{
    /// <summary>The window frame's jobs, seen through the demo.</summary>
    public class FrameTests : DemoPlay
    {
        /// <summary>
        /// Key under which the controller keeps the example window's data; the settings, memory and
        /// close tests read it.
        /// </summary>
        private const string ExampleKey = "CALRERA.WindowFramework.Demo.CustomWindowWithMemory|CustomWindowWithMemory|CustomWindowWithMemory";

        /// <summary>
        /// Style sheet of the theme at the given index in the controller's list; index 0 is the one
        /// listed as default.
        /// </summary>
        private static StyleSheet Theme(int index) => Controller.themeData.Themes[index].styleSheet;

        [Fact]
        public void Start_LoadsSettings_AddsTooltip_AppliesTheme_ShowsBarAndToolbar()
        {
            // Written before Start so the controller reads these values when play begins; the 1.25
            // show delay and theme 1 differ from the defaults that Reset Settings restores.
            File.WriteAllText(DataFile, "{\"TooltipShowDelay\":1.25,\"TooltipActive\":true,\"ActiveThemeIndex\":1,\"WindowMemoryEnabled\":true}");
            Start();

            Assert.Equal(1.25f, Controller.TooltipShowDelay);
            Assert.NotNull(Find<WindowFrameTooltip>());
            // The only frame whose type is exactly WindowFrame is the button bar; 1520 is 1920
            // minus its width of 400, so it sits in the top right corner.
            var bar = Root.Query<WindowFrame>().ToList().Single(w => w.GetType() == typeof(WindowFrame));
            Assert.Equal(new Rect(1520, 0, 400, 50), bar.worldBound);
            Assert.Equal(new[] { "Open Example Window", "Open Settings Window" }, bar.Query<Button>().ToList().Select(b => b.text));
            var toolbar = Find<ToolbarWindowExample>();
            // The toolbar is centred on the bottom edge: (1920 - 686) / 2 = 617 and 1080 - 68 =
            // 1012.
            Assert.Equal(new Rect(617, 1012, 686, 68), toolbar.worldBound);
            Assert.Equal(12, toolbar.Query("Slot").ToList().Count);
            Assert.True(toolbar.styleSheets.Contains(Theme(1)));
            Assert.False(toolbar.styleSheets.Contains(Theme(0)));
        }

        [Fact]
        public void Placement_HidesUntilPlacedAtEachStartPosition_AndLockedToStartPositionPullsBack()
        {
            Start();
            // One 300 by 200 frame for each start position, in the enum's order.
            var windows = Enum.GetValues<WindowFramePosition>()
                .Select(p => new WindowFrame { name = p.ToString(), StartPosition = p, DefaultWidth = 300, DefaultHeight = 200 }).ToList();
            windows.ForEach(Root.Add);
            // Frames stay hidden until they have been placed.
            Assert.All(windows, w => Assert.False(w.visible));
            Run("wait 60");

            // Row by row from the top left: the middle column is at (1920 - 300) / 2 = 810, the
            // right column at 1920 - 300 = 1620, the middle row at (1080 - 200) / 2 = 440 and the
            // bottom row at 1080 - 200 = 880.
            var expected = new[] { (0, 0), (810, 0), (1620, 0), (0, 440), (810, 440), (1620, 440), (0, 880), (810, 880), (1620, 880) };
            Assert.Equal(expected.Select(p => new Rect(p.Item1, p.Item2, 300, 200)), windows.Select(w => w.worldBound));
            Assert.All(windows, w => Assert.True(w.visible));

            // With no size set the frame is 300 by 300, so centring gives (810, 390), and after
            // the drag it is pulled back there.
            var pinned = Open(new WindowFrame { name = "Pinned", StartPosition = WindowFramePosition.Center, LockedToStartPosition = true });
            Run("drag Pinned/windowFrameHeader 200 100", "wait 60");
            Assert.Equal(new Rect(810, 390, 300, 300), pinned.worldBound);
        }

        [Fact]
        public void Move_DraggingTheHeaderMovesTheWindow_UnlessLockedOrNotMovable()
        {
            // The example window starts at the top left, so a (100, 50) drag puts it at (100, 50).
            Start("click \"Open Example Window\"", "wait 60", "drag CustomWindowWithMemory/windowFrameHeader 100 50");
            var window = Find<CustomWindowWithMemory>();
            Assert.Equal(new Vector2(100, 50), window.worldBound.position);

            // Neither drag moves it: for the first the window is locked, and for the second only
            // moving is disallowed.
            window.Locked = true;
            Run("drag CustomWindowWithMemory/windowFrameHeader 100 50");
            window.Locked = false;
            window.AllowMove = false;
            Run("drag CustomWindowWithMemory/windowFrameHeader 100 50");
            Assert.Equal(new Vector2(100, 50), window.worldBound.position);
        }

        [Fact]
        public void Resize_DraggingTheResizeAreaResizes_AndAllowResizeOrLockHidesIt()
        {
            // The example window is 400 by 300, as the memory test shows, so a (50, 40) drag on
            // the handle gives 450 by 340.
            Start("click \"Open Example Window\"", "wait 60", "drag CustomWindowWithMemory/windowFrameResizeArea 50 40");
            var window = Find<CustomWindowWithMemory>();
            Assert.Equal(new Vector2(450, 340), window.worldBound.size);

            var handle = window.Q("windowFrameResizeArea");
            // The handle is hidden while the window is locked or while resizing is disallowed, and
            // unlocking does not bring it back while AllowResize is false.
            window.Locked = true;
            Assert.Equal(DisplayStyle.None, handle.style.display.value);
            window.Locked = false;
            window.AllowResize = false;
            Assert.Equal(DisplayStyle.None, handle.style.display.value);
            window.Locked = true;
            window.Locked = false;
            Assert.Equal(DisplayStyle.None, handle.style.display.value);
        }

        [Fact]
        public void FullScreen_DoubleClickFills_MenuRestoresEarlierPlace()
        {
            // The settings view is dragged by (100, 50) before a double click on its header fills
            // the screen.
            Start("click \"Open Settings Window\"", "wait 60", "drag WindowFrameSettingsView/windowFrameHeader 100 50",
                "dblclick WindowFrameSettingsView/windowFrameHeader", "wait 60");
            var window = Find<WindowFrameSettingsView>();
            Assert.Equal(new Rect(0, 0, 1920, 1080), window.worldBound);
            Assert.True(window.ClassListContains("windowFrame__fullscreen"));

            Run("click WindowFrameSettingsView/windowFrameOptionsMenu", "click \"Restore\"", "wait 60");
            // Restore returns to the place before full screen: centring gives ((1920 - 700) / 2,
            // (1080 - 790) / 2) = (610, 145), and the drag adds (100, 50) for (710, 195).
            Assert.Equal(new Rect(710, 195, 700, 790), window.worldBound);
            Assert.False(window.Fullscreen);

            // A frame created with Fullscreen already set goes, on a double click, to the centred
            // 300 by 300 place.
            var early = Open(new WindowFrame { name = "Early", StartPosition = WindowFramePosition.Center, Fullscreen = true });
            Run("dblclick Early/windowFrameHeader", "wait 60");
            Assert.Equal(new Rect(810, 390, 300, 300), early.worldBound);
        }

        [Fact]
        public void OptionsMenu_ListsWhatApplies_LocksAndCloses_AndFadesAfterLeaving()
        {
            Start("click \"Open Settings Window\"", "wait 60", "click WindowFrameSettingsView/windowFrameOptionsMenu", "wait 30");
            // Gives null while no context menu is open.
            string[] Items() => Find<WindowFrameContextMenu>()?.Query<Label>("ContextMenuItemLabel").ToList().Select(l => l.text).ToArray();
            // Fullscreen, Lock and Close, with a separator element among them.
            Assert.Equal(new[] { "Fullscreen", "Lock", "Close" }, Items());
            Assert.NotNull(Find<VisualElement>("ContextMenuSeparator"));

            Run("click \"Lock\"", "wait 30", "click WindowFrameSettingsView/windowFrameOptionsMenu", "wait 30");
            var window = Find<WindowFrameSettingsView>();
            Assert.True(window.Locked);
            // A locked window's menu offers Unlock in place of Lock and no Fullscreen, and its
            // Close leaves the window in the panel.
            Assert.Equal(new[] { "Unlock", "Close" }, Items());
            Run("click \"Close\"", "wait 30");
            Assert.NotNull(window.panel);

            // Short fade delay and fade time, so the menu is gone within the wait after the
            // pointer leaves it.
            Controller.ContextMenuFadeDelay = 0.05f;
            Controller.ContextMenuFadeTime = 0.05f;
            Run("click WindowFrameSettingsView/windowFrameOptionsMenu", "leave WindowFrameContextMenu", "wait 250");
            Assert.Null(Items());

            // Once the window is unlocked, Close removes it from the panel.
            Run("click WindowFrameSettingsView/windowFrameOptionsMenu", "click \"Unlock\"", "wait 30",
                "click WindowFrameSettingsView/windowFrameOptionsMenu", "click \"Close\"", "wait 30");
            Assert.Null(window.panel);
        }

        [Fact]
        public void Focus_ClickingAWindowMakesItActive_FadesTheOthers_BringsItToFront()
        {
            // Settings opens after the example window, then a click on the example's title focuses
            // it.
            Start("click \"Open Example Window\"", "click \"Open Settings Window\"", "wait 60",
                "click CustomWindowWithMemory/windowFrameTitle", "wait 30");
            var example = Find<CustomWindowWithMemory>();
            var settings = Find<WindowFrameSettingsView>();

            Assert.True(example.Active);
            Assert.False(settings.Active);
            // The active window's header is fully opaque while the others fade to 0.7, and the
            // active frame becomes the last of the root's frames, so it draws in front.
            Assert.Equal(1f, example.Q("windowFrameHeader").resolvedStyle.opacity);
            Assert.Equal(0.7f, settings.Q("windowFrameHeader").resolvedStyle.opacity);
            Assert.Equal(example, Root.Children().OfType<WindowFrame>().Last());
        }

        [Fact]
        public void Tooltip_ShowsAfterTheDelayOnItsSide_AndHidesOnLeaving()
        {
            Start();
            // A 0.1 show delay, a 0.05 fade delay and no fade time; the tooltip is still hidden
            // after the first wait and shown after the second.
            Controller.TooltipShowDelay = 0.1f;
            Controller.TooltipFadeDelay = 0.05f;
            Controller.TooltipFadeTime = 0;
            var tooltip = Find<WindowFrameTooltip>();
            Run("hover Slot#11", "wait 40");
            Assert.Equal(Visibility.Hidden, tooltip.resolvedStyle.visibility);

            Run("wait 150");
            var slot = Root.Query("Slot").ToList()[10];
            Assert.Equal(Visibility.Visible, tooltip.resolvedStyle.visibility);
            // The shown text drops the T: prefix, and the tooltip's bottom edge is 5 above the
            // slot's top.
            Assert.Equal("Open the Settings Window", tooltip.Q<Label>().text);
            Assert.Equal(slot.worldBound.yMin - 5, tooltip.worldBound.yMax);

            Run("leave Slot#11", "wait 120");
            Assert.Equal(Visibility.Hidden, tooltip.resolvedStyle.visibility);

            // Controls in the settings view have tooltips too.
            Run("click \"Open Settings Window\"", "wait 60", "hover \"Clear Prefs\"", "wait 150");
            Assert.Equal("Clear all saved preferences and reset to defaults.", tooltip.Q<Label>().text);
        }

        [Fact]
        public void Settings_FormsChangeTheController_ResetRestoresDefaults_ClearPrefsClosesAndForgets()
        {
            // Each settings control is found by name and set through the player, and each value
            // lands on the controller.
            Start("click \"Open Example Window\"", "click \"Open Settings Window\"", "wait 60",
                "set TooltipsEnabledToggle false", "set TooltipShowDelaySlider 1.5", "set TooltipHideDelaySlider 0.25",
                "set TooltipFadeType FadeOut", "set ToolTipFadeTimeSlider 2", "set ContextMenuFadeDelaySlider 3", "set ContextMenuFadeTimeSlider 1");
            Assert.False(Controller.TooltipsActive);
            Assert.Equal((1.5f, 0.25f, TooltipFadeType.FadeOut, 2f, 3f, 1f), (Controller.TooltipShowDelay, Controller.TooltipFadeDelay,
                Controller.TooltipFadeType, Controller.TooltipFadeTime, Controller.ContextMenuFadeDelay, Controller.ContextMenuFadeTime));

            // Tooltips are on only long enough to hover the help window's icon; the label keeps
            // the last text after they are turned off.
            Controller.TooltipShowDelay = 0.02f;
            Run("click Slot#12", "wait 60", "click \"Context Menus\"", "set TooltipsEnabledToggle true", "hover RightClickIcon", "wait 100", "set TooltipsEnabledToggle false");
            Assert.Equal("A trusty pickaxe, right-click for its menu", Find<WindowFrameTooltip>().Q<Label>().text);

            // Reset Settings turns tooltips back on and restores these default values.
            Run("click \"Reset Settings\"");
            Assert.True(Controller.TooltipsActive);
            Assert.Equal((2f, 0.75f, TooltipFadeType.FadeInAndOut, 0.5f, 0.75f, 0.5f), (Controller.TooltipShowDelay, Controller.TooltipFadeDelay,
                Controller.TooltipFadeType, Controller.TooltipFadeTime, Controller.ContextMenuFadeDelay, Controller.ContextMenuFadeTime));

            // Opening the settings view again leaves only one in the tree.
            Run("click \"Open Settings Window\"", "wait 60");
            Assert.Single(Root.Query<WindowFrameSettingsView>().ToList());

            Controller.AddOrUpdateWindowData("key", new WindowFrameData());
            // After the wait, Clear Prefs has closed both windows and dropped both the entry added
            // by hand and the example window's entry.
            Run("drag CustomWindowWithMemory/windowFrameHeader 10 10", "click \"Clear Prefs\"", "wait 1300");
            Assert.Null(Find<CustomWindowWithMemory>());
            Assert.Null(Find<WindowFrameSettingsView>());
            Assert.Null(Controller.GetWindowData("key"));
            Assert.Null(Controller.GetWindowData(ExampleKey));
        }

        [Fact]
        public void Themes_ListedWithTheDefaultMarked_SetActiveSwitchesTheWindowsSheets()
        {
            Start("click \"Open Settings Window\"", "wait 60");
            // Theme names are listed in theme order, with the default marked after its name.
            var names = Root.Query<Label>("ThemeSettingsFormLineItemNameLabel").ToList().Select(l => l.text);
            Assert.Equal(new[] { "DemoTheme (Default)", "DarkTheme" }, names);

            // SetActiveButton#2 picks the second theme, index 1; its sheet replaces that of theme
            // 0 on each active frame and on the tooltip.
            Run("click ThemeSettingsFormLineItemSetActiveButton#2", "wait 30");
            Assert.Equal(1, Controller.ActiveThemeIndex);
            Assert.All(Controller.ActiveWindowFrames, w => Assert.True(w.styleSheets.Contains(Theme(1)) && !w.styleSheets.Contains(Theme(0))));
            Assert.True(Find<WindowFrameTooltip>().styleSheets.Contains(Theme(1)));

            // With ParentPanel the theme sheet goes on the panel's visual tree instead.
            Controller.themeData.ThemeApplyMethod = ThemeApplyMethods.ParentPanel;
            Run("click ThemeSettingsFormLineItemSetActiveButton#1", "wait 30");
            Assert.True(Root.panel.visualTree.styleSheets.Contains(Theme(0)));
        }

        [Fact]
        public void Memory_SavesOnRestAndLock_WritesAtEnd_ReopensWhereItWas()
        {
            // The window starts at the top left, so after the drag and the wait the controller
            // holds (300, 200); locking through the menu stores the lock after a short wait.
            Start("click \"Open Example Window\"", "wait 60", "drag CustomWindowWithMemory/windowFrameHeader 300 200", "wait 1300");
            Assert.Equal(new Vector2(300, 200), Controller.GetWindowData(ExampleKey).location);
            Run("click CustomWindowWithMemory/windowFrameOptionsMenu", "click \"Lock\"", "wait 30");
            Assert.True(Controller.GetWindowData(ExampleKey).locked);
            // Ending play writes the data file; the second Start reads it and reopens the window
            // at its stored place and size, locked and visible.
            Player.End();
            Assert.Contains("\"windowId\": \"CustomWindowWithMemory\"", File.ReadAllText(DataFile));

            Start("wait 200");
            var window = Find<CustomWindowWithMemory>();
            Assert.Equal(new Rect(300, 200, 400, 300), window.worldBound);
            Assert.True(window.Locked);
            Assert.True(window.visible);
        }

        [Fact]
        public void ScreenResize_MovesWindowsBackOntoTheScreen()
        {
            // The 400 by 300 window dragged to (1400, 700) is pulled back onto a 1280 by 720
            // screen at (1280 - 400, 720 - 300) = (880, 420), and the toolbar re-centres at (1280
            // - 686) / 2 = 297 with 720 - 68 = 652.
            Start("click \"Open Example Window\"", "wait 60", "drag CustomWindowWithMemory/windowFrameHeader 1400 700", "screen 1280 720", "wait 60");
            Assert.Equal(new Vector2(880, 420), Find<CustomWindowWithMemory>().worldBound.position);
            Assert.Equal(new Vector2(297, 652), Find<ToolbarWindowExample>().worldBound.position);
        }

        [Fact]
        public void ShowHideAndCloseWindow_ACallersCalls()
        {
            Start("click \"Open Example Window\"", "wait 60");
            var window = Find<CustomWindowWithMemory>();
            // Hide sets display to None and records the window as not open; Show records it as
            // open again.
            window.Hide();
            Run("wait 40");
            Assert.Equal(DisplayStyle.None, window.style.display.value);
            Assert.False(Controller.GetWindowData(ExampleKey).wasOpen);
            window.Show();
            Run("wait 40");
            Assert.True(Controller.GetWindowData(ExampleKey).wasOpen);

            // A locked window ignores a plain CloseWindow, while CloseWindow(true) closes it
            // anyway, raising OnWindowFrameRemoved with the window and recording it as not open.
            window.Locked = true;
            window.CloseWindow();
            Assert.NotNull(window.panel);
            WindowFrame removed = null;
            Action<WindowFrame> onRemoved = w => removed = w;
            // OnWindowFrameRemoved is static, so the handler is taken off again right after the
            // call.
            WindowFrame.OnWindowFrameRemoved += onRemoved;
            window.CloseWindow(true);
            WindowFrame.OnWindowFrameRemoved -= onRemoved;
            Assert.Null(window.panel);
            Assert.Same(window, removed);
            Assert.False(Controller.GetWindowData(ExampleKey).wasOpen);
        }
    }
}
