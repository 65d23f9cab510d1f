using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using CALRERA.WindowFramework;
using CALRERA.WindowFramework.Manipulators;

/// <summary>
///  The WindowFrameController class manages the initialization and behavior of window frames in the UI.
///  It handles input, tooltips, theme changes, and window management, ensuring that only one instance of the controller exists.
///  The controller also manages window data persistence, allowing for saving and restoring window states across sessions.
/// </summary>
namespace CALRERA.WindowFramework
{

    /// <summary>
    /// Unity component that must sit beside a UIDocument. The first instance in a scene becomes the
    /// static Instance and survives scene loads, and any later copy destroys itself in Awake.
    /// </summary>
    [Serializable, RequireComponent(typeof(UIDocument)),
     HelpURL("https://www.window-tools.example/window-framework-for-ui-toolkit")]
    public class WindowFrameController : MonoBehaviour
    {

        #region Fields

        public VisualElement RootElement;

        [SerializeField] private UIDocument uiDocument;

        private InputAction _clickAction;

        [SerializeField]
        private List<UIDocument> uiDocuments = new List<UIDocument>();

        [SerializeField, Tooltip("The theme data to use for the window framework.\nThis will be used to set the current theme and stylesheets for the windows.")]
        public WindowFrameThemeData themeData;

        [SerializeField] private StyleSheet defaultStyleSheet; //If no theme data is used, this will be the default stylesheet applied to the windows
        [SerializeField] private StyleSheet globalStyleSheet;  //Used in all themes                       
        [SerializeField] private GlobalsLoadOrder globalsLoadOrder;

        /// <summary>
        /// Saved window state, keyed by the data key each window supplies. It is replaced wholesale
        /// on load and by ClearPreferences, so do not keep a reference to the old dictionary.
        /// </summary>
        public Dictionary<string, WindowFrameData> WindowFrameSettingsData = new Dictionary<string, WindowFrameData>();

        /// <summary>
        /// Static, so the tooltip reference outlives a single controller. It is cleared when
        /// tooltips are disabled or a window is removed, and looked up again from the root later.
        /// </summary>
        private static WindowFrameTooltip _windowFrameTooltip;
        [SerializeField] private bool tooltipsEnabled = true;
        [SerializeField] private TooltipFadeType tooltipFadeType;
        [SerializeField, Range(0, 5)] private float tooltipShowDelay = 2;
        [SerializeField, Range(0, 5)] private float tooltipFadeDelay = 0.75f;
        [SerializeField, Range(0, 3)] private float tooltipFadeTime = 0.5f;

        [SerializeField, Range(0, 5), Header("Context Menu Options")]
        private float contextMenuFadeDelay = 0.75f;
        [SerializeField, Range(0, 3)] private float contextMenuFadeTime = 0.5f;

        [SerializeField] private bool memoryEnabled = true;
        [SerializeField] private string dataFileName = "WindowFrameData.json";

        private List<StyleSheet> _appliedStylesheets = new List<StyleSheet>();

        #endregion

        #region Members
        public int ActiveThemeIndex => themeData ? themeData.ActiveThemeIndex : 0;
        
        /// <summary>
        /// The getter truncates the float, so a fade delay of 0.75 reads back as 0.
        /// </summary>
        public int ContextMenuDelay
        {
            get
            {
                Debug.LogWarning($"ContextMenuDelay is deprecated. Please use ContextMenuFadeDelay instead.");
                return (int)contextMenuFadeDelay;
            }           
            set 
            { 
                Debug.LogWarning($"ContextMenuDelay is deprecated. Please use ContextMenuFadeDelay instead.");
                contextMenuFadeDelay = value;
            }
        }
        
        /// <summary>
        /// The setter writes the same value to both the show delay and the fade delay. The getter
        /// truncates the show delay to an int, so 2.9 reads as 2.
        /// </summary>
        public int TooltipDelay
        {
            get
            {
                Debug.LogWarning($"tooltipDelay is deprecated. Please use TooltipShowDelay or TooltipFadeDelay instead.");
                return (int)tooltipShowDelay;
            }
            set
            {
                Debug.LogWarning($"tooltipDelay is deprecated. Please use TooltipShowDelay or TooltipFadeDelay instead.");
                tooltipShowDelay = value;
                tooltipFadeDelay = value;
            }
        }
        #endregion

