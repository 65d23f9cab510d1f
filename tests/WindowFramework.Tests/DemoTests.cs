/*
 * Drives the demo's own windows through player commands, clicking slots, buttons and menu items by
 * name, path or text. The tests check which windows open, what their context menus list and what
 * the demo logs. The MenuItems helper reads the labels of the open context menu in order, so tests
 * compare whole menus. The last test works on DemoPageData directly, without playing the scene.
 */
using System.Collections.Generic;
using System.Linq;
using CALRERA.WindowFramework;
using CALRERA.WindowFramework.Demo;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace WindowFramework.Tests
{
    /// <summary>The demo's jobs, played through the player's commands.</summary>
    public class DemoTests : DemoPlay
    {
        /// <summary>
        /// Reads only the first WindowFrameContextMenu the query finds, in tree order.
        /// </summary>
        private static string[] MenuItems() =>
            Find<WindowFrameContextMenu>().Query<Label>("ContextMenuItemLabel").ToList().Select(l => l.text).ToArray();

        [Fact]
        public void ExampleWindow_HasItsUxmlLabelAndItemsWithTheirOwnMenus()
        {
            // A right click on a plain label inside the window gives the window's own menu.
            Start("click \"Open Example Window\"", "wait 60", "rclick uxmlLabel");
            var window = Find<CustomWindowWithMemory>();
            Assert.Equal("UXML Label text", window.Q<Label>("uxmlLabel").text);
            Assert.Equal(new[] { "Lock", "Close", "Settings" }, MenuItems());
            // The open menu is appended as the root's last child, so it draws over the windows.
            Assert.IsType<WindowFrameContextMenu>(Root.Children().Last());

            Run("rclick CustomWindowWithMemory/VisualElement#7");
            Assert.Equal("Pickaxe", Find<Label>("ContextMenuTitleLabel").text);
            Assert.Equal(new[] { "Drop", "Inspect", "Equip", "Salvage" }, MenuItems());
            // Items carry their own titled menus, and clicking an entry logs a line with the
            // entry's text.
            Run("click \"Salvage\"", "rclick CustomWindowWithMemory/VisualElement#6", "click \"Consume\"");
            Assert.Contains("Salvage Item was clicked in the menu", Log.ToString());
            Assert.Contains("Consume Item was clicked in the menu", Log.ToString());
        }

        [Fact]
        public void DemoControlWindow_OpensInventoryForTheTypedId_LogViewerAndSettings()
        {
            // Slot#1 opens the control window, and parentId is set to Chest before Button#1, so
            // the inventory it opens takes that id; the other two buttons open the log viewer,
            // whose content has 50 labels, and the settings view.
            Start("click Slot#1", "wait 60", "set parentId Chest",
                "click DemoControlWindow/Button#1", "click DemoControlWindow/Button#2", "click DemoControlWindow/Button#3", "wait 60");
            Assert.Equal("Chest", Find<InventoryWindowExample>().ParentObjectId);
            Assert.Equal(50, Find<LogViewerContentExample>().Query<Label>().ToList().Count);
            Assert.NotNull(Find<WindowFrameSettingsView>());
        }

        [Fact]
        public void InventoryWindow_HasThirtySlots_AndEachParentIdItsOwnWindow()
        {
            // Button#1 is pressed once before and once after Chest is typed, and each id gets its
            // own inventory, the first with the default DemoWindow.
            Start("click Slot#1", "wait 60", "click DemoControlWindow/Button#1", "set parentId Chest", "click DemoControlWindow/Button#1", "wait 60");

            var windows = Root.Query<InventoryWindowExample>().ToList();
            Assert.Equal(new[] { "DemoWindow", "Chest" }, windows.Select(w => w.ParentObjectId));
            // In this stub a query includes the element it starts from, so the second Q on the
            // found ScrollView returns that same ScrollView, and the slots are counted below it.
            Assert.All(windows, w => Assert.Equal(30, w.Q<ScrollView>(null).Q<ScrollView>().Query("Slot").ToList().Count));
        }

        [Fact]
        public void Toolbar_LockedAtTheBottom_SlotTooltips_SlotsOpenTheirWindows()
        {
            Start("click Slot#1", "click Slot#11", "click Slot#12", "wait 60");
            var toolbar = Find<ToolbarWindowExample>();
            Assert.True(toolbar.Locked);
            // 1080 is the screen height, so the locked toolbar sits flush with the bottom edge.
            Assert.Equal(1080, toolbar.worldBound.yMax);
            // The eleventh slot keeps the T: prefix in its tooltip property, while the shown
            // tooltip drops it, as the tooltip test in FrameTests reads.
            Assert.Equal("T:Open the Settings Window", toolbar.Query("Slot").ToList()[10].tooltip);
            Assert.All(toolbar.Query("Slot").ToList(), s => Assert.Equal("hasTooltipManipulator", s.userData));
            // Slots 1, 11 and 12 opened the control window, the settings view and the UXML window.
            Assert.NotNull(Find<DemoControlWindow>());
            Assert.NotNull(Find<WindowFrameSettingsView>());
            Assert.NotNull(Find<UXMLBasedDemoWindow>());
        }

        [Fact]
        public void HelpWindow_ListsPages_LoadsOne_AndThePickaxeMenuFollowsEquipping()
        {
            Start("click Slot#12", "wait 60");
            // The page list shows each page's menu text, and the first page is loaded at start.
            Assert.Equal(new[] { "Welcome", "Context Menus" }, Find<ListView>().Query<Label>().ToList().Select(l => l.text));
            Assert.NotNull(Find<VisualElement>("WelcomePage"));

            // Picking the second page replaces WelcomePage, and equipping the pickaxe changes its
            // menu when it is opened again: the first item is disabled and checked, the second
            // unchecked.
            Run("click \"Context Menus\"", "rclick RightClickIcon", "click \"Equip Pickaxe\"", "rclick RightClickIcon");
            Assert.Null(Find<VisualElement>("WelcomePage"));
            Assert.Equal(new Vector2(64, 64), Find<VisualElement>("RightClickIcon").worldBound.size);
            Assert.Contains("Equip Pickaxe Clicked", Log.ToString());
            var items = Find<WindowFrameContextMenu>().Query("ContextMenuItem").ToList();
            Assert.True(items[0].ClassListContains("context-menu__item-disabled"));
            Assert.True(items[0].Q("ContextMenuItemCheckedBox").visible);
            Assert.False(items[1].Q("ContextMenuItemCheckedBox").visible);

            // The left-click icon opens its menu on a plain click.
            Run("click LeftClickIcon");
            Assert.Equal(new[] { "Drink Beer", "Crush can on forehead" }, MenuItems());
        }

        [Fact]
        public void EscapeMenu_OpensFullScreen_ClosesOpensSettingsAndQuits()
        {
            Start("key escape", "wait 60", "key escape", "wait 60");
            // The escape menu fills the whole 1920 by 1080 screen.
            Assert.Equal(new Rect(0, 0, 1920, 1080), Find<EscapeMenuWindow>().worldBound);
            Run("click \"Close Window / Resume\"");
            Assert.Null(Find<EscapeMenuWindow>());

            // Settings closes the escape menu and shows the settings view.
            Run("key escape", "wait 60", "click \"Settings\"");
            Assert.Null(Find<EscapeMenuWindow>());
            Assert.NotNull(Find<WindowFrameSettingsView>());

            // Quit ends play, and the data file then exists in the test's data folder.
            Run("key escape", "wait 60", "click \"Quit\"");
            Assert.False(Application.isPlaying);
            Assert.True(System.IO.File.Exists(DataFile));
        }

        [Fact]
        public void DemoPageData_AddsRemovesAndClearsPages_AndReadsTheChangeLog()
        {
            // AddPage keeps duplicates and RemovePage takes away one copy, so two adds and one
            // remove leave one page.
            var data = ScriptableObject.CreateInstance<DemoPageData>();
            var page = new DemoPages { menuText = "Page" };
            data.AddPage(page);
            data.AddPage(page);
            data.RemovePage(page);
            Assert.Equal(new List<DemoPages> { page }, data.pages);
            data.ClearPages();
            Assert.Empty(data.pages);

            // ChangLogContents gives the text of the TextAsset set as ChangeLog.
            data.ChangeLog = new TextAsset("1.0: first");
            Assert.Equal("1.0: first", data.ChangLogContents);
        }
    }
}
