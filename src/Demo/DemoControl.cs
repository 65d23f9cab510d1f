/*
 * Drives the demo from the frame loop. Awake publishes this component as the static Instance.
 * Start opens the toolbar window once. Each Update opens an escape menu when Escape went down
 * during that frame. The three click handlers open a centred 600×450 demo window, the controller's
 * settings window and a UXML help window that is handed this component's page list.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace CALRERA.WindowFramework.Demo
{
    /// <summary>
    /// The demo scene's component: opens the toolbar at start, the windows that the toolbar asks for, and the
    /// escape menu on the Escape key.
    /// </summary>
    public class DemoControl : MonoBehaviour
    {
        public static DemoControl Instance { get; private set; }

        public DemoPageData demoPageData;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            WindowFrameController.AddElement(new ToolbarWindowExample());
        }

        void Update()
        {
            if (Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                WindowFrameController.AddElement(new EscapeMenuWindow { AllowMultipleInstances = false });
            }
        }

        public void OnDemoClicked()
        {
            WindowFrameController.AddElement(new WindowFrame
            {
                Title = "Demo Window",
                DefaultWidth = 600,
                DefaultHeight = 450,
                StartPosition = WindowFramePosition.Center,
                Content = new DemoControlWindow()
            });
        }

        public void OnSettingsClicked()
        {
            WindowFrameController.Instance.OpenSettingsWindow();
        }

        public void OnHelpClicked()
        {
            // The help window gets demoPageData as it stands at the time of the click, which is
            // the value DemoScene.Build assigned after adding this component.
            WindowFrameController.AddElement(new UXMLBasedDemoWindow { DemoPageData = demoPageData });
        }
    }
}
