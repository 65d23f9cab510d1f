/*
 * Moves a window by dragging with the left button. A press finds the enclosing WindowFrame or
 * falls back to the target, raises it, records where inside it the press landed and captures the
 * mouse. Each captured move sets left and top so that grab point follows the cursor within the
 * screen, and release ends the drag.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.Manipulators
{
    public class WindowFrameDragger : MouseManipulator
    {
        /// <summary>
        /// Distance from the window's left and top edges to the press point, kept for the whole
        /// drag.
        /// </summary>
        private float _clickXOffset;
        private float _clickYOffset;
        private bool _isActive;

        public WindowFrameDragger()
        {
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            _isActive = false;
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
            if (!CanStartManipulation(e)) return;
            VisualElement _targetWindow = target.GetFirstOfType<WindowFrame>();

            // A locked window, or one that disallows moving, is neither raised nor captured, so no
            // drag begins.
            if(_targetWindow is WindowFrame windowFrame && (windowFrame.Locked == true || !windowFrame.AllowMove))
            {
                return;
            }

            if (_targetWindow == null)
                _targetWindow = target;

            if (_targetWindow == null) return;

            _targetWindow.BringToFront();

            _isActive = true;
            // E.g. a press at x 300 on a window whose left is 250 gives an offset of 50; a later
            // move to x 400 sets left to 350.
            _clickXOffset = e.mousePosition.x - _targetWindow.resolvedStyle.left;
            _clickYOffset =
                e.mousePosition.y - _targetWindow
                    .resolvedStyle.top;
            target.CaptureMouse();
        }

        private void OnMouseMove(MouseMoveEvent e)
        {
            if (!_isActive || !target.HasMouseCapture()) return;
            // The window is looked up again on every move rather than stored at press time.
            var _targetWindow = target.GetFirstOfType<WindowFrame>() ?? target;
            var newWindowLocation = GetClampedWindowLocation(e.mousePosition.x, e.mousePosition.y, _targetWindow);

            _targetWindow.style.top = newWindowLocation.y;
            _targetWindow.style.left = newWindowLocation.x;
            e.StopPropagation();
        }

        private void OnMouseUp(MouseUpEvent e)
        {
            if (!_isActive || !target.HasMouseCapture() || !CanStartManipulation(e)) return;
            _isActive = false;
            target.ReleaseMouse();
            e.StopPropagation();
        }

        private Vector2 GetClampedWindowLocation(float rootX, float rootY, VisualElement _targetWindow)
        {
            var screenX = rootX - _clickXOffset;
            var screenY = rootY - _clickYOffset;
            
            var screenRight = screenX + _targetWindow.layout.size.x;
            var screenBottom = screenY + _targetWindow.layout.size.y;

            // The right and bottom checks run after the zero checks and use the unclamped edges,
            // so they win when both fire. E.g. screen width 1920, window width 400, x 1600 gives
            // right 2000, and x becomes 1520.
            if (screenX <= 0)
                screenX = 0;
            if (screenY <= 0)
                screenY = 0;
            if (screenRight >= Screen.width)
                screenX = Screen.width - _targetWindow.layout.size.x;
            if (screenBottom >= Screen.height)
                screenY = Screen.height - _targetWindow.layout.size.y;

            return new Vector2(screenX, screenY);
        }
    }
}
