/*
 * Builds the demo scene in code and plays it. One GameObject carries a UIDocument, a
 * WindowFrameController, the DemoUIManager and a DemoControl. The controller gets a two-entry
 * theme list whose style sheets are loaded from Resources, and the first entry is both the one
 * flagged default and the controller's default sheet. The DemoControl gets two help pages loaded
 * as UXML. Main then hands standard input to Player.Play, which reads one command a line until the
 * input ends or a quit.
 */
using System;
using System.Collections.Generic;
using CALRERA.WindowFramework;
using CALRERA.WindowFramework.Demo;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The demo scene, as the engine would load it, with the values the scene saves set before Awake.
/// </summary>
public static class DemoScene
{
    public static GameObject Build()
    {
        var gameObject = new GameObject("WindowFramework");
        gameObject.AddComponent<UIDocument>();

        var themeData = ScriptableObject.CreateInstance<WindowFrameThemeData>();
        themeData.Themes.Add(new WindowFrameTheme
        {
            name = "DemoTheme",
            description = "The demo's theme",
            isDefault = true,
            styleSheet = Resources.Load<StyleSheet>("WindowFramework/Themes/DemoTheme/DemoTheme")
        });
        themeData.Themes.Add(new WindowFrameTheme
        {
            name = "DarkTheme",
            description = "A darker theme",
            styleSheet = Resources.Load<StyleSheet>("WindowFramework/Themes/DarkTheme/DarkTheme")
        });
        // The fields can be set after AddComponent because play has not begun yet: Player.Added
        // calls Awake only while playing, so Awake runs later in Player.Begin and already sees
        // themeData, DefaultStylesheet and demoPageData.
        var controller = gameObject.AddComponent<WindowFrameController>();
        controller.themeData = themeData;
        controller.DefaultStylesheet = themeData.Themes[0].styleSheet;

        gameObject.AddComponent<DemoUIManager>();

        var pageData = ScriptableObject.CreateInstance<DemoPageData>();
        pageData.version = "1.0";
        pageData.pages = new List<DemoPages>
        {
            new DemoPages { menuText = "Welcome", page = Resources.Load<VisualTreeAsset>("HelpPages/Welcome") },
            new DemoPages { menuText = "Context Menus", page = Resources.Load<VisualTreeAsset>("HelpPages/ContextMenus") }
        };
        gameObject.AddComponent<DemoControl>().demoPageData = pageData;
        return gameObject;
    }

    public static void Main()
    {
        Build();
        Player.Play(Console.In);
    }
}
