/*
 * Gives the element it is attached to a random background colour on a right double-click, and
 * stops that event from propagating further.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.Experimental
{
    public class DoubleClickActivator : MouseManipulator
    {

        public DoubleClickActivator()
        {
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.RightMouse, clickCount = 2 });
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
        }
        
        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
        }

        private void OnMouseDown(MouseDownEvent evt)
        {
            if (CanStartManipulation(evt))
            {
                // Hue spans the full range, saturation is fixed at 1 and value falls between 0.5
                // and 1, so the colour is fully saturated and never darker than half brightness.
                target.style.backgroundColor = UnityEngine.Random.ColorHSV(0f, 1f, 1f, 1f, 0.5f, 1f);

                evt.StopPropagation();
            }
        }
    }
}
