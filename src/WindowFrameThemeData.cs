/*
 * Holds the list of themes and the index of the active one, and tells listeners when that changes.
 * SetTheme stores the index and raises OnThemeChanged with it and that theme's style sheet.
 * SetToDefaultTheme goes through SetTheme, so listeners hear about it too. CleanPlayerThemes only
 * removes entries and raises nothing. CurrentStylesheet indexes Themes directly, so
 * ActiveThemeIndex must lie within the list whenever it is read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework
{
    /// <summary>
    /// The themes the windows can take, the active one, and how the controller applies it.
    /// </summary>
    public class WindowFrameThemeData : ScriptableObject
    {
        public List<WindowFrameTheme> Themes = new List<WindowFrameTheme>();
        public int ActiveThemeIndex;
        public ThemeApplyMethods ThemeApplyMethod;
        public bool playerThemesEnabled;

        public event Action<int, StyleSheet> OnThemeChanged;

        public StyleSheet CurrentStylesheet => Themes[ActiveThemeIndex].styleSheet;

        public void SetTheme(int index)
        {
            ActiveThemeIndex = index;
            // The index is stored before the event fires, so a handler that reads
            // CurrentStylesheet already sees the new theme's sheet.
            OnThemeChanged?.Invoke(index, CurrentStylesheet);
        }

        public void SetToDefaultTheme()
        {
            // The first theme flagged isDefault wins: with [A, B default, C default] FindIndex
            // gives 1; with none flagged it gives -1 and the active theme stays as it was.
            var index = Themes.FindIndex(theme => theme.isDefault);
            if (index >= 0) SetTheme(index);
        }

        /// <summary>
        /// Drops the themes that the player added.
        /// </summary>
        public void CleanPlayerThemes()
        {
            Themes.RemoveAll(theme => theme.isPlayerTheme);
        }
    }

    [Serializable]
    public class WindowFrameTheme
    {
        public string name;
        public string description;
        public Texture2D icon;
        public bool isDefault;
        public bool isPlayerTheme;
        public StyleSheet styleSheet;
    }
}
