/*
 * Opens a new context menu built from the stored configuration when the target gets a matching
 * mouse press (by default a single right click) or a navigation submit. A mouse press first closes
 * the shared tooltip, and both paths stop the event before showing the menu.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.Manipulators
{
    public class ContextMenuActivator : MouseManipulator
    {
        private readonly ContextMenuConfig contextMenuConfig;

        /// <summary>
        /// clickCount and button feed the activation filter, so CanStartManipulation accepts only
        /// presses matching both.
        /// </summary>
        public ContextMenuActivator(ContextMenuConfig contextMenuConfig, int clickCount = 1,
            MouseButton button = MouseButton.RightMouse)
        {
            this.contextMenuConfig = contextMenuConfig;

            activators.Add(new ManipulatorActivationFilter
            {
                button = button,
                clickCount = clickCount
            });
        }

        protected override void RegisterCallbacksOnTarget()
        {
            // Registered for the trickle-down phase, so the target handles the press before its
            // children get it, and a matched press is stopped there.
            target.RegisterCallback<MouseDownEvent>(OnMouseDown, TrickleDown.TrickleDown);

            target.RegisterCallback<NavigationSubmitEvent>(OnNavigationSubmit);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown, TrickleDown.TrickleDown);
            target.UnregisterCallback<NavigationSubmitEvent>(OnNavigationSubmit);
            Debug.Log("Unregistering callbacks from target");
        }

        private void OnNavigationSubmit(NavigationSubmitEvent evt)
        {
            evt.StopPropagation();

            // The menu position comes from the event's originalMousePosition rather than from a
            // pointer press.
            ShowContextMenu(evt.originalMousePosition);
        }

        private void OnMouseDown(MouseDownEvent evt)
        {
            if (CanStartManipulation(evt))
            {
                // The shared tooltip exists only when a controller instance is present and tooltips
                // are enabled, so it is closed at once before the menu appears over it.
                if (WindowFrameController.Instance)
                {
                    var windowFrameTooltip = WindowFrameController.WindowFrameTooltip;
                    windowFrameTooltip?.CloseNow();
                }

                evt.StopPropagation();

                ShowContextMenu(evt.mousePosition);
            }
        }

        public void ShowContextMenu(Vector2 mousePosition)
        {
            // A new menu object is made for every opening; nothing is kept between calls.
            var _windowFrameContextMenu = new WindowFrameContextMenu();

            _windowFrameContextMenu.Show(mousePosition, contextMenuConfig, target, () => { }, true);
        }
    }
}
