/*
 * Builds a demo window whose left pane lists the pages of a DemoPageData asset and whose right
 * pane shows the selected page's UXML template. Setting DemoPageData runs Initialize, which wires
 * the list's row factory and binder and then shows page 0. Every page shown goes through LoadPage,
 * whether it comes from Initialize, a row click or the SelectedPage setter. LoadPage clears the
 * right pane, attaches the new template, hooks context menus onto named icons in it and syncs the
 * list selection. The pickaxe flag is shared state read and written by those menu closures, and
 * two helpers assemble a standalone help panel from styled elements.
 */
using CALRERA.WindowFramework.Manipulators;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;
using UnityEngine.UIElements.UIR;

namespace CALRERA.WindowFramework.Demo
{
    [UxmlElement]
    public partial class UXMLBasedDemoWindow : WindowFrame
    {
        [SerializeField]
        private DemoPageData _demoPageData;

        /// <summary>
        /// Assigning a non-null asset reruns Initialize, which rebuilds the menu and jumps back to
        /// page 0. Assigning null only logs an error and leaves the menu and the shown page as they
        /// were.
        /// </summary>
        [UxmlAttribute]
        public DemoPageData DemoPageData
        {
            get => _demoPageData;
            set
            {
                _demoPageData = value;
                if (_demoPageData != null)
                {
                    Initialize();
                }
                else
                {
                    Debug.LogError("DemoPageData is null");
                }
            }
        }

        /// <summary>
        /// Reads the list's selectedIndex, which is -1 when no row is selected. Writing goes
        /// through LoadPage, so setting it both shows that page and selects its row, and the value
        /// must be a valid index into pages.
        /// </summary>
        public int SelectedPage
        {
            get => _menu.selectedIndex;
            set => LoadPage(value);
        }

        private TwoPaneSplitView _menuSplitView;
        private ScrollView _rightContent;
        private ListView _menu;
        /// <summary>
        /// Captured by the pickaxe context-menu closures built in FindContextDemos. Because it is a
        /// field, it keeps its value across page loads and menu rebuilds.
        /// </summary>
        private bool pickaxeEquiped = false;

        /// <summary>
        /// Builds the fixed layout only: window options, then a split view with the menu list on
        /// one side and a scroll view for page content on the other.
        /// </summary>
        public UXMLBasedDemoWindow()
        {
            Title = "Example UXML Based Help";

            AllowClose = true;
            AllowMove = true;
            AllowResize = true;
            AllowLock = true;
            Locked = false;

            MinWidth = 500f;
            MinHeight = 330f;
            DefaultWidth = 900f;
            DefaultHeight = 530f;

            StartPosition = WindowFramePosition.Center;

            AllowMultipleInstances = false;


            // The fixed pane starts 260 units wide, and the menu list is added to the split view
            // first, so it is that fixed left pane.
            _menuSplitView = new TwoPaneSplitView
            {
                fixedPaneInitialDimension = 260,
                style =
                {
                    flexGrow = 1,
                    height = new StyleLength(Length.Percent(100))
                }
            };
            _menuSplitView.AddToClassList("help-menu-split-view");

            // Letting Content grow is what allows the split view's 100% height to fill the window
            // body.
            Content.style.flexGrow = 1;
            Content.Add(_menuSplitView);            

            _rightContent = new ScrollView
            {
                name = "helpContentScrollView",
                style =
                {
                    flexGrow = 1,
                    minWidth = 250,
                    height = new StyleLength(Length.Percent(100)),
                    whiteSpace = WhiteSpace.Normal
                }
            };

            _menu = new ListView
            {
                name = "helpMenuListView",
                style =
                {
                    flexGrow = 1,
                    height = new StyleLength(Length.Percent(100))
                }
            };

            _menuSplitView.Add(_menu);
            _menuSplitView.Add(_rightContent);

            // _demoPageData is still unset at this point, so this call returns without effect. The
            // menu and the first page appear once the DemoPageData setter receives an asset.
            Initialize();
        }

