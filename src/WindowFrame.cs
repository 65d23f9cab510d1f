/*
 * Builds an absolutely positioned UI Toolkit window with three parts: a header holding the title,
 * a lock indicator and an options menu; a scrolling content area; and a footer holding a toolbar
 * area and a resize handle. The frame keeps its size, position and state in step with the shared
 * WindowFrameController. The constructor builds the layout hidden and registers a one-shot
 * geometry callback. That callback either loads remembered size and position or falls back to
 * default size and a start anchor, and SetOpeningPosition then makes the frame visible. Later
 * geometry changes are debounced until the frame has been still for a second, then saved under a
 * key made of runtime type, parent object id and window id. Full screen, lock, show, hide and
 * close change styles and flags and schedule a save, while the static added and removed events
 * report frames coming and going.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;
using CALRERA.WindowFramework.Manipulators;
using System;
using System.Threading.Tasks;

/* 
This class defines a Unity UI Toolkit element that represents a resizable, draggable window frame. 
The window frame can be placed at a screen edge, corner or center, switched to fullscreen, locked and closed, and can contain custom styled content, a header and a footer with a toolbar area.
Its layout consists of a header area for the title and control buttons, a content area for the main window content, a footer area containing a toolbar area, and a resize area.
You can configure its appearance with standard StyleSheets, which are the same as those used by UIElements.
*/

namespace CALRERA.WindowFramework{
    /// <summary>
    /// The setters of the [UxmlAttribute] properties below run on an already constructed frame, so
    /// they can reach _header, _footer, _resizeArea and _lockIndicator directly without null
    /// checks.
    /// </summary>
    [UxmlElement]
    public class WindowFrame : VisualElement
    {
        private string _title = "Window Title";
        private bool _active = true;
        private bool _allowLock = true;
        private bool _allowResize = true;
        private bool _showFooter = true;
        private bool _showHeader = true;
        private float _minWidth = 50;
        private float _minHeight = 50;
        private Color _resolvedHeaderBgColor;
        private Color _resolvedHeaderBgColorInactive;
        private Label _titleLabel = new Label();
        /// <summary>
        /// Both this field and _lockIndicator start as Buttons, but WindowFrameHeader replaces them
        /// with plain VisualElements during construction.
        /// </summary>
        private VisualElement _optionsMenu = new Button();
        private VisualElement _lockIndicator = new Button();
        private VisualElement _resizeArea = new VisualElement();
        /// <summary>
        /// The parent object id is the middle part of the memory key, so the same WindowId under
        /// two parent ids is stored as two separate entries.
        /// </summary>
        private string _parentObjectId;
        private bool _locked = false;
        private bool _fullScreen = false;
        /// <summary>
        /// Set when remembered position data is applied, so that later SetOpeningPosition calls
        /// leave that position alone unless LockedToStartPosition is on.
        /// </summary>
        private bool _overrideStartPosition = false;
        /// <summary>
        /// True while a WaitForIdle loop is running, so further moves only push _lastMoveTime
        /// forward instead of starting more loops.
        /// </summary>
        private bool _waitingForIdle = false;
        /// <summary>
        /// _origWidth through _origY hold the inline size and position captured on entering full
        /// screen, and are written back on leaving it.
        /// </summary>
        private float _origWidth;
        private float _origHeight;
        private float _origX;
        private float _origY;
        /// <summary>
        /// Time.time of the most recent geometry change; WaitForIdle measures its one-second quiet
        /// period from this value.
        /// </summary>
        private float _lastMoveTime;
        private float _origBorderTLRadius;
        private float _origBorderTRRadius;
        private float _origBorderBLRadius;
        private float _origBorderBRRadius;
        /// <summary>
        /// The resize and move permissions as they were before full screen, restored when full
        /// screen ends.
        /// </summary>
        private bool _origAllowResize;
        private bool _origAllowMove;
        private VisualElement _content;
        private VisualElement _footer;
        private VisualElement _footerToolbar;
        private VisualElement _footerToolbarArea;
        private VisualElement _header;
        private List<StyleSheet> _styleSheet;
        /// <summary>
        /// The last rect seen by the geometry callbacks, so that an event reporting an identical
        /// position and size is ignored.
        /// </summary>
        private Vector2 _lastPosition;
        private Vector2 _lastSize;
        /// <summary>
        /// The anchor that SetOpeningPosition places the window at.
        /// </summary>
        private WindowFramePosition _selectedPosition;
        /// <summary>
        /// Stays null until ContextMenuConfig is first read, which then builds the default menu.
        /// </summary>
        private  ContextMenuConfig _contextMenuConfig;
        /// <summary>
        /// While true, SetFullScreenMode refuses every change, so the window cannot leave full
        /// screen through Fullscreen or the context menu.
        /// </summary>
        private bool _lockedFullScreen;
        private bool _lockedToStartPosition = false;

        private static readonly CustomStyleProperty<Color> s_CustomColor =
            new CustomStyleProperty<Color>("--windowFrame__header-background-color");
        
        /// <summary>
        /// These events are static, so one subscription hears about every frame; Added is raised
        /// from RegisterCallbacks during construction, and Removed on detach or Close.
        /// </summary>
        public static event Action<WindowFrame> OnWindowFrameAdded;
        public static event Action<WindowFrame> OnWindowFrameRemoved;
        