        #region Instances

        public static WindowFrameController Instance { get; private set; }
        public static VisualElement UIRoot => Instance?.RootElement;

        #endregion

        #region Events

        public static event Action<List<StyleSheet>, List<StyleSheet>> OnThemeChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Queried fresh from the visual tree on every access. Each read returns a new list, so
        /// changing it never changes which windows exist.
        /// </summary>
        public List<WindowFrame> ActiveWindowFrames => RootElement.Query<WindowFrame>().ToList();

         public List<StyleSheet> CurrentThemeStylesheets
         {
             get
             {
                 // Without theme data only the default sheet is returned, and the global sheet is
                 // not added.
                 if (!themeData) return new List<StyleSheet> { DefaultStylesheet }; 
                 return BuildSheetList();
             }
         }
         public StyleSheet CurrentStylesheet
         {
             get
             {
                 if(!themeData) return defaultStyleSheet;
                 return themeData.CurrentStylesheet;
             }
             
         }

         [Tooltip("Default Stylesheet to use if Themes are not enabled or no theme is set.\nThis will return the set default if Themes are enabled")]
         public StyleSheet DefaultStylesheet
         {
             get => defaultStyleSheet;
             set => defaultStyleSheet = value;
         }
         [Tooltip("Global <b>TSS</b> or <b>USS</b> Stylesheet to apply for all themes.\nUsing a <b>TSS (Unity Theme)</b> allows for multiple stylesheets to be applied at once.\n\nUsing a <b>USS (StyleSheet)</b> allows for only the single stylesheet to be applied.\n\nThis will be added to all windows even when only unsing the default")]
         public StyleSheet GlobalStylesheet
         {
             get => globalStyleSheet;
             set => globalStyleSheet = value;
         }
        [Tooltip("The load order of the <b>Global StyleSheet</b>.\nThis will be used to determine the order in which the global stylesheet is loaded.\n\n<b>First</b> - Loads the globals stylesheet (if defined) then the theme stylesheet\n\n<b>Last</b> - Loads the theme stylesheets then the global stylesheet (if defined)")]
        public GlobalsLoadOrder GlobalsLoadOrder
        {
            get => globalsLoadOrder;
            set => globalsLoadOrder = value;
        }
        
        
        public static WindowFrameTooltip WindowFrameTooltip
        {
            get => _windowFrameTooltip;
            set => _windowFrameTooltip = value;
        }
        /// <summary>
        /// When enabled, the getter also re-finds the tooltip in the root if the cached one was
        /// dropped. Reading this property can therefore change _windowFrameTooltip.
        /// </summary>
        public bool TooltipsActive
        {
            get
            {
                if (tooltipsEnabled)
                {
                    WindowFrameTooltip tt = null;
                    // RootElement is null until Awake has run, so this lookup relies on Instance
                    // only being set at that point.
                    if (_windowFrameTooltip == null && Instance)
                    {
                        tt = RootElement.Q<WindowFrameTooltip>();
                    }
                    if (tt != null) _windowFrameTooltip = tt;
                }

                return tooltipsEnabled;
            }
            set
            {
                tooltipsEnabled = value;
                // Dropping the reference is what keeps Update from bringing a disabled tooltip to
                // the front.
                if (value == false) _windowFrameTooltip = null;
                // Switching on applies the tooltips that were skipped while off; before Awake sets
                // the root there is nothing to apply them to.
                else if (RootElement != null) ApplyTooltips();
            }
        }

        public float TooltipShowDelay
        {
            get => tooltipShowDelay;
            set => tooltipShowDelay = value;
        }
        public float TooltipFadeDelay
        {
            get => tooltipFadeDelay;
            set => tooltipFadeDelay = value;
        }