        /// <summary>
        /// Proceeds only when data exists with at least one page. A null asset makes the lifted
        /// comparison false, and an empty list fails it too, so LoadPage(0) is never reached with
        /// zero pages.
        /// </summary>
        private void Initialize()
        {
            if (DemoPageData?.pages.Count > 0)
            {
                CreateMenu();
                LoadPage(0);
            }
        }

        /// <summary>
        /// Must run after a page is attached to _rightContent, because this.Q searches the window's
        /// whole tree for the named icons. Each call builds fresh configs and manipulators, and a
        /// page that lacks either name gets no menu for it.
        /// </summary>
        private void FindContextDemos()
        {
            // Q returns the first element with that name, so the test and the fetch resolve to the
            // same element.
            if (this.Q<VisualElement>("LeftClickIcon") != null) {
                VisualElement iconSquare = this.Q<VisualElement>("LeftClickIcon");
                ContextMenuConfig config = new ContextMenuConfig {
                    Title = "Frosty Beer",
                    Items = new List<ContextMenuItem> {
                        new ContextMenuItem("Drink Beer", () => Debug.Log("Drink Beer Clicked"), () => true),
                        new ContextMenuItem("Crush can on forehead", () => Debug.Log("Ouch, now you have a can sized ring on your forehead"), () => true)
                    }
                };
                // LeftClickIcon opens its menu with the left mouse button, RightClickIcon with the
                // right.
                iconSquare.AddManipulator(new ContextMenuActivator(config, (int)MouseButton.RightMouse, MouseButton.LeftMouse));
            }

            if (this.Q<VisualElement>("RightClickIcon") != null) {
                VisualElement iconSquare = this.Q<VisualElement>("RightClickIcon");
                // The equip and unequip actions flip pickaxeEquiped. The extra delegates read the
                // field each time they are invoked, so after Equip Pickaxe runs they see true
                // until Unequip Pickaxe runs.
                ContextMenuConfig config = new ContextMenuConfig {
                    Title = "Trusty Pickaxe",
                    Items = new List<ContextMenuItem> {
                        new ContextMenuItem("Equip Pickaxe", () => { pickaxeEquiped = true; Debug.Log("Equip Pickaxe Clicked"); }, () => true, () => {return pickaxeEquiped; }, () => {return pickaxeEquiped;}),
                        new ContextMenuItem("Unequip Pickaxe", () => { pickaxeEquiped = false; Debug.Log("Unequip Pickaxe Clicked"); }, () => true, () => { return !pickaxeEquiped; }, () => { return !pickaxeEquiped; }),
                        new ContextMenuItem("Dig a hole", () => Debug.Log("Dig a hole clicked"), () => true, () => { return !pickaxeEquiped; })
                    }
                };
                iconSquare.AddManipulator(new ContextMenuActivator(config, (int)MouseButton.RightMouse, MouseButton.RightMouse));
            }
        }
        
        /// <summary>
        /// index must lie within _demoPageData.pages. The steps run in a set order: clear the old
        /// page, instantiate and attach the new template, search it for context-menu icons, then
        /// sync the list selection.
        /// </summary>
        private void LoadPage(int index)
        {
            // Clearing happens before the null check, so with no data the right pane ends up empty
            // rather than still showing the previous page.
            _rightContent.Clear();

            if (_demoPageData == null)
            {
                Debug.LogError("DemoPageData is null, make sure you passed it in when creating the window.");
                return;
            }

            TemplateContainer page = _demoPageData.pages[index].page.Instantiate();
            // Tooltips are applied to the freshly instantiated tree before it is added to the
            // scroll view.
            WindowFrameController.ApplyTooltips(page);
            _rightContent.Add(page);
            FindContextDemos();
            // Keeps the highlighted row in step when the page was chosen through SelectedPage or
            // Initialize rather than by a click. Rebuild then recreates the rows, and bindItem
            // reassigns each row's index.
            _menu.SetSelection(index);
            _menu.Rebuild();
        }

