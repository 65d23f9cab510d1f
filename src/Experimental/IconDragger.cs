/*
 * Lets an element be dragged with the mouse from its container onto any window frame under a given
 * root. A press lifts the element into a shared drag layer at its on-screen coordinates and
 * captures the mouse. Each move shifts it by the pointer's offset from the press point. The
 * release drops it into an overlapping frame or back into its old container. The press handler
 * must run first, since it records the container and start positions that the other two handlers
 * read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.Experimental {
    public class IconDragger : MouseManipulator
    {
        private readonly VisualElement dragArea;
        private bool isMoving;
        private VisualElement originalContainer;
        private Vector2 startPosition;
        private Vector2 startPositionGlobal;
        private Vector2 startPositionLocal;
        private readonly List<VisualElement> dropAreas;

        /// <summary>
        /// Drop targets are the WindowFrame elements under root at construction time, so frames
        /// added later are not checked. The drag layer is the element named "dragArea".
        /// </summary>
        public IconDragger(VisualElement root)
        {
            dropAreas = new List<VisualElement>(root.Query<WindowFrame>().OfType<WindowFrame>().ToList());
            dragArea = root.Q("dragArea");
            isMoving = false;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseMoveEvent>(OnMouseMove);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            target.UnregisterCallback<MouseMoveEvent>(OnMouseMove);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
        }

        private void OnMouseUp(MouseUpEvent evt)
        {
            // A release that no press on the icon began is not a drop.
            if (!isMoving) return;
            var hasHit = false;
            var finalPosition = new Vector2();

            // If several frames overlap, each Add moves the element again, so the last overlapping
            // frame in list order keeps it and sets the offset.
            foreach (var dropArea in dropAreas)
                if (target.worldBound.Overlaps(dropArea.worldBound))
                {
                    dropArea.Add(target);
                    hasHit = true;
                    // The offset is the pre-drag layout position minus the new parent's content
                    // origin. For example, a start of (40, 20) with content at (4, 4) gives left
                    // 36 and top 16.
                    finalPosition.y = startPositionLocal.y - dropArea.contentRect.position.y;
                    finalPosition.x = startPositionLocal.x - dropArea.contentRect.position.x;
                }

            if (!hasHit)
            {
                originalContainer.Add(target);
                finalPosition.y = startPositionLocal.y - originalContainer.contentRect.position.y;
                finalPosition.x = startPositionLocal.x - originalContainer.contentRect.position.x;
            }

            target.style.top = finalPosition.y;
            target.style.left = finalPosition.x;

            dragArea.style.display = DisplayStyle.None;
            isMoving = false;
            MouseCaptureController.ReleaseMouse(target);
            evt.StopPropagation();
        }

        private void OnMouseMove(MouseMoveEvent evt)
        {
            if (!isMoving || !MouseCaptureController.HasMouseCapture(target))
                return;

            // localMousePosition is relative to the dragged element. Pressing at (10, 5) and
            // moving until the pointer reads (14, 5) shifts it 4 to the right.
            var delta = evt.localMousePosition - startPosition;

            target.style.top = target.layout.y + delta.y;
            target.style.left = target.layout.x + delta.x;
        }

        private void OnMouseDown(MouseDownEvent evt)
        {
            originalContainer = target.parent;
            startPosition = evt.localMousePosition;
            startPositionGlobal = target.worldBound.position;
            startPositionLocal = target.layout.position;
            dragArea.style.display = DisplayStyle.Flex;
            // Reparenting into the drag layer lets the element cross container bounds, and it is
            // placed at its previous world coordinates.
            dragArea.Add(target);
            target.style.top = startPositionGlobal.y;
            target.style.left = startPositionGlobal.x;

            isMoving = true;
            // Capture keeps move and up events coming to the element even when the pointer leaves
            // it.
            MouseCaptureController.CaptureMouse(target);
            evt.StopPropagation();
        }
    }
}
