using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.Demo
{
    /// <summary>
    /// Demo UI manager that creates a root panel with buttons to open example windows and settings.
    /// </summary>
    public class DemoUIManager : MonoBehaviour
    {
        /// <summary>
        /// The bar is built as a locked frame with no header or footer, so the user cannot drag or
        /// close it. Its 50 px height fits a single row of buttons.
        /// </summary>
        void Start()
        {
            // Here we are taking advantage of the WindowFrameController's RootElement property to add our WindowsFrame to the system
            WindowFrameController.Instance.RootElement.Add(new WindowFrame
            {
                DefaultWidth = 400,
                DefaultHeight = 50,
                Locked = true,
                ShowHeader = false,
                ShowFooter = false,

                StartPosition = WindowFramePosition.TopRight, // Start position in the window frame controller
                
                Content = CreateContent() // Set the content of the window frame by passing in out Create Content Method
            });

            // Optional - reopen previously opened windows
            WindowFrameController.Instance.ReopenWindows(0.1f);
        }

        /// <summary>
        /// Creates the content visual element for the demo window containing buttons.
        /// </summary>
        /// <returns>VisualElement containing demo buttons.</returns>
        VisualElement CreateContent()
        {
            VisualElement root = new VisualElement // This is the content that will go inside the Window frame
            {
                style =
                {
                    flexGrow = 1,
                    flexDirection = FlexDirection.Row
                }
            };

            // Example Button to Open Our Example Window - CustomWindowWithMemory
            var demoButton = new Button(() =>
            {
                // A click always creates a new instance and never looks for an open one, so
                // clicking repeatedly stacks windows that share one WindowId.
                WindowFrameController.Instance.RootElement.Add(new CustomWindowWithMemory());

            })
            {
                text = "Open Example Window", // Set the button text
                style =
                {
                    flexGrow = 1
                },
            };
            root.Add(demoButton);

            // Example Button to open the Settings Window
            var settingsButton = new Button(() =>
            {
                // Like the example button, every click adds another settings view.
                WindowFrameController.Instance.RootElement.Add(new WindowFrameSettingsView());

            })
            {
                text = "Open Settings Window", // Set the button text
                style =
                {
                    flexGrow = 1
                },
            };
            root.Add(settingsButton);

            return root;
        }
    }

    /// <summary>
    /// Inventory Item data class. Each instance holds UI icon, names, and item capabilities. Use this to create lots of items and show their menus wher ever you want in the UI.
    /// </summary>
    public class InventoryItem
    {
        public string itemName;        // Display name of the item
        public Sprite icon;            // Background image for the item's visual representation
        public bool isSalvageable;     // Can this item be salvaged?
        public bool isEquipable;       // Can this item be equipped?
        public bool isConsumable;      // Can this item be consumed?

        // a simple test method to give feedback on what item was chosen in the menu you can use these for drop or other functions
        public void UseItem(string dspText)
        {
            // Only writes to the Unity console. The string passed in identifies which menu option
            // was chosen.
            Debug.Log(dspText + " was clicked in the menu");
        }
    }
}