        /// <summary>
        /// Sets the row factory, row binder, row height and items source, and the row count follows
        /// pages.Count. For example, with three pages the row bound to index 2 stores 2 in
        /// userData, and clicking it calls LoadPage(2).
        /// </summary>
        private void CreateMenu()
        {
            _menu.name = "helpMenu";
            // A row is a plain VisualElement with one styled Label child. bindItem finds that
            // Label with Q, so the Label has to stay inside the entry.
            this._menu.makeItem = () =>
            {
                var entry = new VisualElement();
                entry.AddToClassList("help-menu-item");
                var label = new Label();
                label.AddToClassList("help-menu-item--label");
                entry.Add(label);
                // Each row gets its one click handler here; it loads the page of the index that
                // bindItem last gave the row.
                entry.AddManipulator(new Clickable(() => LoadPage((int)entry.userData)));

                return entry;
            };

            _menu.bindItem = (element, index) =>
            {
                VisualElement visualElement = element;
                var label = visualElement.Q<Label>();
                // index is a position in itemsSource, which is this same pages list, so the lookup
                // and the list always agree.
                DemoPages page = _demoPageData.pages[index];
                // bindItem runs every time a row is rebound, so a recycled row only takes its new
                // index, and its click loads the page for that index.
                visualElement.userData = index;
                // A row without a Label keeps its text unset.
                if (label != null)
                {
                    label.text = page.menuText;
                }
            };

            _menu.fixedItemHeight = 60f;

            // Guards the itemsSource assignment. Initialize only calls this method when data is
            // present.
            if (_demoPageData != null)
            {
                _menu.itemsSource = _demoPageData.pages;
            }
        }

        /// <summary>
        /// Returns a column made of a header row (logo, title, subtitle, link row) followed by a
        /// bordered body. The body holds intro text, link lines and a framed asset logo. Images
        /// load from Resources paths, and Resources.Load returns null when an asset is missing.
        /// </summary>
        private VisualElement CreateHelpUI()
        {
            // Create a container for the help content
            var contentContainer = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Column,
                    flexGrow = 1,
                }
            };

