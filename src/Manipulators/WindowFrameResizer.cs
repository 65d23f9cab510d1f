/*
 * Resizes a window by dragging a handle with the left button. A press finds the enclosing
 * WindowFrame, or else the handle's parent, raises it and records how far the press is from the
 * window's bottom-right corner. Each captured move sets width and height so that corner keeps the
 * same offset from the cursor, clamped between minimums and the screen, and release ends the drag.
 * A WindowFrame that disallows resizing ignores the press.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.Manipulators
{
    public class WindowFrameResizer : MouseManipulator
    {
        private bool _active;
        private float _clickXOffset;
        private float _clickYOffset;

        /// <summary>
        /// Hard floor for both sides, applied before the style's own minimums.
        /// </summary>
        private const float MinHeight = 15;
        private const float MinWidth = 15;

        public WindowFrameResizer()
        {
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
        }

        protected override void RegisterCallbacksOnTarget()
        {
            // Register callbacks on the target.
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseMoveEvent>(OnMouseMove);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            // Un-register callbacks from the target.
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            target.UnregisterCallback<MouseMoveEvent>(OnMouseMove);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
        }


        private void OnMouseDown(MouseDownEvent e)
        {
            if (CanStartManipulation(e))
            {
                // The shared tooltip, if any, is closed at once so it does not stay up over the
                // window being resized.
                if (WindowFrameController.Instance)
                {
                    var windowFrameTooltip = WindowFrameController.WindowFrameTooltip;
                    windowFrameTooltip?.CloseNow();
                }
                // Without an enclosing window, the handle's parent is resized.
                VisualElement _targetWindow = target.GetFirstOfType<WindowFrame>();


                if(_targetWindow is WindowFrame windowFrame && windowFrame.AllowResize == false)
                {
                    return;
                }

                if(_targetWindow == null)
                    _targetWindow = target.parent;

                if(_targetWindow == null)
                    return;

                _targetWindow.BringToFront();

                _clickXOffset = e.mousePosition.x - _targetWindow.resolvedStyle.left;
                _clickYOffset = e.mousePosition.y - _targetWindow.resolvedStyle.top;

                // Subtracting the size turns the offset into the distance from the bottom-right
                // corner: left 100, width 300 and a press at x 390 give -10.
                _clickYOffset -= _targetWindow.layout.height;
                _clickXOffset -= _targetWindow.layout.width;

                _active = true;
                target.CaptureMouse();
            }
        }

        protected void OnMouseMove(MouseMoveEvent e)
        {
            if (!_active || !target.HasMouseCapture()) return;

            VisualElement _targetWindow = target.GetFirstOfType<WindowFrame>();

            // Move falls back to the target's parent, as down does.
            if(_targetWindow == null)
                _targetWindow = target.parent;
            
            // Move does not check AllowResize again; it relies on _active, which is set only after
            // the press passed that check.
            var newWindowSize = GetClampedWindowSize(e.mousePosition.x, e.mousePosition.y, _targetWindow);

            _targetWindow.style.width = newWindowSize.x;
            _targetWindow.style.height = newWindowSize.y;

            e.StopPropagation();
        }

        protected void OnMouseUp(MouseUpEvent e)
        {
            // Only a release of the button that started the resize ends it.
            if (!_active || !target.HasMouseCapture() || !CanStopManipulation(e)) return;
            _active = false;
            target.ReleaseMouse();
            e.StopPropagation();
        }

        private Vector2 GetClampedWindowSize(float rootX, float rootY, VisualElement targetWindow)
        {
            // Continuing the example, with xMin 100 a move to x 450 gives width 450 - 100 + 10 =
            // 360.
            var size = 
                new Vector2(
                    rootX - targetWindow.layout.xMin - _clickXOffset, 
                    rootY - targetWindow.layout.yMin - _clickYOffset);

            // Space from the window's top-left corner to the right and bottom edges of the screen.
            var availableSize = 
                new Vector2(
                    Screen.width - targetWindow.layout.xMin,
                    Screen.height - targetWindow.layout.yMin);

            float definedMinWidth = targetWindow.resolvedStyle.minWidth.value;
            float definedMaxWidth = targetWindow.resolvedStyle.maxWidth.value;
            float definedMinHeight = targetWindow.resolvedStyle.minHeight.value;
            float definedMaxHeight = targetWindow.resolvedStyle.maxHeight.value;

            // A resolved maximum of 0 is replaced by the screen size, so it imposes no tighter
            // limit.
            if (definedMaxWidth == 0)
                definedMaxWidth = Screen.width;

            if (definedMaxHeight == 0)
                definedMaxHeight = 

            Screen.height;

            // Clamps run in order: fixed floor, style minimum, style maximum, then available
            // space, so later ones win; a window whose left is at 1900 on a 1920-wide screen is
            // capped at 20 wide even if its minimum is larger.
            if (size.x <= MinWidth)

                size.x = MinWidth;

            if (size.y <= MinHeight)

                size.y = MinHeight;

            if (size.x <= definedMinWidth)
                size.x = definedMinWidth;

            if (size.y <= definedMinHeight)
                size.y = 
                    definedMinHeight;

            if (size.x >= definedMaxWidth)

                size.x = definedMaxWidth;

            if (size.y >= definedMaxHeight)

                size.y = definedMaxHeight;

            if (size.x >= availableSize.x)
                size.x = availableSize.x;
            if (size.y >= availableSize.y)
                size.y = availableSize.y;

            return size;
        }
    }
}