        public TooltipFadeType TooltipFadeType
        {
            get => tooltipFadeType;
            set => tooltipFadeType = value;
        }

        public float TooltipFadeTime
        {
            get => tooltipFadeTime;
            set => tooltipFadeTime = value;
        }

        public float ContextMenuFadeDelay
        {
            get => contextMenuFadeDelay;
            set => contextMenuFadeDelay = value;
        }
        public float ContextMenuFadeTime
        {
            get => contextMenuFadeTime;
            set => contextMenuFadeTime = value;
        }
        public bool MemoryEnabled
        {
            get => memoryEnabled;
            set => memoryEnabled = value;
        }


        #endregion

        #region Constants

        /// <summary>
        /// These defaults match the serialized field initialisers. Change them together, or a
        /// missing save file and a fresh component will disagree.
        /// </summary>
        private const float TooltipShowDelayDefault = 2f; // Default show delay
        private const float TooltipFadeDelayDefault = 0.75f; // Default fade delay
        private const TooltipFadeType TooltipFadeTypeDefault = TooltipFadeType.FadeInAndOut; // Default fade type
        private const float TooltipFadeTimeDefault = 0.5f; // Default fade time
        private const float ContextMenuFadeDelayDefault = 0.75f; // Default context menu fade delay
        private const float ContextMenuFadeTimeDefault = 0.5f; // Default context menu fade time
        private const bool MemoryEnabledDefault = true;
        private const bool TooltipsEnabledDefault = true;   
        #endregion
        #region Methods

        /// <summary>
        /// Loading comes before the root and tooltip setup, so the saved TooltipsActive is already
        /// applied before the first tooltip lookup.
        /// </summary>
        private void Awake()
        {
            // Ensure only one instance exists
            if (!Instance)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                // The duplicate returns early, so it never touches the root, the tooltip or the
                // saved data.
                Destroy(gameObject);
                return;
            }

            LoadWindowFrameworkData();

            if (uiDocument == null)
            {
                // If no UIDocument is assigned and none is found, uiDocument stays null and the
                // next line throws.
                TryGetComponent(out uiDocument);
            }

            RootElement = uiDocument.rootVisualElement;
            RootElement.style.flexGrow = 1;
            
            // The tooltip is created after the root is ready and added as a child, so later
            // Q<WindowFrameTooltip>() lookups can find it.
            WindowFrameTooltip = new WindowFrameTooltip();
            RootElement.Add(WindowFrameTooltip);
            
            ApplyTooltips();
            
            
        }

        /// <summary>
        /// A static method to set tooltips on all VisualElements within the root element.
        /// </summary>
        /// <param name="root"></param>
        public static void ApplyTooltips(VisualElement root)
        {
            if (!Instance) return;

            // Read through the property, so the manipulators get the tooltip it finds again.
            if (!Instance.TooltipsActive) return;

            // Only elements with a non-empty tooltip string get a manipulator.
            var ves = root.Query<VisualElement>().Build().ToList().Where(
                    element => !string.IsNullOrEmpty(element.tooltip));

            foreach (var element in ves)
            {
                // userData is used as a marker, so calling this again never adds a second
                // manipulator. It also overwrites any userData the element already had.
                if (element.userData?.ToString() != "hasTooltipManipulator")
                {
                    element.AddManipulator(new TooltipManipulator());
                    element.userData = "hasTooltipManipulator";
                }
            }
        }
        /// <summary>
        /// The choice of root follows the theme apply method. Only AllPanels reaches into every
        /// UIDocument in the scene, and all other cases use this controller's root.
        /// </summary>
        public static void ApplyTooltips()
        {
            if (!Instance) return;

            if (Instance.themeData)
            {
                switch (Instance.themeData.ThemeApplyMethod)
                {
                    case ThemeApplyMethods.ParentPanel:
                    default:
                    {
                        ApplyTooltips(Instance.RootElement);
                        break;
                    }
                    case ThemeApplyMethods.AllPanels:
                    {
                        // Scans every loaded UIDocument each call, so the cost grows with the
                        // number of documents.
                        var docs = FindObjectsByType<UIDocument>(FindObjectsSortMode.None);
                        foreach (var uiDoc in docs)
                        {
                            ApplyTooltips(uiDoc.rootVisualElement);
                        }
                        

                        break;
                    }
                    case ThemeApplyMethods.WindowsFramesOnly:
                    {
                        ApplyTooltips(Instance.RootElement);
                        break;
                    }
                }
            }
            else
            {
                ApplyTooltips(Instance.RootElement);
            }

            Instance.RootElement.MarkDirtyRepaint();

        }
        
