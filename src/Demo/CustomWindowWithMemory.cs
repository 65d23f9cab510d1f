using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic; // For generating sample inventory data

using CALRERA.WindowFramework;

namespace CALRERA.WindowFramework.Demo
{
    /// <summary>
    /// Example class demonstrating a custom window with memory enabled so its state can be restored.
    /// Extends WindowFrame and adds multiple content elements with context menu policies.
    /// </summary>
    public class CustomWindowWithMemory : WindowFrame
    {
        /// <summary>
        /// Constructor initializes window settings and content.
        /// Sets up custom title, size, memory enabling, and applies context menu policy to child elements.
        /// </summary>
        public CustomWindowWithMemory()
        {
            // The window memory setting only acts when a WindowId is present, and that WindowId
            // has to match across sessions so that saved state finds this window again.
            Title = "Custom Window with Memory";
            DefaultWidth = 400;
            DefaultHeight = 300;
            WindowMemoryEnabled = true;
            // Every instance shares this fixed ID, so windows opened a second time all read and
            // write the same saved entry.
            WindowId = "CustomWindowWithMemory"; // Unique ID to restore settings
            ParentObjectId = "CustomWindowWithMemory";

            // Set Window Body Content
            Content = CreateUxmlContent();

            // Create context menu config
            ContextMenuConfig = CreateContextMenuConfig();
        }

        /// <summary>
        /// Creates the content of the window using UXML.
        /// </summary>
        private VisualElement CreateUxmlContent()
        {
            // Clone a predefined tree asset from the Resources folder to load UI content
            var myContent = GetNewLabelVisualElement();

            // Find the Label inside the clone with matching name
            var myLabel = myContent.Q<Label>("uxmlLabel");

            // Set text of the Label
            myLabel.text = "UXML Label text";

            // Attach a manipulator that activates the custom context menu when right-clicking this label
            myLabel.AddManipulator(new CALRERA.WindowFramework.Manipulators.ContextMenuActivator(CreateContextMenuConfig()));


            // Add example inventory content
            myContent.Add(InventoryContentExample());

            // The root clone now holds both the UXML label and the inventory grid, so both appear
            // in the Content set by the constructor.
            return myContent; // Return populated root element
        }

        /// <summary>
        /// Instantiates UXML content.
        /// </summary>
        VisualElement GetNewLabelVisualElement()
        {
            // Resources.Load returns null when no asset named "UXMLContentExample" is found under
            // a Resources folder, and CloneTree would then throw. The Q<Label>("uxmlLabel") lookup
            // in the caller also expects the asset to contain a Label with that name, because the
            // result gets dereferenced with no check.
            return Resources.Load<VisualTreeAsset>("UXMLContentExample").CloneTree();
        }

        /// <summary>
        /// Creates the ContextMenuConfig for this window.
        /// </summary>
        private ContextMenuConfig CreateContextMenuConfig()
        {
            // The condition lambdas are evaluated each time the menu is built rather than once, so
            // Lock and Unlock swap with the current Locked state. Both actions call LockWindow, so
            // this setup relies on LockWindow to toggle the state.
            ContextMenuConfig contextMenuConfig = new ContextMenuConfig
            {
                Title = "Window Options", // Header label in the context menu
                Items = new List<ContextMenuItem>
                {
                    // Lock menu item: available when window allowed to lock and not currently locked
                    new ContextMenuItem(
                        "Lock",
                        () => LockWindow(), // Action to lock the window
                        () => AllowLock && !Locked // Condition to allow
                    ),

                    // Unlock menu item: available when window allowed to lock and currently locked
                    new ContextMenuItem(
                        "Unlock",
                        () => LockWindow(), // Action to unlock the window
                        () => AllowLock && Locked // Condition for only when locked
                    ),

                    // Close menu item: allowed only if window can close and is unlocked
                    new ContextMenuItem(
                        "Close",
                        () => CloseWindow(false), // Action to close window
                        () => AllowClose && !Locked // Condition to show
                    ),

                    // Settings menu item: always available; opens the global settings window
                    new ContextMenuItem(
                        "Settings",
                        () => WindowFrameController.Instance.OpenSettingsWindow(), // Open settings window action
                        () => true // Always show
                    )
                }
            };

            return contextMenuConfig;
        }

