using System;
using UnityEngine.UIElements;
/// <summary>
///  A MouseManipulator that allows you to customize
///  the number of clicks and the button triggering the action.
/// </summary>
namespace CALRERA.WindowFramework.Manipulators
{
    /// <summary>
    /// The action runs on mouse down only when the button and click count match the filter, so a
    /// clickCount of 2 fires on the second press of a double click.
    /// </summary>
    public class ClickActivatorConfigurable : MouseManipulator
    {
        private System.Action _action; // The action to execute on activation

        public ClickActivatorConfigurable(System.Action action = null)
        {
            Init(1,MouseButton.LeftMouse,action);
        }

        public ClickActivatorConfigurable(int clickCount, System.Action action)
        {
            Init(clickCount, MouseButton.LeftMouse, action);
        }
        public ClickActivatorConfigurable(int clickCount, MouseButton button, System.Action action)
        {
            Init(clickCount, button, action);
        }

        private void Init(int clickCount,MouseButton button, System.Action action) 
        {
            _action = action;

            // Each Init call adds one filter, and any matching filter starts the manipulation.
            activators.Add(new ManipulatorActivationFilter
            {
                button = button,
                clickCount = clickCount
            });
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
            if (CanStartManipulation(evt)) // Use CanStartManipulation if extending base class
            {
                _action?.Invoke(); // Trigger the action
                // Stopped only when the action fires, so clicks that do not match still bubble to
                // parents.
                evt.StopPropagation(); // Stop further event handling
            }
        }
    }
}