        /// <summary>
        /// Opens the settings window for the Window Frame Controller.
        /// This window allows users to modify various settings related to the window frames.
        /// </summary>
        public void OpenSettingsWindow()
        {
            RootElement.Add(new WindowFrameSettingsView());
        }

        /// <summary>
        /// A missing file or any read or parse exception falls back to the built-in defaults. A
        /// parse failure leaves the in-memory window data untouched.
        /// </summary>
        private void LoadWindowFrameworkData()
        {
            string dataFilePath = Application.persistentDataPath + "/" + dataFileName;

            if (System.IO.File.Exists(dataFilePath))
            {
                try
                {
                    string jsonData = System.IO.File.ReadAllText(dataFilePath);
                    WindowFrameworkData loadedData = JsonUtility.FromJson<WindowFrameworkData>(jsonData);

                    if (loadedData != null && loadedData.WindowFrameDataList != null)
                    {
                        WindowFrameSettingsData = loadedData.ToDictionary();
                    }
                    else
                    {
                        WindowFrameSettingsData = new Dictionary<string, WindowFrameData>();
                    }

                    tooltipShowDelay = loadedData != null ? loadedData.TooltipShowDelay : TooltipShowDelayDefault;
                    tooltipFadeDelay = loadedData != null ? loadedData.TooltipHideDelay : TooltipFadeDelayDefault;
                    // The round trip through int copies the saved enum value as a number, so an
                    // unknown saved value still loads as that number.
                    tooltipFadeType = (TooltipFadeType)(loadedData != null ? (int)loadedData.TooltipFadeType : (int)TooltipFadeTypeDefault);
                    tooltipFadeTime = loadedData != null ? loadedData.TooltipFadeTime : TooltipFadeTimeDefault;
                    // Set through the property, so loading false also clears the cached tooltip.
                    TooltipsActive = loadedData != null ? loadedData.TooltipActive : TooltipsEnabledDefault;
                    contextMenuFadeDelay = loadedData != null ? loadedData.ContentMenuDelay : ContextMenuFadeDelayDefault;
                    contextMenuFadeTime = loadedData != null ? loadedData.ContentMenuFadeTime : ContextMenuFadeTimeDefault;
                    memoryEnabled = loadedData != null ? loadedData.WindowMemoryEnabled : MemoryEnabledDefault;
                    if (themeData)
                    {
                        // Without theme data the saved theme index is ignored.
                        themeData.ActiveThemeIndex = loadedData != null ? loadedData.ActiveThemeIndex : 0;
                    }

                }
#pragma warning disable CS0168 // Variable is declared but never used
                catch (Exception e)
#pragma warning restore CS0168 // Variable is declared but never used
                {
                    SetDefaultValues();
                }
            }
            else
            {
                SetDefaultValues();
            }


        }

        /// <summary>
        /// Called from OnDestroy, so settings are written only when this controller is destroyed. A
        /// write failure is logged and nothing else happens.
        /// </summary>
        private void SaveWindowFrameworkData()
        {
            WindowFrameworkData loadedData = new WindowFrameworkData()
            {
                TooltipShowDelay = tooltipShowDelay,
                TooltipHideDelay = tooltipFadeDelay,
                TooltipFadeType = tooltipFadeType,
                TooltipFadeTime = tooltipFadeTime,
                TooltipActive = TooltipsActive,
                ContentMenuDelay = contextMenuFadeDelay,
                ContentMenuFadeTime = contextMenuFadeTime,
            };
            // With no theme data the saved index is always 0.
            loadedData.ActiveThemeIndex = themeData ? themeData.ActiveThemeIndex : 0;
            loadedData.WindowMemoryEnabled = memoryEnabled;
            loadedData.FromDictionary(WindowFrameSettingsData);
            string jsonData = JsonUtility.ToJson(loadedData, true);
            string path = Application.persistentDataPath + "/" + dataFileName;

            try
            {
                System.IO.File.WriteAllText(path, jsonData);
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to save window frame data to file: {ex.Message}");
            }


        }