        #region Uxml Attributes

            //uxml common settings
            [UxmlAttribute] public string WindowId { get; set; } // Unique identifier for the window
            [UxmlAttribute]
            public string ParentObjectId {
                get => _parentObjectId;
                set { _parentObjectId = value; }
            }
            /// <summary>
            /// Setting this does not move the window by itself; the value is read when
            /// SetOpeningPosition's scheduled action runs.
            /// </summary>
            [UxmlAttribute]
            public WindowFramePosition StartPosition {
                get => _selectedPosition;
                set { _selectedPosition = value; }
            }
            [UxmlAttribute]
            public bool LockedToStartPosition {
                get => _lockedToStartPosition;
                // Turning this on re-anchors the window right away through the scheduler. It also
                // makes every later move, resize or screen size change snap back to the anchor,
                // and makes LoadWindowData ignore remembered data.
                set { _lockedToStartPosition = value; if (value) { SetOpeningPosition(); } }
            }
            /// <summary>
            /// When false, SaveWindowData returns at once and LoadWindowData uses the defaults.
            /// </summary>
            [UxmlAttribute] public bool WindowMemoryEnabled { get; set; } = false; // Default window frame memory setting
            /// <summary>
            /// Read by HandleMultipleInstanceCheck only in play mode.
            /// </summary>
            [UxmlAttribute] public bool AllowMultipleInstances { get; set; } = true; // Default for allowing multiple instances of window
            
            [UxmlAttribute]
            public bool Fullscreen {
                get => _fullScreen;
                // Writing this goes through SetFullScreenMode, so nothing happens when full screen
                // is disallowed, the window is locked or LockedFullscreen is on, and the getter
                // keeps reporting the old state.
                set => SetFullScreenMode(value);
            }
            [UxmlAttribute] public bool AllowFullscreen { get; set; } = true; // Allow fullscreen mode
            [UxmlAttribute]
            public bool LockedFullscreen {
                get => _lockedFullScreen;
                set
                {
                    // Fullscreen is switched on before the flag is stored, because
                    // SetFullScreenMode returns early once LockedFullscreen is already true.
                    // Setting false only clears the flag and leaves the window in full screen.
                    if (value) Fullscreen = true;
                    _lockedFullScreen = value;
                }
            }
            [UxmlAttribute]
            public string Title {
                get => _title;
                // Also updates the header label, so a title set after construction shows at once.
                set { _title = value; _titleLabel.text = _title; }
            }
            [UxmlAttribute] public float MinWidth {
                get => _minWidth;
                // The field starts at 50, but it reaches the inline style only when this setter
                // runs; until then the constructor's minimum of 20 applies. MinHeight works the
                // same way.
                set
                {
                    _minWidth = value;
                    style.minWidth = new StyleLength(_minWidth);
                }
            } // Minimum width of the window
            [UxmlAttribute]
            public float MinHeight {
                get => _minHeight;
                set
                {
                    _minHeight = value;
                    style.minHeight = new StyleLength(_minHeight);
                }
            } // Minimum height of the window
            /// <summary>
            /// Used when no remembered size is applied. It is also the fallback width on leaving
            /// full screen when no inline width had been captured; DefaultHeight plays the same
            /// part for height.
            /// </summary>
            [UxmlAttribute] public float DefaultWidth { get; set; } = 300f; // Default width of the window
            [UxmlAttribute] public float DefaultHeight { get; set; } = 300f;  // Default height of the window
            [UxmlAttribute]
            public List<StyleSheet> StyleSheet {
                get => _styleSheet;
                // An empty list clears every sheet on the element, including the controller's
                // theme sheets. Otherwise the previous list's sheets are removed and the new ones
                // are added. If that throws and a controller exists, the controller's current
                // theme replaces all sheets and becomes the stored list; the error is logged
                // either way.
                set
                {
                    if (value.Count <= 0)
                    {
                        styleSheets.Clear();
                    }
                    try
                    {
                        UpdateTheme(value, _styleSheet);
                        _styleSheet = value;
                    }
                    catch (Exception e)
                    {
                        if (WindowFrameController.Instance)
                        {
                            _styleSheet = WindowFrameController.Instance.CurrentThemeStylesheets;
                            styleSheets.Clear();
                            UpdateTheme(_styleSheet, null);
                        }
                        Debug.LogError("Error loading style sheet: " + e);
                    }
                }
            }
            
