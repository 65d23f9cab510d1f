/*
 * Builds a floating context menu from a ContextMenuConfig, places it beside a target element, and
 * removes it when the pointer leaves, a pointer is pressed or navigation is cancelled. Show
 * attaches the element to an overlay and creates one row per visible item. Placement waits for the
 * first geometry change, when the menu's measured size is known. Leaving the menu starts
 * FadeAndRemove, a delayed fade driven by the element's scheduler. Every removal path ends in
 * RemoveNow, which stops that task, detaches the element and fires the close callback.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework
{
    public class WindowFrameContextMenu : VisualElement
    {
        private float _fadeTime;
        private float _delay;
        private IVisualElementScheduledItem _task;
        private Action _onClose;
        public void Show(Vector2 mousePosition, ContextMenuConfig config, VisualElement target, Action onClose, bool selfAdd = true)
        {
            // Falls back to the window frame's parent as the overlay; a target outside any
            // WindowFrame has none, and then needs the controller's root.
            var overlay = target.GetFirstOfType<WindowFrame>()?.parent;
            
            if (WindowFrameController.Instance)
            {
                overlay = WindowFrameController.UIRoot;
            }
        
            // Keeps one context menu per overlay: any menu already there is detached before this
            // one is added. That detach bypasses the old menu's RemoveNow, so its close callback
            // does not fire.
            overlay.Q<WindowFrameContextMenu>()?.RemoveFromHierarchy();

            // With selfAdd false the caller must add the menu to a hierarchy, because placement
            // below reads parent.worldBound.
            if (selfAdd)
            {
                overlay.Add(this);
            }
        
            RegisterCallback<MouseLeaveEvent>(evt => { FadeAndRemove(); });
            RegisterCallback<MouseLeaveWindowEvent>(evt => { FadeAndRemove(); });
            RegisterCallback<NavigationCancelEvent>(evt => { RemoveNow(); });
            // A press on an item reaches the item's own handler first and then bubbles up to this
            // one. So any press in the menu closes it, including one on the title, a separator or
            // a disabled row.
            RegisterCallback<PointerDownEvent>(evt => { RemoveNow(); });

            style.position = Position.Absolute;
            style.flexGrow = 0;
            // Told once of the close, however the menu closes.
            _onClose = onClose;

            // Create context menu container
            var menu = new VisualElement();
            Add(menu);
            menu.name = "ContextMenu";
            menu.AddToClassList("context-menu");
            
            if (!string.IsNullOrEmpty(config.Title))
            {
                var titleLabel = new Label(config.Title) { name = "ContextMenuTitleLabel" };
                titleLabel.AddToClassList("context-menu__title-label");
                menu.Add(titleLabel);
            }

            if (WindowFrameController.Instance)
            {
                // Both values are in seconds. FadeAndRemove converts the delay to milliseconds, so
                // the 0.75 fallback becomes a 750 ms wait before fading starts.
                _delay = WindowFrameController.Instance.ContextMenuFadeDelay;
                _fadeTime = WindowFrameController.Instance.ContextMenuFadeTime;
            }
            else
            {
                _delay = 0.75f;
                _fadeTime = 0.75f;
            }

            // Add menu items from configuration
            var menuItemCount = 0;
            foreach (var item in config.Items)
            {
                // Only an explicit false hides an item; a null IsVisible counts as visible.
                if (item.IsVisible?.Invoke() == false) continue;
                
                // Separators are counted too, so a config holding only visible separators shows
                // them instead of the empty-menu label.
                menuItemCount++;
                
                if (item.IsSeparator)
                {
                    var separator = new VisualElement() { name = "ContextMenuSeparator" };
                    separator.AddToClassList("context-menu__separator");
                    menu.Add(separator);
                    continue; // Skip to the next item
                }
                
                // The wrapper closes the menu after the item's action runs. AddMenuItem's handler
                // then calls RemoveNow a second time, and that call finds _onClose already
                // cleared.
                menu.Add(AddMenuItem(item.Label, item.IsChecked?.Invoke() == true, item.IsDisabled?.Invoke() == true, () =>
                {
                    item.Action?.Invoke();
                    RemoveNow();
                }));
            }

            if (menuItemCount == 0)
            {
                var noOptionsLabel = new Label("No options available");
                noOptionsLabel.name = "ContextMenuNoOptionsLabel";
                noOptionsLabel.AddToClassList("context-menu__no-option-label");
                menu.Add(noOptionsLabel);
            }

            MarkDirtyRepaint();
            // worldBound of this element and of the target only hold real sizes after layout. It
            // is registered once, so later size changes do not move the menu.
            RegisterCallbackOnce<GeometryChangedEvent>(e =>
            {
                if (WindowFrameController.Instance)
                {
                    foreach (var stylesheet in WindowFrameController.Instance.CurrentThemeStylesheets)
                    {
                        styleSheets.Add(stylesheet);
                    }
                }
                
                var targetX = target.worldBound.xMin;
                var targetY = target.worldBound.yMin;
                // Example: a 100 by 20 target gives offsetX 52 and offsetY 12. With left at the
                // target's xMin, the content then starts 2 pixels past the target's centre.
                var offsetY = target.resolvedStyle.height / 2.0f + 2.0f;
                var offsetX = target.resolvedStyle.width / 2.0f + 2.0f;
                
                style.paddingTop = offsetY;
                style.paddingLeft = offsetX;
                
                if (targetX < parent.worldBound.xMin)
                {
                    targetX = parent.worldBound.xMin;
                }

                // Clamps are applied left then right, and top then bottom, so a menu larger than
                // the parent ends up aligned to the right or bottom edge.
                // The padding set above is not laid out yet, so it is added to the measured size.
                if (targetX + this.worldBound.width + offsetX > parent.worldBound.xMax)
                {
                    // Example: parent xMax 800, menu width 200, offsetX 52 and a target at x 600
                    // give 852 > 800, so targetX becomes 548.
                    targetX = parent.worldBound.xMax - this.worldBound.width - offsetX;
                }

                if (targetY < parent.worldBound.yMin)
                {
                    targetY = parent.worldBound.yMin;
                }

                if (targetY + this.worldBound.height + offsetY > parent.worldBound.yMax)
                {
                    targetY = parent.worldBound.yMax - this.worldBound.height - offsetY;
                }

                // In play mode the clamped world coordinates become left and top. In edit mode the
                // position is taken relative to the window frame's parent, and the clamping above
                // is not used.
                if (Application.isPlaying)
                {
                    style.left = targetX;
                    style.top = targetY;
                }
                else
                {
                    var windowFrame = target.GetFirstOfType<WindowFrame>();
                    style.left = target.worldBound.xMin - windowFrame.parent.worldBound.x;
                    style.top = target.worldBound.yMin - windowFrame.parent.worldBound.y;
                }
            }, TrickleDown.TrickleDown);
        }

        private void FadeAndRemove()
        {
            _task = schedule.Execute(() =>
            {
                // Disabling the rows when the fade starts stops them from reacting to presses
                // while the menu disappears.
                SetDisabledForFade();
                if (_fadeTime <= 0.0f || resolvedStyle.visibility == Visibility.Hidden)
                {
                    RemoveNow();
                    return;
                }
                
                // The one-shot item is paused and then replaced by the per-frame loop, so a later
                // RemoveNow pauses the loop that is actually running.
                _task?.Pause();
                _task = schedule.Execute(() =>
                {
                    // The step uses real frame time and ignores Time.timeScale. With _fadeTime
                    // 0.75 and 16 ms frames, delta is about 0.021, so the fade takes about 47
                    // frames. The 0.01 floor keeps the divisor positive.
                    var delta = Time.unscaledDeltaTime / Mathf.Max(_fadeTime, 0.01f);
                    style.opacity = Mathf.Clamp01(resolvedStyle.opacity - delta);
                    if (resolvedStyle.opacity > 0)
                    {
                        return;
                    }

                    style.visibility = Visibility.Hidden;
                    RemoveNow();
                }).Every(0).Until((() =>
                {
                    return resolvedStyle.opacity <= 0;
                }));
            }).StartingIn(Mathf.RoundToInt(_delay * 1000));
        }

        private void SetDisabledForFade()
        {
            // Children() holds only the menu container added in Show. The class and
            // SetEnabled(false) therefore go on that container, and disabling it disables every
            // row beneath it.
            foreach (var element in Children())
            {
                element.AddToClassList("context-menu__item-disabled");
                element.SetEnabled(false);
            }
        }
        
        private VisualElement AddMenuItem(string text, bool isChecked, bool isDisabled, Action action = null)
        {
            var itemContainer = new VisualElement()
            {
                name = "ContextMenuItem",
                style =
                {
                    flexDirection = FlexDirection.Row,
                    flexGrow = 1f
                }
            };
            var itemCheckedBox = new VisualElement()
            {
                name = "ContextMenuItemCheckedBox"
            };
            itemCheckedBox.AddToClassList("context-menu__item-checked-box");
            // The box is hidden rather than removed from layout, so it keeps its space and checked
            // and unchecked rows stay aligned.
            itemCheckedBox.style.visibility = isChecked ? Visibility.Visible : Visibility.Hidden;

            var itemLabel = new Label(text)
            {
                name = "ContextMenuItemLabel",
                pickingMode = PickingMode.Position,
            };
        
            itemContainer.AddToClassList("context-menu__item");
            itemContainer.AddToClassList(isDisabled ? "context-menu__item-disabled" : "");
            itemLabel.AddToClassList("context-menu__item-label");
        
            // A disabled row gets no handler, so its action never runs. The press still bubbles up
            // to the menu's own PointerDown handler and closes the menu.
            if (!isDisabled)
            {
                itemContainer.RegisterCallback<PointerDownEvent>(evt =>
                {
                    action?.Invoke();
                    RemoveNow();
                });
            }

            itemContainer.Add(itemLabel);
            itemContainer.Add(itemCheckedBox);
            return itemContainer;
        }
        
        private void RemoveNow()
        {
            _task?.Pause();
            _task = null;
            
            UnregisterCallback<MouseLeaveEvent>(evt => { });
            UnregisterCallback<MouseLeaveWindowEvent>(evt => { });
            UnregisterCallback<NavigationCancelEvent>(evt => { });
            UnregisterCallback<PointerDownEvent>(evt => { });
            RemoveFromHierarchy();
            // Clears the active window only in play mode, and only when a controller instance
            // exists.
            if (Application.isPlaying && WindowFrameController.Instance)
            {
                WindowFrameController.Instance.SetActiveWindow(null);
            }
            var onClose = _onClose;
            _onClose = null;
            onClose?.Invoke();
        }
    }
}