        /// <summary>
        /// The short default delay gives the scene and root time to settle before windows are
        /// created.
        /// </summary>
        public void ReopenWindows(float delay = 0.1f)
        {
            StartCoroutine(ReopenWindowsDelayed(delay));
        }
        /// <summary>
        /// Recreates only windows marked as open, using the saved assembly-qualified type name.
        /// Types that cannot be resolved, or that are not a WindowFrame, are skipped.
        /// </summary>
        public void ReopenWindowsInternal()
        {
            if (!memoryEnabled) return;

            foreach (KeyValuePair<string, WindowFrameData> dataPair in WindowFrameSettingsData)
            {
                WindowFrameData windowData = dataPair.Value;
                if (!string.IsNullOrEmpty(windowData.windowType) && windowData.wasOpen)
                {
                    System.Type windowType = System.Type.GetType(windowData.windowType);
                    if (windowType == null) continue; // Type not found, skip

                    // Needs a public parameterless constructor. A type without one makes Activator
                    // throw here.
                    if (System.Activator.CreateInstance(windowType) is WindowFrame windowInstance)
                    {
                        windowInstance.WindowId = windowData.windowId;
                        windowInstance.ParentObjectId = windowData.parentObjectId;
                        windowInstance.Title = windowData.title;
                        windowInstance.LockedToStartPosition = windowData.lockedToStartPosition;
                        windowInstance.StartPosition = windowData.windowFrameStartPosition;
                        windowInstance.Locked = windowData.locked;
                        windowInstance.WindowMemoryEnabled = memoryEnabled;
                        windowInstance.name = windowData.name;
                        


                        RootElement.Add(windowInstance);
                        
                    }
                }
            }
        }
        
        private IEnumerator ReopenWindowsDelayed(float delay = 0.1f)
        {
            yield return new WaitForSeconds(delay); // Wait before reopening windows
            ReopenWindowsInternal();
        }

        /// <summary>
        /// A null target means the last WindowFrame in tree order. Every window is deactivated
        /// first, so exactly one ends up active.
        /// </summary>
        public void SetActiveWindow(WindowFrame newTarget)
        {
            if(newTarget == null)
            {
                newTarget = FindFormostWindowFrame();
                if(newTarget == null) return; // No active or formost window found, exit
            }
            
            var wfs = ActiveWindowFrames;
            foreach (var wf in wfs.Where(wf=>wf != null))
            {
                wf.Active = false;
            }
            
            newTarget.Active = true;
            newTarget.BringToFront();

        }

        private WindowFrame FindActiveWindowFrame()
        {
            var awf = ActiveWindowFrames.FirstOrDefault(w=>w.Active);
            if (awf != null) return awf;
            return null;
        }

        /// <summary>
        /// Query returns elements in hierarchy order, so the last one is the frame drawn on top.
        /// The result is null when no windows exist.
        /// </summary>
        private WindowFrame FindFormostWindowFrame()
        {
            WindowFrame formostWindowFrame = null;
            var wfs = ActiveWindowFrames;
            if (wfs.Count > 0)
            {
                formostWindowFrame = wfs.Last();
            }

            return formostWindowFrame;
        }
        /// <summary>
        /// Schedules the activation of a window frame after a delay. This is used to ensure that the window frame is added to the root element before being set as active.
        /// </summary>
        /// <param name="newTarget"></param>
        /// <param name="delay"></param>
        private void SetActiveWindowDelayed(WindowFrame newTarget, int delay = 5)
        {
            if (newTarget != null)
            {
                newTarget.schedule.Execute(() =>
                {
                    SetActiveWindow(newTarget);
                }).ExecuteLater(delay);
            }
            else
            {
                Debug.LogWarning("SetActiveWindowInternal called with null target.");
            }
        }

