/*
 * Describes one context menu entry as plain data: a label, an action, optional predicates for
 * visibility, disabled and checked state, and a separator flag. WindowFrameContextMenu reads these
 * fields while it builds the menu, so each predicate runs once per showing and its result stays
 * fixed until the menu is reopened.
 */
using System;

namespace CALRERA.WindowFramework
{
    public class ContextMenuItem
    {
        public string Label;
        public Action Action;
        public Func<bool> IsVisible;
        public Func<bool> IsDisabled;
        public bool IsSeparator;
        public Func<bool> IsChecked;
        public object UserData;

        /// <summary>
        /// This is the only overload that supplies every predicate. The longer overloads store
        /// exactly what is passed, so an omitted isVisible, isDisabled or isChecked stays null. The
        /// menu treats a null visibility predicate as visible and a null disabled or checked
        /// predicate as false, so there null behaves like these default lambdas.
        /// </summary>
        public ContextMenuItem(string label, Action action = null)
        {
            IsSeparator = false;
            Label = label;
            Action = action;
            IsVisible = () => true;
            IsDisabled = () => false;
            UserData = null;
            IsChecked = () => false;
        }

        public ContextMenuItem(string label, Action action = null, Func<bool> isVisible = null)
        {
            IsSeparator = false;
            Label = label;
            Action = action;
            IsVisible = isVisible;
            IsDisabled = () => false;
            UserData = null;
            IsChecked = () => false;
        }
        
        public ContextMenuItem(string label, Action action = null, Func<bool> isVisible = null, Func<bool> isDisabled = null)
        {
            IsSeparator = false;
            Label = label;
            Action = action;
            IsVisible = isVisible;
            IsDisabled = isDisabled;
            UserData = null;
            IsChecked = () => false;
        }
        
        public ContextMenuItem(string label, Action action = null, Func<bool> isVisible = null, Func<bool> isDisabled = null, Func<bool> isChecked = null)
        {
            IsSeparator = false;
            Label = label;
            Action = action;
            IsVisible = isVisible;
            IsDisabled = isDisabled;
            UserData = null;
            IsChecked = isChecked;
        }
        
        public ContextMenuItem(string label, Action action = null, Func<bool> isVisible = null, Func<bool> isDisabled = null, Func<bool> isChecked = null, object userData = null)
        {
            IsSeparator = false;
            Label = label;
            Action = action;
            IsVisible = isVisible;
            IsDisabled = isDisabled;
            UserData = userData;
            IsChecked = isChecked;
        }
        
        /// <summary>
        /// Separator entry. For new ContextMenuItem(), C# picks this constructor over the
        /// all-optional one below, because it needs no default values. IsDisabled returns true
        /// here, but the menu never reads it for separators.
        /// </summary>
        public ContextMenuItem()
        {
            IsSeparator = true;
            Label = null;
            Action = null;
            IsVisible = () => true;
            IsDisabled = () => true;
            UserData = null;
            IsChecked = () => false;
        }
        
        /// <summary>
        /// isSeparator defaults to true, so a normal item built through this overload must pass
        /// false explicitly.
        /// </summary>
        public ContextMenuItem(bool isSeparator = true, string label = null, Action action = null, Func<bool> isVisible = null, Func<bool> isDisabled = null, Func<bool> isChecked = null, object userData = null)
        {
            IsSeparator = isSeparator;
            Label = label;
            Action = action;
            IsVisible = isVisible;
            IsDisabled = isDisabled;
            UserData = userData;
            IsChecked = isChecked;
        }
    }
}
