/*
 * A settings form that lists the themes of a WindowFrameThemeData asset and lets the user make one
 * active. The theme data and the active index come from WindowFrameController's theme data when a
 * controller exists, and from local fields otherwise. A change to either, or a theme-changed
 * notification from the controller, clears the list and rebuilds one line item per theme from
 * scratch. When no theme data is available at construction, the form tries to load an asset from
 * Resources at a path kept in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.FormElements {
    [UxmlElement]
    public partial class ThemeSelectorFormElement : VisualElement {
        /// <summary>
        /// The getter refreshes the cache from the controller. When a controller exists, the setter
        /// takes the controller's theme data rather than value; either way it then rebuilds the
        /// list.
        /// </summary>
        [UxmlAttribute]
        public WindowFrameThemeData ThemeData {
            get {
                if (WindowFrameController.Instance) _themeData = WindowFrameController.Instance.themeData;
                return _themeData;
            }
            set {
                // if WindowFrameController Instance is available, use that, otherwise (probably
                // UI Builder) set the value locally
                if (WindowFrameController.Instance) _themeData = WindowFrameController.Instance.themeData;
                else _themeData = value;
                RebuildThemeList();
            }
        }

        private WindowFrameThemeData _themeData;

        /// <summary>
        /// The index lives in the theme data. Setting it calls SetTheme on the controller's data,
        /// caches the index and redraws, so button states and the active class follow.
        /// </summary>
        private int ActiveThemeIndex {
            get {
                if (WindowFrameController.Instance) _activeThemeIndex = WindowFrameController.Instance.themeData.ActiveThemeIndex;
                return _activeThemeIndex;
            }
            set {
                if (WindowFrameController.Instance) WindowFrameController.Instance.themeData.SetTheme(value);
                _activeThemeIndex = value;
                RebuildThemeList();
            }
        }


        private int _activeThemeIndex;
        /// <summary>
        /// This placeholder is replaced by a ScrollView in CreateThemesList before it is added to
        /// the form.
        /// </summary>
        private VisualElement _themesList = new VisualElement();

        public ThemeSelectorFormElement() {
            var root = new VisualElement {
                name = "ThemeSettingsForm",
            };
            root.AddToClassList("theme-settings-form");
            root.style.minHeight = 100;

            var title = new Label("Theme Settings") {
                name = "ThemeSettingsHeaderLabel"
            };
            title.AddToClassList("theme-settings-form__title-label");
            root.Add(title);

            // Must run before root.Add, since it swaps the _themesList reference.
            CreateThemesList();
            root.Add(_themesList);

            Add(root);

            // Themes changed elsewhere update the cached index and redraw the list, keeping this
            // form in sync with the controller, when it has theme data.
            if (WindowFrameController.Instance && WindowFrameController.Instance.themeData)
                WindowFrameController.Instance.themeData.OnThemeChanged += (index, stylesheet) => {
                    _activeThemeIndex = index;
                    RebuildThemeList();
                };
            // Stored theme data is loaded only when none is available; when the PlayerPrefs key
            // leads to theme data, its stored active index is then applied.
            if (ThemeData == null && LoadThemeData()) ActiveThemeIndex = ThemeData.ActiveThemeIndex;
        }

        /// <summary>
        /// Expects a line item built by ThemeLineItem, because every lookup goes by the element
        /// names set there; renaming either side breaks the binding. index must be valid for
        /// Themes.
        /// </summary>
        private void BindLineItem(VisualElement lineItem, int index) {
            var themeName = lineItem.Q<Label>("ThemeSettingsFormLineItemNameLabel");
            themeName.text = _themeData.Themes[index].name;


            lineItem.Q<Label>("ThemeSettingsFormLineItemDescriptionLabel").text = _themeData.Themes[index].description;
            lineItem.Q<VisualElement>("ThemeSettingsFormLineItemImage").style.backgroundImage =
                _themeData.Themes[index].icon;

            // Each rebuild creates new line items, so each button carries a single handler. A
            // click first makes the window returned by GetFirstOfType the active one, then sets
            // the theme, which rebuilds the list.
            lineItem.Q<Button>("ThemeSettingsFormLineItemSetActiveButton").clicked += () => {
                WindowFrameController.Instance.SetActiveWindow(GetFirstOfType<WindowFrame>());
                ActiveThemeIndex = index;
            };
            // The active theme's button is disabled, so that theme cannot be applied again.
            lineItem.Q<Button>("ThemeSettingsFormLineItemSetActiveButton").SetEnabled(!(index == ActiveThemeIndex));


            if (index == ActiveThemeIndex) lineItem.AddToClassList("active");
            else lineItem.RemoveFromClassList("active");


            // The default theme gets a marker class and a " (Default)" suffix, so a theme named
            // "Dark" shows as "Dark (Default)".
            if (_themeData.Themes[index].isDefault) {
                lineItem.AddToClassList("default-theme");
                themeName.text = _themeData.Themes[index].name + " (Default)";
            }
            else {
                lineItem.RemoveFromClassList("default-theme");
            }
        }

        /// <summary>
        /// With automatic visibility, the vertical scroller appears only when the items exceed the
        /// visible height.
        /// </summary>
        private void CreateThemesList() {
            _themesList = new ScrollView {
                name = "ThemesList",
                style = {
                    flexDirection = FlexDirection.Column,
                    flexGrow = 1,
                    flexShrink = 1,
                    minHeight = 100
                },
                verticalScrollerVisibility = ScrollerVisibility.Auto
            };

            _themesList.AddToClassList("theme-settings-form__themes-list");
            RebuildThemeList();
        }

        private void RebuildThemeList() {
            _themesList.Clear();
            // Reading ThemeData refreshes _themeData from the controller, so the loop below uses
            // current data.
            if (ThemeData == null) {
                var noDataLabel =
                    new Label("No Theme data selected, please use assign one in the Theme Manager");
                noDataLabel.AddToClassList("theme-settings-form__no-data-label");
                _themesList.Add(noDataLabel);
                return;
            }

            // One line item is added per theme. An empty Themes list yields an empty scroll view
            // without the no-data label.
            for (var i = 0; i < _themeData.Themes.Count; i++) {
                var line = new ThemeLineItem();
                BindLineItem(line, i);
                _themesList.Add(line);
            }
        }

        private bool LoadThemeData() {
            // PlayerPrefs.GetString returns an empty string for a missing key, which the emptiness
            // check treats as nothing to load.
            if (PlayerPrefs.GetString("WindowFrameworkThemeManager") is { } themeManagerPath && !string.IsNullOrEmpty(themeManagerPath)) {
                // Assigning through the property also rebuilds the list.
                ThemeData = Resources.Load<WindowFrameThemeData>(themeManagerPath);
                // False when no theme data came of it, as when Resources.Load finds nothing at the
                // stored path.
                return ThemeData != null;
            }

            return false;
        }

        /// <summary>
        /// One row holds the icon on the left, a column with the name and description in the
        /// middle, and the Set Active button on the right.
        /// </summary>
        private class ThemeLineItem : VisualElement {
            public ThemeLineItem() {
                name = "ThemeSettingsFormLineItem";
                style.flexDirection = FlexDirection.Row;
                style.flexShrink = 0;
                AddToClassList("theme-settings-form__line-item");

                // The wrapper grows to fill the row and centres its children vertically.
                var lineWrapper = new VisualElement {
                    name = "LineWrapper",
                    style = {
                        flexDirection = FlexDirection.Row,
                        flexGrow = 1,
                        flexShrink = 1,
                        alignItems = Align.Center
                    }
                };
                Add(lineWrapper);

                var iconElement = new VisualElement {
                    name = "ThemeSettingsFormLineItemImage",
                    style = {
                        flexShrink = 0
                    }
                };

                var textContainer = new VisualElement {
                    style = {
                        flexGrow = 1,
                        flexDirection = FlexDirection.Column
                    }
                };
                textContainer.AddToClassList("theme-settings-form__line-item-text-container");

                var themeName = new Label {
                    name = "ThemeSettingsFormLineItemNameLabel",
                    style = {
                        flexGrow = 0,
                        unityTextAlign = TextAnchor.MiddleLeft
                    }
                };
                textContainer.Add(themeName);

                themeName.AddToClassList("theme-settings-form__line-item-name-label");

                var themeDescription = new Label {
                    name = "ThemeSettingsFormLineItemDescriptionLabel",
                    style = {
                        flexGrow = 1
                    }
                };
                textContainer.Add(themeDescription);
                themeDescription.AddToClassList("theme-settings-form__line-item-description-label");

                var buttonContainer = new VisualElement {
                    name = "ThemeSettingsFormLineItemButtonsContainer",
                    style = {
                        flexShrink = 0,
                        flexGrow = 0,
                        alignContent = Align.Center,
                        alignItems = Align.Center,
                        justifyContent = Justify.Center
                    }
                };
                buttonContainer.AddToClassList("theme-settings-form__line-item-buttons-container");

                var setActiveButton = new Button {
                    name = "ThemeSettingsFormLineItemSetActiveButton",
                    text = "Set Active"
                };
                var setActiveButtonListElement = setActiveButton as VisualElement;

                buttonContainer.Add(setActiveButtonListElement);
                setActiveButtonListElement.AddToClassList("theme-settings-form__line-item-button");

                lineWrapper.Add(iconElement);
                lineWrapper.Add(textContainer);
                lineWrapper.Add(buttonContainer);
            }
        }
    }
}