        /// <summary>
        /// Window data and the theme index are left alone here, so callers reset those separately.
        /// </summary>
        private void SetDefaultValues()
        {
            tooltipShowDelay = TooltipShowDelayDefault;
            tooltipFadeDelay = TooltipFadeDelayDefault;
            tooltipFadeType = TooltipFadeTypeDefault;
            tooltipFadeTime = TooltipFadeTimeDefault;
            contextMenuFadeDelay = ContextMenuFadeDelayDefault;
            contextMenuFadeTime = ContextMenuFadeTimeDefault;
            memoryEnabled = MemoryEnabledDefault;
            tooltipsEnabled = TooltipsEnabledDefault;

        }

        /// <summary>
        /// Resets the settings of the Window Frame Controller to their default values.
        /// This method also resets the theme data if it is available.
        /// </summary>
        public void ResetSettings()
        {
            if (themeData) themeData.SetToDefaultTheme();

            SetDefaultValues();

        }

        
        /// <summary>
        /// Clears all stored window preferences and resets the Window Frame Controller to its default settings.
        /// This method will close all open windows and clear the stored window data dictionary.
        /// </summary>
        /// <param name="forceAll"></param>
        public void ClearPreferences(bool forceAll = false)
        {
            // Windows are closed before the dictionary is replaced. Any close-time save goes into
            // the old dictionary, which is then discarded.
            foreach (var w in ActiveWindowFrames)
            {
                w?.CloseWindow(forceAll);
            }
            // Clear the stored window data dictionary
            WindowFrameSettingsData = new Dictionary<string, WindowFrameData>();
            ResetSettings();
        }

        /// <summary>
        /// Adds or updates window data in the WindowFrameSettingsData dictionary.
        /// If a window with the specified dataKey already exists, it will be updated with the new data.
        /// </summary>
        /// <param name="dataKey"></param>
        /// <param name="windowData"></param>
        public void AddOrUpdateWindowData(string dataKey, WindowFrameData windowData)
        {
            // With memory disabled, updates are dropped and GetWindowData returns null.
            if (!memoryEnabled) return;
            WindowFrameSettingsData[dataKey] = windowData;
        }

        /// <summary>
        /// Gets the window data for a specific window by its dataKey.
        /// If the dataKey does not exist, it returns null.
        /// </summary>
        /// <param name="dataKey"></param>
        /// <returns>an existing WindowFrameData object or null if not found.</returns>
        public WindowFrameData GetWindowData(string dataKey)
        {
            if (!memoryEnabled) return null;
            if (string.IsNullOrEmpty(dataKey))
            {
                Debug.LogWarning("GetWindowData called with empty dataKey.\nThe window datakey should containe the Type, the ParentObjectId and the WindowId.\nExample: WindowFramework.InventoryWindow_ParentObjectID(if any)_WindowId");
                return null;
            }
            if (WindowFrameSettingsData.ContainsKey(dataKey))
            {
                return WindowFrameSettingsData.GetValueOrDefault(dataKey);
            }
            return null;
        }

        /// <summary>
        /// The theme is applied immediately, not only on the next change. Without theme data,
        /// the default sheet is applied to the windows. A duplicate, which destroys itself in
        /// Awake, subscribes to nothing.
        /// </summary>
        private void OnEnable()
        {
            if (Instance != this) return;

            // Subscribe to global theme changes
            if (themeData)
            {
                themeData.OnThemeChanged += HandleThemeChanged;
            }
            else if (!defaultStyleSheet)
            {
                Debug.LogError("Default StyleSheet is not set in the WindowFrameController. Please assign a default stylesheet in the inspector");
            }

            //Subscribe to window frame added and removed
            WindowFrame.OnWindowFrameAdded += HandleWindowFrameAdded;
            WindowFrame.OnWindowFrameRemoved += HandleWindowFrameRemoved;

            HandleThemeChanged(ActiveThemeIndex, CurrentStylesheet);

        }

