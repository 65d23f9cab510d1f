/*
 * Plays the demo, then calls the controller, the window frames and the experimental manipulators
 * directly from test code, checking the results on the element tree, the stored window data and
 * the captured console. Each test begins with Start, which builds the scene, and then mixes direct
 * calls with player commands. A wait command follows a call wherever placed or focused state is
 * read, so the frame loop has run before the assertion.
 */
using System.Linq;
using CALRERA.WindowFramework;
using CALRERA.WindowFramework.Demo;
using CALRERA.WindowFramework.Experimental;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace WindowFramework.Tests
{
    /// <summary>Calls a caller's code makes on the controller and the experimental parts.</summary>
    public class CallerTests : DemoPlay
    {
        [Fact]
        public void AddElement_FocusesAnOpenSingleInstanceWindow_ApplyTooltips_OpenSettingsWindow()
        {
            // Slot#12 opens a UXMLBasedDemoWindow first, so the AddElement below meets one already
            // on screen.
            Start("click Slot#12", "click \"Open Example Window\"", "wait 60");
            var help = Find<UXMLBasedDemoWindow>();
            WindowFrameController.AddElement(new UXMLBasedDemoWindow());
            Run("wait 30");
            // Adding a second instance leaves one such window in the tree and makes the existing
            // one active instead of the example window.
            Assert.Single(Root.Query<UXMLBasedDemoWindow>().ToList());
            Assert.True(help.Active);
            Assert.False(Find<CustomWindowWithMemory>().Active);

            // The R: prefix stays in the tooltip text; ApplyTooltips marks the element by setting
            // userData to hasTooltipManipulator.
            var element = new VisualElement { tooltip = "R:Tip" };
            WindowFrameController.AddElement(element);
            WindowFrameController.ApplyTooltips();
            Assert.Equal("hasTooltipManipulator", element.userData);

            Controller.OpenSettingsWindow();
            Run("wait 30");
            Assert.NotNull(Find<WindowFrameSettingsView>());
        }

        [Fact]
        public void WindowData_KeptOnlyWithMemoryOn_AndTheDeprecatedDelays()
        {
            Start();
            // GetWindowData returns the same instance that was stored, and an empty key gives
            // null.
            var data = new WindowFrameData { windowId = "a" };
            Controller.AddOrUpdateWindowData("key", data);
            Assert.Same(data, Controller.GetWindowData("key"));
            Assert.Null(Controller.GetWindowData(""));

            // With memory off the stored entry reads as null and a new entry is not kept: once
            // memory is back on, other is still missing.
            Controller.MemoryEnabled = false;
            Controller.AddOrUpdateWindowData("other", data);
            Assert.Null(Controller.GetWindowData("key"));
            Controller.MemoryEnabled = true;
            Assert.Null(Controller.GetWindowData("other"));

            // The deprecated ContextMenuDelay reads 1 after ContextMenuFadeDelay is set to 1.75,
            // TooltipDelay sets both the show and the fade delay, and a deprecation warning goes
            // to the console.
            Controller.ContextMenuFadeDelay = 1.75f;
            Assert.Equal(1, Controller.ContextMenuDelay);
            Controller.TooltipDelay = 3;
            Assert.Equal((3f, 3f), (Controller.TooltipShowDelay, Controller.TooltipFadeDelay));
            Assert.Contains("ContextMenuDelay is deprecated", Log.ToString());
        }

        [Fact]
        public void Experimental_ClickDetectorLogs_DoubleClickRecolours_IconDraggerDrops()
        {
            Start();
            Root.Add(new ClickDetector { name = "Detector", style = { height = 40 } });
            var square = new VisualElement { name = "Square", style = { height = 40 } };
            square.AddManipulator(new DoubleClickActivator());
            Root.Add(square);
            Run("wait 20", "click Detector", "drag Detector 10 0", "rclick Square");
            // The filter keeps only the detector's three kinds of line: the click gives a start
            // and a completion, and the drag gives a start, four Tracking lines and a completion.
            Assert.Equal("Starting click sequence,Completed click,Starting click sequence,Tracking,Tracking,Tracking,Tracking,Completed click",
                string.Join(",", Log.ToString().Split('\n').Select(l => l.Trim()).Where(l => l is "Starting click sequence" or "Completed click" or "Tracking")));
            // DoubleClickActivator recolours only on the second click, so one rclick leaves the
            // background at its default and the next one changes it.
            Assert.Equal(default, square.style.backgroundColor.value);
            Run("rclick Square");
            Assert.NotEqual(default, square.style.backgroundColor.value);

            // Open adds the frame and waits, so the window is centred before the icon is dragged.
            var window = Open(new WindowFrame { name = "Target", StartPosition = WindowFramePosition.Center });
            var shelf = new VisualElement { name = "Shelf", style = { position = Position.Absolute, left = 100, top = 100, width = 200, height = 200 } };
            var icon = new VisualElement { name = "Icon", style = { position = Position.Absolute, width = 40, height = 40 } };
            shelf.Add(icon);
            Root.Add(shelf);
            Root.Add(new VisualElement { name = "dragArea", style = { position = Position.Absolute, width = 1920, height = 1080, display = DisplayStyle.None } });
            icon.AddManipulator(new IconDragger(Root));
            Run("wait 20", "drag Icon 10 10");
            // A (10, 10) drag drops the icon outside any window, so it stays in the shelf; a drag
            // of (800, 400) from around (100, 100) ends near (900, 500), inside the centred 300 by
            // 300 window at (810, 390), which then holds the icon.
            Assert.Same(shelf, icon.parent);
            Run("drag Icon 800 400");
            Assert.Same(window, icon.GetFirstOfType<WindowFrame>());
        }
    }
}
