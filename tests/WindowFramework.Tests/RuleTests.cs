/*
 * Exercises the window framework's rules through the DemoPlay base. Most tests call Start, while a
 * few build a bare scene with a UIDocument and call Player.Begin themselves. Each test then drives
 * input with Run script commands such as rclick, click, hover, leave and drag. It finishes by
 * asserting on elements found in the UI tree, on controller properties, on the saved data file or
 * on the log. Tests about saved data write DataFile or PlayerPrefs.json before starting, so the
 * controller finds that content when it begins.
 */
using System.IO;
using System.Linq;
using CALRERA.WindowFramework;
using CALRERA.WindowFramework.Demo;
using CALRERA.WindowFramework.Manipulators;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace WindowFramework.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests : DemoPlay
    {
        [Fact]
        public void ContextMenu_ListsVisibleItemsOnly_SeparatorsCheckedAndDisabled_RunsAnAction_OnAnyElement()
        {
            Start();
            var ran = "";
            // The item arguments read as label, action, then visibility, disabled and checked
            // delegates, as the later assertions bear out. A parameterless item is the separator.
            var config = new ContextMenuConfig
            {
                Title = "Things",
                Items =
                {
                    new ContextMenuItem("Shown", () => ran += "shown"),
                    new ContextMenuItem("Hidden", () => ran += "hidden", () => false),
                    new ContextMenuItem(),
                    new ContextMenuItem("Checked", null, () => true, null, () => true),
                    new ContextMenuItem("Disabled", () => ran += "disabled", () => true, () => true)
                }
            };
            var element = new VisualElement { name = "Thing", style = { height = 20 } };
            // The activator attaches the menu to any VisualElement, not only to window frames, so
            // a plain element named Thing is enough to open it.
            element.AddManipulator(new ContextMenuActivator(config));
            Root.Add(element);
            Run("wait 20", "rclick Thing");

            var items = Find<WindowFrameContextMenu>().Query("ContextMenuItem").ToList();
            // Hidden is absent because its visibility delegate returns false. The separator
            // carries no ContextMenuItem entry, so three labels remain.
            Assert.Equal(new[] { "Shown", "Checked", "Disabled" }, items.Select(i => i.Q<Label>().text));
            Assert.NotNull(Find<VisualElement>("ContextMenuSeparator"));
            Assert.Equal(new[] { false, true, false }, items.Select(i => i.Q("ContextMenuItemCheckedBox").visible));
            Assert.Equal(new[] { false, false, true }, items.Select(i => i.ClassListContains("context-menu__item-disabled")));
            // The Disabled click must not run its action, so ran ends as "shown" alone. That
            // confirms the disabled entry was skipped and the Shown pick ran once.
            Run("click \"Disabled\"", "rclick Thing", "click \"Shown\"");
            Assert.Equal("shown", ran);
            Assert.Null(Find<WindowFrameContextMenu>());

            // Items is cleared after the activator was built, yet the next menu shows the
            // no-options label. So the activator reads the config each time it opens, not once at
            // construction.
            config.Items.Clear();
            Run("rclick Thing");
            Assert.NotNull(Find<Label>("ContextMenuNoOptionsLabel"));
        }

        [Fact]
        public void ContextMenu_TellsTheCallerOnceOfEachClose_APick_ADisabledItem_OrTheFade()
        {
            Start();
            // Short fade values let the last scripted close, where the pointer leaves the menu,
            // complete by fading within the test's waits.
            Controller.ContextMenuFadeDelay = 0.05f;
            Controller.ContextMenuFadeTime = 0.05f;
            var config = new ContextMenuConfig { Items = { new ContextMenuItem("Pick", null), new ContextMenuItem("Disabled", null, () => true, () => true) } };
            var element = new VisualElement { name = "Thing", style = { height = 20 } };
            Root.Add(element);
            var closes = 0;

            void Show(string then)
            {
                // Each call builds a fresh menu with the same close callback, so closes counts one
                // per menu. A pick, a disabled click and a fade-out must each report exactly once,
                // giving 3.
                new WindowFrameContextMenu().Show(default, config, element, () => closes++);
                Run("wait 20", then, "wait 250");
            }

            Show("click \"Pick\"");
            Show("click \"Disabled\"");
            Show("leave WindowFrameContextMenu");
            Assert.Equal(3, closes);
            Assert.Null(Find<WindowFrameContextMenu>());
        }

        [Fact]
        public void ContextMenu_WithoutAController_OpensOverItsWindowsParent_AndAPickClosesIt()
        {
            // This root comes from a bare UIDocument with no WindowFrameController. The menu must
            // still open, taking the window's parent as its host, and close on a pick without
            // logging errors.
            var root = new GameObject("Bare").AddComponent<UIDocument>().rootVisualElement;
            Player.Begin();
            var used = false;
            var icon = new VisualElement { name = "Icon", style = { height = 20 } };
            icon.AddManipulator(new ContextMenuActivator(new ContextMenuConfig { Items = { new ContextMenuItem("Use", () => used = true) } }));
            var window = new WindowFrame();
            window.Add(icon);
            root.Add(window);
            Run("wait 60", "rclick Icon", "click \"Use\"");
            Assert.True(used);
            Assert.Null(root.Q<WindowFrameContextMenu>());
            Assert.DoesNotContain("Error", Log.ToString());
        }

        [Fact]
        public void WithoutThemeData_TheDefaultSheetIsApplied_AndTheSettingsWindowShowsAHint()
        {
            // The preference points at a theme path that does not resolve. The controller
            // therefore has no theme data and must fall back to DefaultStylesheet.
            File.WriteAllText(Path.Combine(DataFolder, "PlayerPrefs.json"), "{\"WindowFrameworkThemeManager\":\"Themes/Missing\"}");
            var scene = new GameObject("Bare");
            scene.AddComponent<UIDocument>();
            var sheet = Resources.Load<StyleSheet>("WindowFramework/Themes/DarkTheme/DarkTheme");
            scene.AddComponent<WindowFrameController>().DefaultStylesheet = sheet;
            Player.Begin();
            Controller.OpenSettingsWindow();
            Run("wait 60");
            Assert.True(Find<WindowFrameSettingsView>().styleSheets.Contains(sheet));
            Assert.Contains("No Theme data selected, please use assign one in the Theme Manager", Root.Query<Label>().ToList().Select(l => l.text));
            Assert.DoesNotContain("Error", Log.ToString());
        }

        [Fact]
        public void ADuplicateController_DestroysItself_AndLeavesTheSavedDataAlone()
        {
            const string saved = "{\"TooltipShowDelay\":1.25}";
            File.WriteAllText(DataFile, saved);
            Start();
            var copy = new GameObject("Copy");
            copy.AddComponent<UIDocument>();
            // Start already created a controller, so this second one should destroy itself.
            // Unity's bool conversion of a destroyed object is false, which the assertion checks.
            var duplicate = copy.AddComponent<WindowFrameController>();
            Run("wait 30");
            Assert.False(duplicate);
            // The file must match byte for byte, showing the duplicate neither overwrote nor
            // re-saved the data.
            Assert.Equal(saved, File.ReadAllText(DataFile));
            Assert.DoesNotContain("Error", Log.ToString());
        }

        [Fact]
        public void MenusAndResize_StillWorkWithTooltipsDisabled()
        {
            // Tooltips are switched off through the settings toggle before the options menu and
            // resize area are used. This shows that neither depends on the tooltip system.
            Start("click \"Open Settings Window\"", "wait 60", "set TooltipsEnabledToggle false",
                "click WindowFrameSettingsView/windowFrameOptionsMenu", "wait 30");
            Assert.NotNull(Find<WindowFrameContextMenu>());
            Run("drag WindowFrameSettingsView/windowFrameResizeArea -100 -100");
            Assert.Equal(new Vector2(600, 690), Find<WindowFrameSettingsView>().worldBound.size);
        }

        [Fact]
        public void Tooltip_PrefixNamesTheSide_NoPrefixIsTop_AnUnknownLetterIsBelow()
        {
            Start();
            Controller.TooltipShowDelay = 0.02f;
            Controller.TooltipFadeDelay = 0;
            Controller.TooltipFadeTime = 0;
            // The target box spans x 900 to 1000 and y 500 to 540. The expected positions below
            // are measured from these edges.
            var target = new VisualElement { name = "Tip", tooltip = "B:Below", style = { position = Position.Absolute, left = 900, top = 500, width = 100, height = 40 } };
            WindowFrameController.AddElement(target);
            WindowFrameController.ApplyTooltips();
            var tooltip = Find<WindowFrameTooltip>();

            Vector2 Place(string text)
            {
                target.tooltip = text;
                Run("hover Tip", "wait 100");
                var at = tooltip.worldBound.position;
                Run("leave Tip", "wait 40");
                return at;
            }

            // Below: y = 500 + 40 + 5 = 545, so the tooltip sits 5 under the bottom edge. Right: x
            // = 900 + 100 + 5 = 1005, so it starts 5 past the right edge.
            Assert.Equal(new Vector2(930, 545), Place("B:Below"));
            Assert.Equal(new Vector2(863, 510), Place("L:Left"));
            Assert.Equal(new Vector2(1005, 510), Place("R:Right"));
            // A text with no prefix goes above. An unknown letter such as x goes below like B, and
            // its prefix is still stripped from the label.
            Assert.Equal(new Vector2(938, 475), Place("Top"));
            Assert.Equal(new Vector2(938, 545), Place("x:Odd"));
            Assert.Equal("Odd", tooltip.Q<Label>().text);
        }

        [Fact]
        public void Tooltip_FadeTypeNoneShowsAndHidesWithoutFading()
        {
            Start();
            Controller.TooltipShowDelay = 0.02f;
            Controller.TooltipFadeDelay = 0;
            // A nonzero fade time is set deliberately, so the None fade type alone explains the
            // instant full opacity and the instant hidden state.
            Controller.TooltipFadeTime = 1;
            Controller.TooltipFadeType = TooltipFadeType.None;
            var tooltip = Find<WindowFrameTooltip>();
            Run("hover Slot#2", "wait 100");
            Assert.Equal(1, tooltip.resolvedStyle.opacity);
            Run("leave Slot#2", "wait 40");
            Assert.Equal((0f, Visibility.Hidden), (tooltip.resolvedStyle.opacity, tooltip.resolvedStyle.visibility));
        }

        [Fact]
        public void Drag_KeepsTheWindowOnTheScreen()
        {
            // The screen is 1920 by 1080. A drag far past the corner clamps the window to (1520,
            // 780), so this window is 400 by 300 and its far corner lands on the screen corner.
            Start("click \"Open Example Window\"", "wait 60", "drag CustomWindowWithMemory/windowFrameHeader 3000 2000");
            var window = Find<CustomWindowWithMemory>();
            Assert.Equal(new Vector2(1520, 780), window.worldBound.position);
            Run("drag CustomWindowWithMemory/windowFrameHeader -3000 -2000");
            Assert.Equal(new Vector2(0, 0), window.worldBound.position);
        }

        [Fact]
        public void Resize_IsClampedByTheFloor_TheMinimums_TheMaximums_AndTheScreen()
        {
            Start();
            // MinWidth 5 lies below the framework's own width floor, so shrinking stops at 15
            // wide. The height stops at MinHeight 100.
            var window = Open(new WindowFrame { name = "Sized", StartPosition = WindowFramePosition.Center, MinWidth = 5, MinHeight = 100 });
            Run("drag Sized/windowFrameResizeArea -400 -400");
            Assert.Equal(new Vector2(15, 100), window.worldBound.size);
            Run("drag Sized/windowFrameResizeArea 3000 3000");
            Assert.Equal(new Vector2(1110, 690), window.worldBound.size);
            // A style maxWidth set after opening still limits resizing, so a further 50-pixel drag
            // cannot pass 400.
            window.style.maxWidth = 400;
            Run("drag Sized/windowFrameResizeArea 50 0");
            Assert.Equal(400, window.worldBound.width);
        }

        [Fact]
        public void FullScreen_IsBlockedByAllowFullscreenLockedAndLockedFullscreen()
        {
            Start();
            var blocked = Open(new WindowFrame { name = "NoFull", AllowFullscreen = false });
            var locked = Open(new WindowFrame { name = "Locked", Locked = true });
            var pinned = Open(new WindowFrame { name = "Pinned", LockedFullscreen = true });
            Run("dblclick NoFull/windowFrameHeader", "dblclick Locked/windowFrameHeader", "dblclick Pinned/windowFrameHeader", "wait 30");
            // Only the LockedFullscreen window ends fullscreen. AllowFullscreen false and Locked
            // each stop the double-click toggle.
            Assert.Equal((false, false, true), (blocked.Fullscreen, locked.Fullscreen, pinned.Fullscreen));
            Assert.Equal(new Rect(0, 0, 1920, 1080), pinned.worldBound);
        }

        [Fact]
        public void BuildSheetList_PutsTheGlobalSheetFirstOrLast()
        {
            Start();
            var theme = Controller.CurrentStylesheet;
            // Any sheet other than the current theme serves as the global sheet, so the two can be
            // told apart in the resulting list.
            var global = Controller.themeData.Themes[1].styleSheet;
            Controller.GlobalStylesheet = global;
            Controller.GlobalsLoadOrder = GlobalsLoadOrder.First;
            Assert.Equal(new[] { global, theme }, Controller.BuildSheetList());
            Controller.GlobalsLoadOrder = GlobalsLoadOrder.Last;
            Assert.Equal(new[] { theme, global }, Controller.BuildSheetList());
        }

        [Fact]
        public void ASavedFileThatWontParse_StartsWithTheDefaults_AndIsWrittenAnew()
        {
            // Unparseable JSON makes startup fall back to the defaults, a 2-second show delay with
            // tooltips active and no saved window settings. Player.End then writes those defaults
            // over the broken file.
            File.WriteAllText(DataFile, "{ not json");
            Start();
            Assert.Equal((2f, true), (Controller.TooltipShowDelay, Controller.TooltipsActive));
            Assert.Empty(Controller.WindowFrameSettingsData);
            Player.End();
            Assert.Contains("\"TooltipShowDelay\": 2", File.ReadAllText(DataFile));
        }
    }
}