        /// <summary>
        /// The root is re-acquired only after the tooltip block, so a null RootElement is handled
        /// one frame late.
        /// </summary>
        private void Update()
        {
            if(!Application.isPlaying) return;

            if(TooltipsActive)
            {
                if (_windowFrameTooltip == null)
                {
                    _windowFrameTooltip = RootElement.Q<WindowFrameTooltip>();
                }

                // Repeated every frame so the tooltip stays above windows that are brought to the
                // front later.
                if (_windowFrameTooltip.resolvedStyle.visibility != Visibility.Hidden)  _windowFrameTooltip.BringToFront();
            }
            if(RootElement == null)
            {
                TryGetComponent(out uiDocument);
                if (uiDocument) RootElement = uiDocument.rootVisualElement;
            }
        }
        private void OnDisable()
        {
            // Unsubscribe from global theme changes
            if (themeData)
            {
                themeData.OnThemeChanged -= HandleThemeChanged;
            }

            //Unsubscribe from window frame added and removed
            WindowFrame.OnWindowFrameAdded -= HandleWindowFrameAdded;
            WindowFrame.OnWindowFrameRemoved -= HandleWindowFrameRemoved;

        }
        /// <summary>
        /// Also unsubscribes here because OnDisable may not pair with every OnEnable when the
        /// object is destroyed. A duplicate leaves the themes and the saved data to the instance.
        /// The last step releases the singleton only if this object holds it.
        /// </summary>
        private void OnDestroy()
        {
            if (Instance != this) return;
            if(themeData && themeData.playerThemesEnabled) themeData.CleanPlayerThemes();

            if (themeData)
            {
                themeData.OnThemeChanged -= HandleThemeChanged;
            }

            //Unsubscribe from window frame added and removed
            WindowFrame.OnWindowFrameAdded -= HandleWindowFrameAdded;
            WindowFrame.OnWindowFrameRemoved -= HandleWindowFrameRemoved;
            
            SaveWindowFrameworkData();

            if (Instance == this) Instance = null;


        }
        /// <summary>
        /// Order matters because later sheets override earlier ones. With First the result is
        /// [global, theme], otherwise it is [theme, global].
        /// </summary>
        public List<StyleSheet> BuildSheetList()
        {
            var csl = new List<StyleSheet> {
                CurrentStylesheet
            };

            // Handle globals load order
            var styleSheetsToApply = csl;
            if (globalStyleSheet)
            {
                if (globalsLoadOrder == GlobalsLoadOrder.First)
                {
                    styleSheetsToApply.Insert(0, globalStyleSheet); // Load global first
                }
                else
                {
                    styleSheetsToApply.Add(globalStyleSheet); // Load global last
                }
            }

            return styleSheetsToApply;
        }
        /// <summary>
        /// Handles the theme change event by updating the stylesheets applied to the UI elements.
        /// This method is called when the theme is changed, either by the user or programmatically.
        /// </summary>
        /// <param name="newThemeIndex"></param>
        /// <param name="newStylesheet"></param>
        private void HandleThemeChanged(int newThemeIndex, StyleSheet newStylesheet)
        {
            // Add the new global stylesheet
            var styleSheetsToApply = BuildSheetList();

            switch (themeData ? themeData.ThemeApplyMethod : ThemeApplyMethods.WindowsFramesOnly)
            {
                case ThemeApplyMethods.ParentPanel:
                {
                    ApplyThemeToPanel(RootElement.panel, styleSheetsToApply);
                    // A null first argument tells listeners the panels were already styled. The
                    // second argument is still the old list, because it is replaced after the
                    // switch.
                    OnThemeChanged?.Invoke(null, _appliedStylesheets);
                    break;
                }
                case ThemeApplyMethods.AllPanels:
                {
                    var docs = FindObjectsByType<UIDocument>(FindObjectsSortMode.None);
                    foreach (var uiDoc in docs)
                    {
                        if (!uiDoc) continue;

                        // for each window frame panel, remove the old sheets, then add the new
                        ApplyThemeToPanel(uiDoc.rootVisualElement.panel, styleSheetsToApply);
                    }

                    OnThemeChanged?.Invoke(null, _appliedStylesheets);
                    break;
                }
                case ThemeApplyMethods.WindowsFramesOnly:
                default:
                {
                    OnThemeChanged?.Invoke(styleSheetsToApply, _appliedStylesheets);
                    break;
                }
            }

            // Must run after ApplyThemeToPanel, which reads the previous list to remove old
            // sheets.
            _appliedStylesheets = styleSheetsToApply;
            SetActiveWindow(null);
        }