        /// <summary>
        /// Creates example inventory items each with its own context menu policy.
        /// </summary>
        public VisualElement InventoryContentExample()
        {
            // With PickingMode.Ignore, a right-click on the padding or gaps reaches the elements
            // underneath, and only the item tiles take it.
            VisualElement inventoryContainer = new VisualElement
            {
                // Layout settings for a row-wrapped icon grid
                style =
                {
                    flexDirection = FlexDirection.Row, // Items laid out horizontally
                    flexWrap = Wrap.Wrap, // Wrap items when row is full
                    justifyContent = Justify.FlexStart, // Align items at the start column
                    alignContent = Align.Center, // Center wrapped rows
                    paddingTop = 5, paddingBottom = 5,
                    paddingLeft = 5, paddingRight = 5
                },
                pickingMode = PickingMode.Ignore // The container itself does not take clicks
            };

            // Each 50 px tile has 2.5 px margins on every side, so it takes 55 px per slot. Adding
            // the 5 px padding on each side, a row of four items is 4 × 55 + 10 = 230 px wide.
            float margin = 2.5f; // Spacing between inventory items

            // Every pass through the loop reads inventoryData, which builds a fresh list and
            // reloads the sprites. The items captured by the menus here belong to this call alone.
            foreach (var item in inventoryData)
            {
                // Each item receives its own ContextMenuActivator built from its own config, so
                // the flags of one item never show up in the menu of another.
                VisualElement itemVisual = new VisualElement
                {
                    style =
                    {
                        width = 50, // Fixed width per item icon
                        height = 50, // Fixed height per item icon
                        backgroundColor = Color.gray, // Placeholder background if no icon

                        // Equal margins around each item on all sides
                        marginLeft = margin, marginRight = margin,
                        marginTop = margin, marginBottom = margin,

                        // Rounded borders for polished look
                        borderTopColor = Color.white, borderTopWidth = 1,
                        borderBottomColor = Color.white, borderBottomWidth = 1,
                        borderLeftColor = Color.white, borderLeftWidth = 1,
                        borderRightColor = Color.white, borderRightWidth = 1,
                        borderTopLeftRadius = 5, borderTopRightRadius = 5,
                        borderBottomLeftRadius = 5, borderBottomRightRadius = 5
                    },

                    // the item receives clicks so its own context menu can open
                    pickingMode = PickingMode.Position
                };

                // Assign context menu manipulator specific to this item
                itemVisual.AddManipulator(
                    new CALRERA.WindowFramework.Manipulators.ContextMenuActivator(
                        InventoryContextMenuExample(item)
                    )
                );

                // Apply the item icon as the background
                itemVisual.style.backgroundImage = new StyleBackground(item.icon);

                // Add this item visual to the inventory container
                inventoryContainer.Add(itemVisual);
            }

            return inventoryContainer;
        }

        /// <summary>
        /// Returns context menu config for a specific inventory item with conditional menu items.
        /// </summary>
        /// <param name="item">The inventory item to show context menu for.</param>
        private ContextMenuConfig InventoryContextMenuExample(InventoryItem item)
        {
            // The lambdas capture this particular item instance. Options with no condition, Drop
            // and Inspect, are always shown, while the others read the item's flags whenever the
            // menu opens.
            return new ContextMenuConfig
            {
                Title = item.itemName, // Show item name as title

                Items = new List<ContextMenuItem>
                {
                    // Drop option: always available
                    new ContextMenuItem("Drop", () => item.UseItem("Drop Item")),

                    // Inspect option: always available
                    new ContextMenuItem("Inspect", () => item.UseItem("Inspect Item")),

                    // Consume: only if the item is marked consumable
                    new ContextMenuItem("Consume", () => item.UseItem("Consume Item"), () => item.isConsumable),

                    // Equip: only if equipable
                    new ContextMenuItem("Equip", () => item.UseItem("Equip Item"), () => item.isEquipable),

                    // Salvage: only if salvageable
                    new ContextMenuItem("Salvage", () => item.UseItem("Salvage Item"), () => item.isSalvageable)
                }
            };
        }

        /// <summary>
        /// Provides example inventory data with sample items for demo.
        /// </summary>
        List<InventoryItem> inventoryData
        {
            // The getter builds a new list each time it is read, and nothing is cached. The sprite
            // names have to match assets in a Resources folder, and a missing sprite gives a null
            // icon, leaving the gray placeholder background visible.
            get
            {
                List<InventoryItem> inv = new List<InventoryItem>();

                InventoryItem item1 = new InventoryItem
                {
                    itemName = "Beer",
                    icon = Resources.Load<Sprite>("Beer"),
                    isSalvageable = false,
                    isEquipable = false,
                    isConsumable = true
                };
                inv.Add(item1);

                InventoryItem item2 = new InventoryItem
                {
                    itemName = "Pickaxe",
                    icon = Resources.Load<Sprite>("PickAxe"),
                    isSalvageable = true,
                    isEquipable = true,
                    isConsumable = false
                };
                inv.Add(item2);

                InventoryItem item3 = new InventoryItem
                {
                    itemName = "Satchel",
                    icon = Resources.Load<Sprite>("Satchel"),
                    isSalvageable = false,
                    isEquipable = true,
                    isConsumable = false
                };
                inv.Add(item3);

                return inv;
            }
        }
    }
}