            //uxml UI settings
            [UxmlAttribute]
            public bool Active {
                get => _active;  // True when the window is focused/active
                // Setting this only changes the header and title opacity, to 1 when active and 0.7
                // when not, and then requests a repaint.
                set
                {
                    _active = value;
                    SetHeaderFade();
                    MarkDirtyRepaint();
                }
            }
            [UxmlAttribute]
            public bool ShowHeader {
                get => _showHeader;
                // Hiding the header both disables it and removes it from layout. The drag,
                // double-click and options menu manipulators sit on the header and its children,
                // so a hidden header cannot be used to move the window or open its menu by mouse.
                set
                {
                    _showHeader = value;
                    _header.SetEnabled(value);
                    _header.style.display = value? DisplayStyle.Flex : DisplayStyle.None;
                }
            }  // Show the header bar
            [UxmlAttribute]
            public bool ShowFooter {
                get => _showFooter;
                set
                {
                    _showFooter = value;
                    _footer.SetEnabled(value);
                    _footer.style.display = value? DisplayStyle.Flex : DisplayStyle.None;
                }
            }  // Show the footer bar
            [UxmlAttribute]
            public bool AllowResize {
                get => _allowResize;  // Allow resizing by dragging
                // SetFullScreenMode also rewrites this property, turning it off on entry and
                // restoring the saved value on exit.
                set
                {
                    _allowResize = value;
                    _resizeArea.SetEnabled(value);
                    _resizeArea.style.display = value? DisplayStyle.Flex : DisplayStyle.None;
                }
            }
            [UxmlAttribute] public bool AllowClose { get; set; } = true;  // Allow closing by context menu
            /// <summary>
            /// Saved and cleared on entering full screen, and restored on leaving it.
            /// </summary>
            [UxmlAttribute] public bool AllowMove { get; set; } = true;   // Allow moving by dragging
            [UxmlAttribute]
            public bool AllowLock {
                get => _allowLock;    // Allow locking option
                // Hides and disables the lock indicator. Through the context menu predicates it
                // also hides both the Lock and Unlock entries.
                set
                {
                    _allowLock = value;
                    _lockIndicator.style.display = value? DisplayStyle.Flex : DisplayStyle.None;
                    _lockIndicator.SetEnabled(value);
                }
            }

            /// <summary>
            /// Locking hides the resize handle only when resizing is allowed, so unlocking cannot
            /// reveal a handle that AllowResize turned off. A locked window also refuses
            /// CloseWindow unless forced, and refuses full screen changes.
            /// </summary>
            [UxmlAttribute]
            public bool Locked {
                get => _locked;  // True when the window has been locked ( for closing)
                set
                {
                    _locked = value;
                    if (AllowResize)
                    {
                        _resizeArea.style.display = value? DisplayStyle.None : DisplayStyle.Flex;
                        _resizeArea.SetEnabled(!value);
                    }
                    if (value)
                    {
                        _lockIndicator.AddToClassList("windowFrameLocked");
                    }
                    else
                    {
                        _lockIndicator.RemoveFromClassList("windowFrameLocked");
                    }
                }
            }
            [UxmlAttribute]
            public string OptionsMenuTooltip {
                get => _optionsMenu.tooltip;
                set => _optionsMenu.tooltip = value;
            }
            [UxmlAttribute]
            public string ResizeAreaTooltip {
                get => _resizeArea.tooltip;
                set => _resizeArea.tooltip = value;
            }

        #endregion   
            
        #region Accessible Properties
            
            public  ContextMenuConfig ContextMenuConfig
            {
                // The config is built on first read so that its default items can capture this
                // frame. RegisterCallbacks hands the object it reads to the options menu
                // manipulator, so a different config assigned after that scheduled step does not
                // reach that manipulator.
                get
                {
                    if (_contextMenuConfig == null)
                    {
                        _contextMenuConfig = ContextMenuDefaultConfig();
                    }
                    return _contextMenuConfig;
                }
                set => _contextMenuConfig = value;
            }    
            
            public VisualElement Content {
                get => _content;
                // Removes every current child of the content ScrollView and adds the new element.
                // The children are first copied to a list so the loop does not remove from the
                // collection it is iterating.
                set
                {
                    if (_content.childCount > 0)
                    {
                        var childrenToRemove = new List<VisualElement>();
                        childrenToRemove.AddRange(_content.Children());
                        foreach (var ve in childrenToRemove)
                        {
                            _content.Remove(ve);
                        }
                    }
                    _content.Add(value);
                    if (WindowFrameController.Instance)
                    {
                        // Tooltips are applied to the new content only when a controller instance
                        // exists.
                        WindowFrameController.ApplyTooltips(_content);
                    }
                }
            } // Main content area of window (inserted as preset uxml, written code, or defined by a layout class)
            public VisualElement FooterToolbar {
                get => _footerToolbar;
                // Assigning null empties the toolbar area and leaves it empty; any other value
                // replaces what was there.
                set
                {
                    _footerToolbar = value;
                    if (_footerToolbarArea.childCount > 0)
                    {
                        var childrenToRemove = new List<VisualElement>();
                        childrenToRemove.AddRange(_footerToolbarArea.Children());
                        foreach (var ve in childrenToRemove)
                        {
                            _footerToolbarArea.Remove(ve);
                        }
                    }

                    if (_footerToolbar != null)
                    {
                        _footerToolbarArea.Add(value);
                        if (WindowFrameController.Instance)
                        {
                            WindowFrameController.ApplyTooltips(_footerToolbarArea);
                        }
                    }
                }
            }  // Footer toolbar area (inserted as preset uxml, written code, or defined by a layout class)
        #endregion
       

        #region UI Elements

