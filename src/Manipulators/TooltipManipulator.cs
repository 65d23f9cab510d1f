/*
 * Shows the shared window-frame tooltip after the pointer rests over the target for a delay, and
 * hides it on movement, presses, drags and leaving. Enter and leave track whether the pointer is
 * over the target, and mouse moves schedule or cancel a delayed show task. Pointer capture marks a
 * drag that suppresses the tooltip until capture ends or the button is released.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.Manipulators
{
    public class TooltipManipulator : PointerManipulator
    {
        private readonly WindowFrameTooltip _windowFrameTooltip;
        private bool _mouseIsOverTarget;
        private Vector2 _lastMousePosition;
        private bool _tooltipScheduled;
        private bool _isDragging;
        /// <summary>
        /// Moves farther than this from the last seen position cancel a pending show and close a
        /// visible tooltip; smaller moves count as resting.
        /// </summary>
        private const float MOUSE_MOVEMENT_THRESHOLD = 2.0f;
        private IVisualElementScheduledItem _tooltipTask;

        /// <summary>
        /// The controller value is divided by 1000 here and multiplied back when scheduling, so it
        /// acts as milliseconds: 500 gives 0.5 here and a 500 ms delay. Without a controller the
        /// delay is 0.5 s.
        /// </summary>
        private float TooltipShowDelay =>
            WindowFrameController.Instance ? WindowFrameController.Instance.TooltipShowDelay / 1000f : 0.5f;

        public TooltipManipulator()
        {
            // The tooltip is looked up once at construction; if no controller exists then, it
            // stays null and every show and close below is skipped.
            if (WindowFrameController.Instance) _windowFrameTooltip = WindowFrameController.WindowFrameTooltip;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(PointerDown);
            target.RegisterCallback<PointerUpEvent>(PointerUp);
            target.RegisterCallback<PointerEnterEvent>(PointerEnter);
            target.RegisterCallback<PointerLeaveEvent>(PointerLeave);
            target.RegisterCallback<MouseMoveEvent>(MouseMove);

            target.RegisterCallback<PointerCaptureEvent>(OnPointerCaptured);
            target.RegisterCallback<PointerCaptureOutEvent>(OnPointerCaptureOut);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(PointerDown);
            target.UnregisterCallback<PointerUpEvent>(PointerUp);
            target.UnregisterCallback<PointerEnterEvent>(PointerEnter);
            target.UnregisterCallback<PointerLeaveEvent>(PointerLeave);
            target.UnregisterCallback<MouseMoveEvent>(MouseMove);

            target.UnregisterCallback<PointerCaptureEvent>(OnPointerCaptured);
            target.UnregisterCallback<PointerCaptureOutEvent>(OnPointerCaptureOut);
        }

        private void OnPointerCaptured(PointerCaptureEvent evt)
        {
            _isDragging = true;
            HideTooltipImmediately();
        }

        private void OnPointerCaptureOut(PointerCaptureOutEvent evt)
        {
            _isDragging = false;
        }

        private void MouseMove(MouseMoveEvent evt)
        {
            // Also hides while any element in this panel holds the mouse capture, not just this
            // target.
            if (_isDragging || target.panel?.GetCapturingElement(PointerId.mousePointerId) != null)
            {
                HideTooltipImmediately();
                return;
            }

            var movementDistance = Vector2.Distance(_lastMousePosition, evt.mousePosition);
            _lastMousePosition = evt.mousePosition;

            if (movementDistance > MOUSE_MOVEMENT_THRESHOLD)
            {
                _tooltipScheduled = false;
                _tooltipTask?.Pause();

                if (_windowFrameTooltip != null)
                    if (_windowFrameTooltip.style.opacity.value > 0)
                        _windowFrameTooltip.Close();
            }
            else if (_mouseIsOverTarget && !_tooltipScheduled)
            {
                // Only a small move starts the countdown, so holding still after entering shows
                // the tooltip after one delay; the flag stops a second task from being queued
                // meanwhile.
                _tooltipScheduled = true;

                _tooltipTask = target.schedule.Execute(() =>
                {
                    // Conditions are checked again when the delay ends, since the pointer may have
                    // left or a drag begun in the meantime.
                    if (_mouseIsOverTarget && !_isDragging && target.panel?.GetCapturingElement(PointerId.mousePointerId) == null)
                        if (_windowFrameTooltip != null)
                            _windowFrameTooltip.Show(target);
                    _tooltipScheduled = false;
                }).StartingIn((long)(TooltipShowDelay * 1000));
            }
        }

        private void PointerDown(PointerDownEvent evt)
        {
            HideTooltipImmediately();
        }

        private void PointerUp(PointerUpEvent evt)
        {
            _isDragging = false;
        }

        private void PointerEnter(PointerEnterEvent evt)
        {
            _mouseIsOverTarget = true;
            // Seeds the last position so the first move is measured from the entry point rather
            // than a stale position.
            _lastMousePosition = evt.position;
        }

        private void PointerLeave(PointerLeaveEvent evt)
        {
            _mouseIsOverTarget = false;
            _tooltipScheduled = false;
            _tooltipTask?.Pause();

            if (_windowFrameTooltip != null)
            {
                // A tooltip that is not yet fully opaque is closed at once with CloseNow; a fully
                // shown one goes through Close.
                if (_windowFrameTooltip.style.opacity.value < 1)
                    _windowFrameTooltip.CloseNow();
                else
                    _windowFrameTooltip.Close();
            }
        }

        private void HideTooltipImmediately()
        {
            _tooltipScheduled = false;
            _tooltipTask?.Pause();
            if (_windowFrameTooltip != null)
                _windowFrameTooltip.CloseNow();
        }
    }
}
