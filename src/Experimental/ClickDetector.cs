/*
 * Routes pointer down, move and up events on the element into three handlers that only write a log
 * line. A left press starts a sequence, a left release completes it, and other moves report
 * tracking. No state is kept between events.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.Experimental
{
    public class ClickDetector : VisualElement
    {
        public ClickDetector()
        {
            RegisterCallback<PointerDownEvent>(ProcessEvent<PointerDownEvent>);
            RegisterCallback<PointerMoveEvent>(ProcessEvent<PointerMoveEvent>);
            RegisterCallback<PointerUpEvent>(ProcessEvent<PointerUpEvent>);
        }
        
        /// <summary>
        /// A single generic handler serves all three registrations and branches on eventTypeId;
        /// events matching no branch, such as another button's press, are dropped.
        /// </summary>
        private void ProcessEvent<TEvent>(PointerEventBase<TEvent> evt)
            where TEvent : PointerEventBase<TEvent>, new()
        {
            if (evt.eventTypeId == PointerDownEvent.TypeId() && evt.button == 0)
            {
                StartClickTracking(evt);
                return;
            }

            if (evt.eventTypeId == PointerMoveEvent.TypeId())
            {
                // A move whose button field is 0 carries a left-button change: bit 0 of
                // pressedButtons set means it went down, clear means it went up.
                if (evt.button == 0 && (evt.pressedButtons & 1) == 1)
                {
                    StartClickTracking(evt);
                    return;
                }
                if (evt.button == 0 && (evt.pressedButtons & 1) == 0)
                {
                    SendClickEvent(evt);
                    return;
                }
                UpdateClickStatus(evt);
                return;
            }

            if (evt.eventTypeId == PointerUpEvent.TypeId() && evt.button == 0)
            {
                SendClickEvent(evt);
                return;
            }
        }

        private void StartClickTracking(IPointerEvent evt)
        {
            Debug.Log("Starting click sequence");
        }

        private void UpdateClickStatus(IPointerEvent evt)
        {
            Debug.Log("Tracking");
        }

        private void SendClickEvent(IPointerEvent evt)
        {
            Debug.Log("Completed click");
        }
    }
}