            /// <summary>
            /// Builds the header row left to right as title, lock indicator and options menu, and
            /// keeps the three children in fields so that Title, AllowLock and Locked can update
            /// them later. The lock indicator ignores picking, so it shows state without taking
            /// clicks, while the options menu does take clicks.
            /// </summary>
            private VisualElement WindowFrameHeader()
            {
                var windowFrameHeader = new VisualElement()
                {
                    name = "windowFrameHeader",
                    pickingMode = PickingMode.Position,
                    usageHints = UsageHints.DynamicTransform,
                    style =
                    {
                        flexGrow = 0,
                        flexShrink = 0,
                        flexDirection = new StyleEnum<FlexDirection>(FlexDirection.Row),
                        justifyContent = new StyleEnum<Justify>(Justify.FlexStart),
                    }
                };
                windowFrameHeader.AddToClassList("windowFrame__header");
                _titleLabel = new Label()
                {
                    name = "windowFrameTitle", text = _title, 
                    pickingMode = PickingMode.Position, 
                    usageHints = UsageHints.DynamicTransform,
                };
                _titleLabel.AddToClassList("windowFrame__title-label");
                _optionsMenu = new VisualElement()
                {
                    name = "windowFrameOptionsMenu", tooltip = "B:Open Options Menu",
                    pickingMode = PickingMode.Position,
                    usageHints = UsageHints.DynamicTransform,
                };
                _optionsMenu.AddToClassList("windowFrame__options-menu");
                _lockIndicator = new VisualElement()
                {
                    name = "windowFrameLockButton",
                    pickingMode = PickingMode.Ignore,
                    usageHints = UsageHints.DynamicTransform,
                };
                _lockIndicator.AddToClassList("windowFrame__lock-indicator");
                windowFrameHeader.Add(_titleLabel);
                windowFrameHeader.Add(_lockIndicator);
                windowFrameHeader.Add(_optionsMenu);
                return windowFrameHeader;
            }
            /// <summary>
            /// The content area is a ScrollView, so elements routed here through contentContainer
            /// land inside its scrolling container.
            /// </summary>
            private VisualElement WindowFrameContent()
            {
                
                // Create a ScrollView
                var scrollView = new ScrollView();
                // Apply the same layout properties to the ScrollView
                ApplyContentStyles(scrollView);
                return scrollView;
            }
        
            /// <summary>
            /// Gives the content area its name and a column layout that grows to fill the space
            /// between the header and footer, which do not grow. The layout wraps and clips
            /// overflow.
            /// </summary>
            private static void ApplyContentStyles(VisualElement newContentContainer)
            {
                newContentContainer.name = "windowFrameContent";
                newContentContainer.style.flexDirection = FlexDirection.Column;
                newContentContainer.style.justifyContent = Justify.FlexStart;
                newContentContainer.style.flexGrow = 1;
                newContentContainer.style.flexWrap = Wrap.Wrap;
                newContentContainer.style.overflow = Overflow.Hidden;
                newContentContainer.style.whiteSpace = WhiteSpace.Normal;
            }

            /// <summary>
            /// The toolbar area grows to take all spare width, and the resize handle sits after it
            /// at the end of the row with a width of at least 15. FooterToolbar is normally still
            /// null here, so the area starts empty; the handle's first display follows
            /// _allowResize.
            /// </summary>
            private VisualElement WindowFrameFooter()
            {
                var windowFrameFooter = new VisualElement(){name = "windowFrameFooter"};
                windowFrameFooter.AddToClassList("windowFrame__footer");
                windowFrameFooter.style.overflow = new StyleEnum<Overflow>(Overflow.Hidden);
                windowFrameFooter.style.flexDirection = new StyleEnum<FlexDirection>(FlexDirection.Row);
                windowFrameFooter.style.justifyContent = new StyleEnum<Justify>(Justify.FlexEnd);
                windowFrameFooter.style.flexGrow = 0;
                
                _footerToolbarArea = new VisualElement();
                _footerToolbarArea.name = "windowFrameFooterToolbar";
                _footerToolbarArea.AddToClassList("windowFrame__footer-toolbar");
                _footerToolbarArea.style.flexGrow = 1;
                _footerToolbarArea.style.justifyContent = new StyleEnum<Justify>(Justify.FlexStart);
                _footerToolbarArea.style.flexDirection = new StyleEnum<FlexDirection>(FlexDirection.Row);
                _footerToolbarArea.style.overflow = new StyleEnum<Overflow>(Overflow.Hidden);
                _footerToolbarArea.style.textOverflow = new StyleEnum<TextOverflow>(TextOverflow.Ellipsis);
                
                if(FooterToolbar != null)
                    _footerToolbarArea.Add(FooterToolbar);
                
                _resizeArea = new VisualElement()
                {
                    tooltip = "B:Click and Drag to resize window", name = "windowFrameResizeArea",
                    style =
                    {
                        minWidth = 15,
                    }
                };
                _resizeArea.AddToClassList("windowFrame__resize-area");
                _resizeArea.style.display = _allowResize ? DisplayStyle.Flex : DisplayStyle.None;
                _resizeArea.style.alignSelf = new StyleEnum<Align>(Align.FlexEnd);
                windowFrameFooter.Add(_footerToolbarArea);
                windowFrameFooter.Add(_resizeArea);
                return windowFrameFooter;
            }     

        #endregion
        