            VisualElement headerContainer = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row,
                }
            };

            Texture2D sqLogo = Resources.Load<Texture2D>("WindowFramework/Images/gwlogo-v4-512");
            var logoSquare = new VisualElement
            {
                style =
                {
                    minWidth = 100,
                    minHeight = 100,
                    width = 100,
                    height = 100,
                    marginLeft = 5,
                    backgroundImage = sqLogo
                }
            };
            headerContainer.Add(logoSquare);

            VisualElement headerLabelsContainer = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Column,
                    marginTop = 5
                }
            };
            headerContainer.Add(headerLabelsContainer);

            Label titleLabel = new Label("Example Studio")
            {
                style =
                {
                    fontSize = 28,
                    marginLeft = 5,
                    unityFontStyleAndWeight = FontStyle.Bold,
                }
            };
            headerLabelsContainer.Add(titleLabel);

            Label subtitleLabel = new Label("Window Framework for Unity UI Toolkit")
            {
                style =
                {
                    fontSize = 20,
                    marginLeft = 10,
                    unityFontStyleAndWeight = FontStyle.Bold,
                }
            };
            headerLabelsContainer.Add(subtitleLabel);

            VisualElement linkContainer = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row,
                    justifyContent = Justify.FlexStart,
                    alignItems = Align.Center
                }
            };

            Button websiteButton = new Button(() => { Application.OpenURL("https://www.examplestudio.example/"); })
            {
                text = "Open Website",
                style =
                {
                    marginLeft = 5,
                    paddingLeft = 10,
                    paddingRight = 10,
                    paddingTop = 5,
                    paddingBottom = 5
                }
            };

            Label websiteLink = new Label()
            {
                text = "<a href=\"https://www.examplestudio.example/\" title=\"Open the Example Studio Website\">https://www.examplestudio.example</a>",
                style =
                {
                    marginLeft = 10,
                    unityFontStyleAndWeight = FontStyle.Bold,
                    fontSize = 14
                }
            };

            // The link label is added before the button, so it sits to the button's left in the
            // row.
            linkContainer.Add(websiteLink);
            linkContainer.Add(websiteButton);
            headerLabelsContainer.Add(linkContainer);

            contentContainer.Add(headerContainer);

            // This is a plain VisualElement with hidden overflow, so content taller than it is
            // clipped rather than scrolled.
            var scrollView = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Column,
                    flexGrow = 1,
                    borderTopWidth = 1,
                    borderTopColor = Color.grey,
                    paddingTop = 10,
                    paddingBottom = 10,
                    paddingLeft = 10,
                    paddingRight = 10,
                    overflow = Overflow.Hidden
                }
            };
            contentContainer.Add(scrollView);

            var contentLabel = new Label("Help Content")
            {
                style =
                {
                    fontSize = 18,
                    unityFontStyleAndWeight = FontStyle.Bold,
                    marginBottom = 10
                }
            };
            scrollView.Add(contentLabel);

            var contentText = new Label(
                "We are here if you need help with one of our assets.\nBelow are several self-help locations to get you started.\nIf you still need help, you can call us at: <b>(555) 555-0100</b> Mon-Fri 10am-4pm PST")
            {
                style =
                {
                    flexWrap = Wrap.Wrap,
                    whiteSpace = WhiteSpace.Normal,
                    marginBottom = 10,
                    marginLeft = 5
                }
            };
            scrollView.Add(contentText);

            // Each call adds one bold-label-plus-link row, and the rows appear in the order
            // listed.
            scrollView.Add(CreateHelpLine("Online Documentation: ", "https://www.examplestudio.example/window-framework-for-ui-toolkit/"));
            scrollView.Add(CreateHelpLine("Online Support: ", "https://www.examplestudio.example/support"));
            scrollView.Add(CreateHelpLine("Email Support: ", "mailto:support@examplestudio.example"));
            scrollView.Add(CreateHelpLine("Twitter: ", "https://twitter.com/ExampleStudio"));
            scrollView.Add(CreateHelpLine("YouTube Channel: ", "https://www.youtube.com/@ExampleStudio"));

            var othersAssetsLabel = new Label
            {
                text = "Check out our other assets:",
                style =
                {
                    fontSize = 18,
                    unityFontStyleAndWeight = FontStyle.Bold,
                    marginTop = 10,
                }
            };
            scrollView.Add(othersAssetsLabel);

            VisualElement otherAssetsContainer = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row,
                    justifyContent = Justify.Center,
                    borderTopWidth = 1,
                    borderBottomWidth = 1,
                    borderLeftWidth = 1,
                    borderRightWidth = 1,
                    borderBottomLeftRadius = 10,
                    borderBottomRightRadius = 10,
                    borderTopLeftRadius = 10,
                    borderTopRightRadius = 10,
                    borderBottomColor = Color.grey,
                    borderRightColor = Color.grey,
                    borderLeftColor = Color.grey,
                    borderTopColor = Color.grey,
                    paddingTop = 10,
                    paddingBottom = 10,
                    paddingLeft = 10,
                    paddingRight = 10,
                    overflow = Overflow.Hidden
                }
            };
            scrollView.Add(otherAssetsContainer);

            VisualElement assetLogo = new VisualElement
            {
                style =
                {
                    width = 128,
                    height = 128,
                    marginLeft = 10,
                    marginRight = 10,
                    backgroundImage = Resources.Load<Texture2D>("WindowFramework/Images/window-framework-logo-v2")
                }
            };
            // MouseDownEvent fires for any mouse button and the handler does not check which one.
            // Any press on the logo opens a fixed web address through Application.OpenURL.
            assetLogo.RegisterCallback<MouseDownEvent>(evt =>
            {
                Application.OpenURL("https://prf.hn/l/AFFILIATE_LINK_ID/");
            });
            otherAssetsContainer.Add(assetLogo);

            return contentContainer;
        }

        /// <summary>
        /// Wraps one rich-text Label in a centred row. For a label X and a link L, the text is X in
        /// bold, then a colon, then an anchor whose target and visible text are both L.
        /// </summary>
        private VisualElement CreateHelpLine(string label, string link)
        {
            var lineContainer = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row,
                    alignItems = Align.Center,
                    alignContent = Align.Center,
                    marginTop = 5
                }
            };

            var linkLabel = new Label
            {
                text = $"<b>{label}</b>: <a href=\"{link}\">{link}</a>",
                style =
                {
                    alignContent = Align.Center,
                    fontSize = 14
                }
            };

            lineContainer.Add(linkLabel);

            return lineContainer;
        }
    }
}
