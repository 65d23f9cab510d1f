// Stand-in for the Unity engine's UI Toolkit, not the engine: events, their dispatch and the manipulators,
// written from how the project's code calls them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum MouseButton { LeftMouse, RightMouse }

    public static class PointerId
    {
        public const int mousePointerId = 0;
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase
    {
        private static long lastTypeId;
        internal static long NextTypeId() => ++lastTypeId;
        internal bool stopped;

        public VisualElement target { get; internal set; }
        public Vector2 originalMousePosition { get; internal set; }
        public long eventTypeId { get; protected set; }
        internal virtual bool bubbles => false;

        public void StopPropagation() => stopped = true;

        /// <summary>
        /// Root to target for trickle-down callbacks, the target's own, then back up to the root for
        /// events that bubble; other events reach the target alone.
        /// </summary>
        internal static void Dispatch(VisualElement target, EventBase evt)
        {
            evt.target = target;
            if (!evt.bubbles)
            {
                target.Invoke(evt, null);
                return;
            }
            var path = new List<VisualElement>();
            for (var element = target.parent; element != null; element = element.parent) path.Add(element);
            for (var i = path.Count - 1; i >= 0 && !evt.stopped; i--) path[i].Invoke(evt, TrickleDown.TrickleDown);
            if (!evt.stopped) target.Invoke(evt, null);
            foreach (var element in path.TakeWhile(_ => !evt.stopped)) element.Invoke(evt, TrickleDown.NoTrickleDown);
        }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        private static readonly long typeId = NextTypeId();
        protected EventBase() => eventTypeId = typeId;
        public static long TypeId() => typeId;
    }

    public interface IMouseEvent
    {
        int button { get; }
        int clickCount { get; }
    }

    public abstract class MouseEventBase<T> : EventBase<T>, IMouseEvent where T : MouseEventBase<T>, new()
    {
        public Vector2 mousePosition { get; internal set; }
        public Vector2 localMousePosition { get; internal set; }
        public int button { get; internal set; }
        public int clickCount { get; internal set; }
        internal override bool bubbles => true;
    }

    public class MouseDownEvent : MouseEventBase<MouseDownEvent> { }
    public class MouseMoveEvent : MouseEventBase<MouseMoveEvent> { }
    public class MouseUpEvent : MouseEventBase<MouseUpEvent> { }
    public class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent> { internal override bool bubbles => false; }
    public class MouseLeaveWindowEvent : MouseEventBase<MouseLeaveWindowEvent> { internal override bool bubbles => false; }

    public interface IPointerEvent { }

    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent where T : PointerEventBase<T>, new()
    {
        public Vector2 position { get; internal set; }
        public int button { get; internal set; }
        public int pressedButtons { get; internal set; }
        internal override bool bubbles => true;
    }

    public class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public class PointerEnterEvent : PointerEventBase<PointerEnterEvent> { internal override bool bubbles => false; }
    public class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent> { internal override bool bubbles => false; }
    public class ClickEvent : PointerEventBase<ClickEvent> { }
    public class PointerCaptureEvent : EventBase<PointerCaptureEvent> { }
    public class PointerCaptureOutEvent : EventBase<PointerCaptureOutEvent> { }
    public class NavigationSubmitEvent : EventBase<NavigationSubmitEvent> { internal override bool bubbles => true; }
    public class NavigationCancelEvent : EventBase<NavigationCancelEvent> { internal override bool bubbles => true; }
    public class AttachToPanelEvent : EventBase<AttachToPanelEvent> { }
    public class DetachFromPanelEvent : EventBase<DetachFromPanelEvent> { }

    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; internal set; }
        public Rect newRect { get; internal set; }
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        /// <summary>
        /// Unity's ChangeEvent also carries previousValue; this one carries only the new value.
        /// </summary>
        public T newValue { get; internal set; }
        internal override bool bubbles => true;
    }

    /// <summary>While an element holds the mouse capture, mouse and pointer events go to it.</summary>
    public static class MouseCaptureController
    {
        public static void CaptureMouse(this VisualElement element)
        {
            if (element.panelOwner == null || element.panelOwner.capture == element) return;
            element.panelOwner.capture?.ReleaseMouse();
            element.panelOwner.capture = element;
            EventBase.Dispatch(element, new PointerCaptureEvent());
        }

        public static void ReleaseMouse(this VisualElement element)
        {
            if (element.panelOwner?.capture != element) return;
            element.panelOwner.capture = null;
            EventBase.Dispatch(element, new PointerCaptureOutEvent());
        }

        public static bool HasMouseCapture(this VisualElement element) => element.panelOwner?.capture == element;
    }

    public abstract class Manipulator
    {
        private VisualElement _target;

        public VisualElement target
        {
            get => _target;
            set
            {
                if (_target != null) UnregisterCallbacksFromTarget();
                _target = value;
                if (value != null) RegisterCallbacksOnTarget();
            }
        }

        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();
    }

    public struct ManipulatorActivationFilter
    {
        public MouseButton button;
        /// <summary>0 takes any press; otherwise a press of at least that many clicks.</summary>
        public int clickCount;
    }

    public abstract class MouseManipulator : Manipulator
    {
        public List<ManipulatorActivationFilter> activators { get; } = new();

        protected bool CanStartManipulation(IMouseEvent e) =>
            activators.Any(a => (int)a.button == e.button && (a.clickCount == 0 || e.clickCount >= a.clickCount));

        protected bool CanStopManipulation(IMouseEvent e) => activators.Any(a => (int)a.button == e.button);
    }

    public abstract class PointerManipulator : MouseManipulator { }

    /// <summary>Fires on a left press and release on its target.</summary>
    public class Clickable : MouseManipulator
    {
        private bool pressed;
        public event Action clicked;

        public Clickable(Action handler)
        {
            clicked = handler;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
        }

        private void OnMouseDown(MouseDownEvent evt) => pressed = CanStartManipulation(evt);

        private void OnMouseUp(MouseUpEvent evt)
        {
            // A left release that reaches the target after a left press on it fires clicked.
            // Unity's Clickable captures the pointer on press and fires only when the release is
            // over the target. This stub neither captures nor checks the position.
            if (!pressed || !CanStopManipulation(evt)) return;
            pressed = false;
            clicked?.Invoke();
        }
    }
}