       /// <summary>
       /// The order matters: the layout must exist before RegisterCallbacks attaches manipulators
       /// to _header, _optionsMenu and _resizeArea. The frame stays invisible until
       /// SetOpeningPosition or remembered data makes it visible.
       /// </summary>
       public WindowFrame()
        {
            // In edit mode this check returns at once.
            HandleMultipleInstanceCheck();

            visible = false;
            // A frame with no name takes its runtime type name, so each subclass gets its own
            // default name.
            if(string.IsNullOrEmpty(name))name = GetType().Name;
            AddToClassList("windowFrame");
            pickingMode = PickingMode.Position;
            style.minWidth = 20; style.minHeight = 20;
            style.position = new StyleEnum<Position>(Position.Absolute);
            usageHints = UsageHints.DynamicTransform;
            CreateLayout();
            RegisterCallbacks();
            if (WindowFrameController.Instance)
            {
                // Applies the controller's current theme with no previous sheets to remove.
                UpdateTheme(WindowFrameController.Instance.CurrentThemeStylesheets, null);
                if (WindowFrameController.Instance.TooltipsActive)
                {
                    WindowFrameController.ApplyTooltips(this);
                }
            }
            MarkDirtyRepaint();
        }
    #region Setup
        /// <summary>
        /// Children go in through hierarchy.Add rather than Add, because Add is redirected into the
        /// content area by the contentContainer override.
        /// </summary>
        private void CreateLayout()
        {
           // Create Header and Content areas with specific names
           _header = WindowFrameHeader();
           _content = WindowFrameContent();
           _footer = WindowFrameFooter();
           // Add header and content to the root element
           hierarchy.Add(_header);
           hierarchy.Add(_content);
           hierarchy.Add(_footer);
        }
        