        private void ApplyThemeToPanel(IPanel panel, List<StyleSheet> sheets)
        {
            if (panel == null) return;

            // Remove any previously applied stylesheets
            foreach (var oldStylesheet in _appliedStylesheets)
            {
                // Only sheets recorded from the last apply are removed, so sheets added by other
                // code stay.
                if (panel.visualTree.styleSheets.Contains(oldStylesheet))
                {
                    panel.visualTree.styleSheets.Remove(oldStylesheet);
                }
            }

            // Add new stylesheets
            foreach (var newStylesheet in sheets)
            {
                if (newStylesheet != null && panel != null)
                {
                    panel.visualTree.styleSheets.Add(newStylesheet);
                }
            }
        }

        private void HandleWindowFrameAdded(WindowFrame window)
        {
            ActiveWindowFrames.Contains(window);
            // Delayed 5 ms so the window is already in the hierarchy when it is raised.
            window.schedule.Execute(window.BringToFront).ExecuteLater(5);
        }

        private void HandleWindowFrameRemoved(WindowFrame window)
        {
            // Closing the tooltip stops it from lingering over a window that has been removed.
            _windowFrameTooltip?.Close();// Close the tooltip if open
            _windowFrameTooltip = null;
            
            // Remove the window from the active list
            ActiveWindowFrames?.Remove(window); 

            SetActiveWindow(null);
        }

        /// <summary>
        /// Adds a new element to the root element of the Window Frame Controller.
        /// This method checks if the new element is a WindowFrame and prevents the creation of multiple instances of the same window if not allowed.
        /// If a formost window is found, it schedules the activation of that window.
        /// </summary>
        /// <param name="newElement"></param>
        public static void AddElement(VisualElement newElement)
        {
            // Duplicates are matched by element name. When a single-instance window already
            // exists, the new one is discarded and the existing one is activated after a short
            // delay.
            if (newElement is WindowFrame)
            {
                var newWindow = newElement as WindowFrame;
                if (!newWindow.AllowMultipleInstances)
                {
                    var formostWindow = Instance?.ActiveWindowFrames.FirstOrDefault(w=>w.name == newElement.name);
                    if (formostWindow != null)
                    {
                        newWindow.RemoveFromHierarchy();
                        Instance?.SetActiveWindowDelayed(formostWindow);
                        return;
                    }
                }
            }

            // Nothing is added when no controller exists.
            Instance?.RootElement.Add(newElement);
        }

        #endregion

        #region Drag and Ghost Icon

        public VisualElement GhostIcon
        {
            get => _ghostIcon;
            set => _ghostIcon = value;
        }
        private VisualElement _ghostIcon;
        /// <summary>
        /// Starts hidden and placed absolutely at the top-left, so it never affects layout until
        /// something moves and shows it.
        /// </summary>
        private void AddGhostIcon()
        {
            _ghostIcon = new VisualElement
            {
                name = "GhostIcon",
                style =
                {
                    width = 50,
                    height = 50,
                    backgroundColor = new StyleColor(Color.clear), // Use an appropriate icon or background
                    opacity = 0.5f, // Semi-transparent
                    position = Position.Absolute, // Required for absolute positioning
                    top = 0,
                    left = 0,
                    visibility = Visibility.Hidden
                }
            };

            RootElement.Add(_ghostIcon); // Add the ghost icon to the window frame
        }

        #endregion


    }



}