        /// <summary>
        /// Redirects children added to this frame, including those declared inside it in UXML, into
        /// the content ScrollView rather than placing them beside the header and footer. The null
        /// check builds the content area if it is requested before CreateLayout has run.
        /// </summary>
        public override VisualElement contentContainer
        {
            get
            {
                if (_content == null)
                {
                    _content = WindowFrameContent();
                }
                return _content;
            }
        }
        /// <summary>
        /// Acts only in play mode, and only when this frame disallows multiple instances. It counts
        /// frames of exactly the same runtime type in the controller's active list. With more than
        /// one, the first of them is made active and this frame removes itself and returns false,
        /// which stops LoadWindowData.
        /// </summary>
        private bool HandleMultipleInstanceCheck()
        {
            if (!Application.isPlaying) return true;
            if (!AllowMultipleInstances)
            {
                var thisType = GetType();
                var existingInstances = WindowFrameController.Instance.ActiveWindowFrames.FindAll(w => w.GetType() == thisType);
                if (existingInstances.Count > 1)
                {
                    WindowFrameController.Instance.SetActiveWindow(existingInstances[0]);
                    RemoveFromHierarchy();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes only those old sheets that are still present, appends every new one, then
        /// repaints. A null or empty list on either side is skipped, so passing null as oldTheme
        /// simply adds. This method is also subscribed to the controller's theme change event.
        /// </summary>
        private void UpdateTheme(List<StyleSheet> newTheme, List<StyleSheet> oldTheme)
        {
            if (oldTheme != null && oldTheme.Count > 0)
            {
                foreach (var s in oldTheme)
                {
                    if (styleSheets.Contains(s))
                    {
                        styleSheets.Remove(s);
                    }
                }
            }

            if (newTheme != null && newTheme.Count > 0)
            {
                foreach (var s in newTheme)
                {
                    styleSheets.Add(s);
                }
            }
            MarkDirtyRepaint();
        }
        
        private void SetHeaderFade()
        {
            float x = 1;
            if (!_active)
            {
                x = 0.7f;
            }
            _header.style.opacity = x;
            _titleLabel.style.opacity = x;
        }
        /// <summary>
        /// Each item pairs a label and an action with a visibility predicate that reads the frame's
        /// current flags, so one list serves every state. Lock and Unlock both call LockWindow,
        /// which toggles, and only one of them is visible at a time. Close is offered only in play
        /// mode.
        /// </summary>
        private ContextMenuConfig ContextMenuDefaultConfig()
        {
            return new ContextMenuConfig(){

                Title = "Window Options",
                Items = new System.Collections.Generic.List<ContextMenuItem>(){
                    new ContextMenuItem(
                        label: "Fullscreen",
                        action: () => SetFullScreenMode(true),
                        isVisible: () => !Fullscreen && AllowFullscreen && !Locked
                    ),
                    new ContextMenuItem(
                        label: "Restore",
                        action: () => SetFullScreenMode(false),
                        isVisible: () => Fullscreen && AllowFullscreen && !LockedFullscreen && !Locked
                    ),
                    new ContextMenuItem(
                        label: "Lock",
                        action: () => LockWindow(),
                        isVisible: () => !Locked && AllowLock

                    ),
                    new ContextMenuItem(
                        label: "Unlock",
                        action: () => LockWindow(),
                        isVisible: () => Locked && AllowLock

                    ),
                    new ContextMenuItem(),
                    new ContextMenuItem(
                        label: "Close",
                        action: () => CloseWindow(),
                        isVisible: () => AllowClose && Application.isPlaying
                    ),
                },
            };
        }
        
   #endregion

    #region State Management
        
        /// <summary>
        /// Runs after this frame's layout changes. Identical rects are ignored, so layout passes
        /// without movement do not restart the idle timer. With LockedToStartPosition on, any move
        /// or resize is undone by re-anchoring; a geometry change this causes is compared in the
        /// same way.
        /// </summary>
        private void GeometryChangeCallback(GeometryChangedEvent evt)
        {
            Vector2 pos = evt.newRect.position;
            Vector2 sz = evt.newRect.size;
            if (_lastPosition == pos && _lastSize == sz)
            {
                return;
            }
            _lastPosition = pos;
            _lastSize = sz;
            if (LockedToStartPosition)
            {
                SetOpeningPosition();
            }
            OnWindowMove();
        }

        /// <summary>
        /// Debounces saving: every move updates the timestamp, but only the first move of a burst
        /// starts WaitForIdle.
        /// </summary>
        private void OnWindowMove()
        {
            _lastMoveTime = Time.time;
            if (_waitingForIdle) return;
            _waitingForIdle = true;
            WaitForIdle();
        }
        
        /// <summary>
        /// Polls every 100 ms until one second of Time.time has passed since the last move, then
        /// saves once. For example, moves at 2.0 s and 2.5 s keep the loop running until Time.time
        /// reaches 3.5 s. Nothing awaits this async void method, so exceptions are caught and
        /// logged here.
        /// </summary>
        private async void WaitForIdle()
        {
            try
            {
                while (Time.time - _lastMoveTime < 1.0f)
                {
                    await Task.Delay(100);
                }
                _waitingForIdle = false;
                // A window closed during the wait has left its panel and is not saved as open again.
                if (panel != null) SaveWindowData();
            }
            catch (Exception ex)
            {
                Debug.LogError("Error waiting for idle: " + ex.Message);
            }
        }
        
        private void SaveWindowData()
        {
            // Saves with the open flag equal to the frame's current visibility.
            SaveWindowData(visible);
        }
        private void SaveWindowData(bool isOpen)
        {
            // Stores nothing when memory is off, when WindowId is empty, or when the runtime type
            // is the base WindowFrame itself, so only subclasses are remembered. Location and size
            // come from resolvedStyle, which holds computed values, while opacity comes from the
            // inline style. wasOpen is true only when the caller passes open and the frame is also
            // visible.
            if (!WindowMemoryEnabled) return;
            if((string.IsNullOrEmpty(WindowId)) ||GetType().ToString() == "CALRERA.WindowFramework.WindowFrame")return;
            // Concatenating GetType() with a string gives the same text as GetType().ToString(),
            // so this key has the form type|parent|id that LoadWindowData builds.
            var key = GetType()+"|" + _parentObjectId + "|" + WindowId;
            var newWindowData = new WindowFrameData()
            {
                windowId = WindowId,
                parentObjectId = _parentObjectId,
                windowType = GetType().ToString(),
                location = new Vector2(resolvedStyle.left, resolvedStyle.top),
                size = new Vector2(resolvedStyle.width, resolvedStyle.height),
                opacity = style.opacity.value,
                visible = visible,
                locked = Locked,
                wasOpen = isOpen && visible,
                title = _title,
                name = this.name,
                lockedToStartPosition = LockedToStartPosition,
                windowFrameStartPosition = StartPosition,
            };
            // Without a controller the data is built but not stored anywhere.
            if (WindowFrameController.Instance)
            {
                WindowFrameController.Instance.AddOrUpdateWindowData(key, newWindowData);
            }
        }
        
        /// <summary>
        /// Called once, from the first geometry change, when layout values exist. Remembered data
        /// is used only in play mode with memory on, a controller present and the window not locked
        /// to its start position. In that case it sets size, visibility, opacity and position and
        /// marks the start position as overridden. Otherwise the window starts fully opaque, either
        /// at 100% size when already full screen, or at the default size anchored by
        /// SetOpeningPosition.
        /// </summary>
        private bool LoadWindowData()
        {
            if (!HandleMultipleInstanceCheck())
            {
                return false;
            }

            WindowFrameData windowData = null;
            var key = GetType().ToString() + "|" + _parentObjectId + "|" + WindowId;

            if (WindowMemoryEnabled && Application.isPlaying && WindowFrameController.Instance)
            {
                windowData = WindowFrameController.Instance.GetWindowData(key);
            }

            if (windowData != null && WindowMemoryEnabled && !LockedToStartPosition)
            {
                style.width = new StyleLength(windowData.size.x);
                style.height = new StyleLength(windowData.size.y);
                visible = windowData.visible;
                style.opacity = windowData.opacity;
                if (!LockedToStartPosition)
                {
                    style.left = windowData.location.x;
                    style.top = windowData.location.y;
                    _overrideStartPosition = true;
                }
            }
            else
            {
                style.opacity = 1;
                if (_fullScreen)
                {
                    style.width = new StyleLength(Length.Percent(100));
                    style.height = new StyleLength(Length.Percent(100));
                    // SetOpeningPosition is not called in this branch, so visibility is set here
                    // instead.
                    visible = true;
                }
                else
                {
                    style.width = DefaultWidth;
                    style.height = DefaultHeight;
                    SetOpeningPosition();
                }
            }

            // Activation in the controller is deferred by 10 ms through the element's scheduler
            // rather than done inline.
            schedule.Execute(() =>
            {
                if (WindowFrameController.Instance)
                {
                    WindowFrameController.Instance.SetActiveWindow(this);
                }
            }).ExecuteLater(10);
            return true;
        }

        /// <summary>
        /// Clamps the layout rect to the screen. A negative top or left is first set to zero, then
        /// any overhang past the right or bottom edge is taken off left or top. For example, a
        /// window spanning x 900 to 1300 on a 1200-wide screen gets left 800. Only top and left are
        /// written; the size is not changed.
        /// </summary>
        private void KeepOnScreen()
        {
            var windowSize = this.layout;
            float top = windowSize.yMin;
            float left = windowSize.xMin;
            float right = windowSize.xMax;
            float bottom = windowSize.yMax;
            int screenWidth = Screen.width;
            int screenHeight = Screen.height;
            // Ensure the top-left corner stays within bounds
            if (top < 0) top = 0;
            if (left < 0) left = 0;
            if (right > screenWidth)
            {
                float surplus = right - screenWidth;
                left -= surplus;
            }
            if (bottom > screenHeight)
            {
                float surplus = bottom - screenHeight;
                top -= surplus;
            }

            this.style.top = top;
            this.style.left = left;
        }

        /// <summary>
        /// Runs through the scheduler 4 ms later and reads layout at that time. It does nothing
        /// when remembered data placed the window and it is not locked to its start position.
        /// Centered anchors halve the difference between screen and window size, so a 300 by 300
        /// window at Center on 1920 by 1080 gets left 810 and top 390. Right and bottom anchors use
        /// the full difference.
        /// </summary>
        public void SetOpeningPosition()
        {
            schedule.Execute(() =>
            {
                if (!LockedToStartPosition && _overrideStartPosition)
                {
                    return;
                }

                var screenWidth = Screen.width;
                var screenHeight = Screen.height;
                var windowWidth = this.layout.width;
                var windowHeight = this.layout.height;

                // A value outside these nine cases leaves the position as it is but still shows
                // the window below.
                switch (_selectedPosition)
                {
                    case WindowFramePosition.TopLeft:
                        this.style.left = 0;
                        this.style.top = 0;
                        break;
                    case WindowFramePosition.Top:
                        this.style.left = ((screenWidth - windowWidth) / 2);
                        this.style.top = 0;
                        break;
                    case WindowFramePosition.TopRight:
                        this.style.left = screenWidth - windowWidth;
                        this.style.top = 0;
                        break;
                    case WindowFramePosition.Left:
                        this.style.left = 0;
                        this.style.top = ((screenHeight - windowHeight) / 2);
                        break;
                    case WindowFramePosition.Center:
                        this.style.left = ((screenWidth - windowWidth) / 2);
                        this.style.top = ((screenHeight - windowHeight) / 2);
                        break;
                    case WindowFramePosition.Right:
                        this.style.left = screenWidth - windowWidth;
                        this.style.top = ((screenHeight - windowHeight) / 2);
                        break;
                    case WindowFramePosition.BottomLeft:
                        this.style.left = 0;
                        this.style.top = screenHeight - windowHeight;
                        break;
                    case WindowFramePosition.Bottom:
                        this.style.left = ((screenWidth - windowWidth) / 2);
                        this.style.top = screenHeight - windowHeight;
                        break;
                    case WindowFramePosition.BottomRight:
                        this.style.left = screenWidth - windowWidth;
                        this.style.top = screenHeight - windowHeight;
                        break;
                }

                // This is what first shows a frame that the constructor built hidden and that did
                // not get visibility from remembered data.
                this.visible = true;
                this.MarkDirtyRepaint();
            }).ExecuteLater(4);
        }
        
        /// <summary>
        /// Refused when full screen is disallowed, the window is locked, or full screen is locked
        /// on. Entering saves the inline size, position and the resize and move permissions, pins
        /// the frame to 0,0 at 100% by 100% and turns resizing and moving off; leaving reverses
        /// these steps.
        /// </summary>
        private void SetFullScreenMode(bool value)
        {
            if (!AllowFullscreen) return;
            if (Locked) return;
            if (LockedFullscreen) return;
            _fullScreen = value;
            if (value)
            {
                // Stores the current inline values so restore can bring them back. A window that
                // was never given inline lengths reads back as zero, and one sized by percentage as
                // the raw number stored there.
                _origWidth = style.width.value.value;
                _origHeight = style.height.value.value;
                _origX = style.left.value.value;
                _origY = style.top.value.value;
                _origAllowResize = AllowResize;
                _origAllowMove = AllowMove;
                style.left = 0;
                style.top = 0;
                style.width = new StyleLength(Length.Percent(100));
                style.height = new StyleLength(Length.Percent(100));
                AllowResize = false;
                AllowMove = false;
                // The class marker lets style sheets restyle the full screen state; it is removed
                // first on restore.
                AddToClassList("windowFrame__fullscreen");
            }
            else
            {
                RemoveFromClassList("windowFrame__fullscreen");
                AllowResize = _origAllowResize;
                AllowMove = _origAllowMove;
                style.left = _origX;
                style.top = _origY;
                // A window that went full screen before it had a size of its own takes its default
                // size and its start position.
                style.width = _origWidth > 0 ? _origWidth : DefaultWidth;
                style.height = _origHeight > 0 ? _origHeight : DefaultHeight;
                if (_origWidth <= 0) SetOpeningPosition();
            }
        }

        /// <summary>
        /// forceAll closes the window even when closing is disallowed or the window is locked.
        /// </summary>
        public void CloseWindow(bool forceAll = false)
        {
            if ((AllowClose && !Locked) || forceAll)
            {
                Close();
            }
        }
    #endregion

    #region Registration

        /// <summary>
        /// Must run while the frame is still attached, because it reaches panel.visualTree. The
        /// screen size callback sits on the panel root, not on this element.
        /// </summary>
        private void UnregisterCallbacks()
        {
            UnregisterCallback<GeometryChangedEvent>(GeometryChangeCallback);
            UnregisterCallback<ClickEvent>(OnClickEvent);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            WindowFrameController.OnThemeChanged -= UpdateTheme;
            panel.visualTree.UnregisterCallback<GeometryChangedEvent>(OnOnScreenSizeChanged);
        }
        private void RegisterCallbacks()
        {
            //load window data on first geometry change, to insure everything is ready
            RegisterCallbackOnce<GeometryChangedEvent>(evt =>
            {
                _lastPosition = evt.newRect.position;
                _lastSize = evt.newRect.size;
                LoadWindowData();
            });

            // Raised during construction, before the frame necessarily belongs to a panel.
            OnWindowFrameAdded?.Invoke(this);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            //to smooth drag of window the parent needs to be ready
            //attaching geometry change callback is more efficient when it happens last
            schedule.Execute(() =>
            {
                // These registrations run 5 ms later, once panel can be reached for its
                // visualTree. The options menu opens the context menu on the left button, the
                // header toggles full screen through a ClickActivatorConfigurable built with 2 and
                // the left button and also serves as the drag handle, and the resize area carries
                // the resizer.
                RegisterCallback<GeometryChangedEvent>(GeometryChangeCallback);
                panel.visualTree.RegisterCallback<GeometryChangedEvent>(OnOnScreenSizeChanged);
                RegisterCallback<ClickEvent>(OnClickEvent);
                WindowFrameController.OnThemeChanged += UpdateTheme;
                _optionsMenu.AddManipulator(new ContextMenuActivator(ContextMenuConfig, 1, MouseButton.LeftMouse));
                _header.AddManipulator(new ClickActivatorConfigurable(2, MouseButton.LeftMouse,
                    () =>
                    {
                        Fullscreen = !Fullscreen;
                    }));
                _header.AddManipulator(new WindowFrameDragger());
                _resizeArea.AddManipulator(new WindowFrameResizer());
            }).ExecuteLater(5);
        }
        
        /// <summary>
        /// Fires on geometry changes of the panel's root, such as the screen or game view resizing.
        /// It re-anchors locked windows, then pulls the frame back within the screen.
        /// </summary>
        private void OnOnScreenSizeChanged(GeometryChangedEvent evt)
        {
            if (LockedToStartPosition)
            {
                SetOpeningPosition();
            }
            KeepOnScreen();
        }

        /// <summary>
        /// Handles frames removed from the panel without going through Close.
        /// </summary>
        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            OnWindowFrameRemoved?.Invoke(this);
            UnregisterCallbacks();
        }
        private void OnAttachToPanel(AttachToPanelEvent evt)
        {
            OnWindowFrameAdded?.Invoke(this);
        }
        
            
    #endregion

    #region Interaction

        /// <summary>
        /// Toggles the lock, then saves 2 ms later so the stored data carries the new state.
        /// </summary>
        internal void LockWindow()
        {
            Locked = !Locked;
            schedule.Execute(SaveWindowData).ExecuteLater(2);
        }
        
        /// <summary>
        /// Restores display, visibility and full opacity; the deferred save records the window as
        /// open.
        /// </summary>
        public void Show()
        {
            style.display = DisplayStyle.Flex;
            visible = true;
            style.opacity = 1;
            schedule.Execute(SaveWindowData).ExecuteLater(2);
        }
        
        /// <summary>
        /// Hides through both display and visibility, so the frame takes no layout space and its
        /// deferred save records wasOpen as false.
        /// </summary>
        public void Hide()
        {
            style.display = DisplayStyle.None;
            visible = false;
            schedule.Execute(SaveWindowData).ExecuteLater(10);
        }
        private void Close()
        {
            // Callbacks are removed before the window leaves the hierarchy, because
            // UnregisterCallbacks reads panel, which becomes null once the element is detached.
            // The detach callback goes with them, so the removal is announced here.
            UnregisterCallbacks();
            RemoveFromHierarchy();
            OnWindowFrameRemoved?.Invoke(this);
            SaveWindowData(false);
            // Clears the controller's active window, since the frame that was just closed may have
            // been the active one.
            WindowFrameController.Instance.SetActiveWindow(null);
        }

        /// <summary>
        /// In play mode, a click anywhere in the frame except directly on the options menu element
        /// makes this the active window.
        /// </summary>
        private void OnClickEvent(ClickEvent evt)
        {
            if (!Application.isPlaying) return;
            if (evt.target == _optionsMenu) return;
            WindowFrameController.Instance.SetActiveWindow(this);
        }
        
    #endregion
    }
}
