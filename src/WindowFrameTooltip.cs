/*
 * Shows a single floating tooltip next to a target element after a delay. An optional prefix in
 * the target's tooltip text picks the side, and Close or CloseNow hides it again. Show, Close,
 * CloseNow and both fades pause the current _task before replacing it, so only the newest
 * scheduled step keeps running. Theme stylesheets and the fade type come from the
 * WindowFrameController singleton. If reading them throws on first layout, a fixed dark inline
 * style is used instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework
{
    public class WindowFrameTooltip : VisualElement
    {
        private IVisualElementScheduledItem _task;
        private Label _label;
        private TooltipFadeType _tooltipFadeType;


        public WindowFrameTooltip()
        {
            name = "Tooltip";
            // Ignoring picking lets pointer events pass through the tooltip to the elements below
            // it.
            pickingMode = PickingMode.Ignore;
            AddToClassList("tooltip");

            _label = new Label()
            {
                name = "TooltipLabel",
                pickingMode = PickingMode.Ignore
            };
            
            _label.AddToClassList("tooltip__label");
            Add(_label);

            style.position = Position.Absolute;
            // The tooltip starts hidden and fully transparent. Show and Close both test opacity to
            // tell whether it is already on screen.
            style.visibility = Visibility.Hidden;
            style.opacity = 0;
            
            RegisterCallbackOnce<GeometryChangedEvent>(e =>
            {
                // Any exception here, such as a missing controller instance, switches the tooltip
                // to the inline fallback look. Themes can still arrive later through UpdateTheme.
                try
                {
                    foreach (var stylesheet in WindowFrameController.Instance.CurrentThemeStylesheets)
                    {
                        styleSheets.Add(stylesheet);
                    }
                    _tooltipFadeType = WindowFrameController.Instance.TooltipFadeType;
                }
                catch (Exception)
                {
                    style.backgroundColor = new Color(0, 0, 0, 0.85f);
                    style.paddingTop = 2f;
                    style.paddingBottom = 2f;
                    style.color = Color.white;
                    style.borderBottomColor = Color.gray;
                    style.borderBottomWidth = 1;
                    style.paddingLeft = 10f;
                    style.paddingRight = 10f;
                    style.borderTopColor = Color.gray;
                    style.borderTopWidth = 1;
                    style.borderLeftColor = Color.gray;
                    style.borderLeftWidth = 1;
                    style.borderRightColor = Color.gray;
                    style.borderRightWidth = 1;
                }
            });
            // This is a static event, so the controller calls this instance on every theme change
            // from now on.
            WindowFrameController.OnThemeChanged += UpdateTheme;
        }

        private void UpdateTheme(List<StyleSheet> sheets, List<StyleSheet> oldTheme)
        {
            // A null old theme removes nothing. An empty one clears every sheet on the element
            // before the new theme is added.
            if (oldTheme != null)
            {
                if (oldTheme.Count > 0)
                {
                    foreach (var sheet in oldTheme)
                    {
                        if (sheet)
                        {
                            if (styleSheets.Contains(sheet))
                            {
                                styleSheets.Remove(sheet);
                            }
                        }
                    }
                }
                else
                {
                    styleSheets.Clear();
                }
            }

            if (sheets == null)
            {
                return;
            }

            if (sheets.Count <= 0)
            {
                return;
            }

            foreach (var sheet in sheets)
            {
                styleSheets.Add(sheet);
            }
        }
        
        public void Show(VisualElement target)
        {
            if (!WindowFrameController.Instance.TooltipsActive)
            {
                return;
            }
            
            _task?.Pause();
            
            _tooltipFadeType = WindowFrameController.Instance.TooltipFadeType;
            
            // The delay is in milliseconds: a 0.5 second show delay gives 502. When the tooltip is
            // already partly visible, it is re-targeted after only 2 ms.
            var delay = ((WindowFrameController.Instance.TooltipShowDelay) * 1000) + 2;
            
            if (style.opacity.value > 0)
            {
                delay = 2f;
            }
            
            char hint = 'T';
            
            var tooltip = target.tooltip;
            // A prefix is a letter followed by a colon. "r:Save" puts "Save" on the right, an
            // unknown letter as in "x:Save" puts it below, and text with no prefix goes above.
            // Because of the length check, a two-character text such as "L:" is shown as typed.
            if (tooltip.Length > 2 && tooltip[1] == ':')
            {
                hint = target.tooltip[0] switch
                {
                    'B' => 'B',
                    'b' => 'B',
                    'T' => 'T',
                    't' => 'T',
                    'L' => 'L',
                    'l' => 'L',
                    'R' => 'R',
                    'r' => 'R',
                    _ => 'B'
                };
                tooltip = target.tooltip.Substring(2);
            }

            _label.text = tooltip;
            
            MarkDirtyRepaint();

            _task = schedule.Execute(() =>
            {
                float targetX;
                float targetY;
                switch (hint)
                {
                    case 'L':
                        // Each side keeps a 5 pixel gap from the target. For example, 'L' with a
                        // target starting at x 300 and a tooltip 120 wide gives targetX 175.
                        targetX = target.worldBound.xMin - worldBound.width - 5;
                        targetY = target.worldBound.center.y - (worldBound.height * 0.5f);
                        break;
                    case 'R':
                        targetX = target.worldBound.xMax + 5;
                        targetY = target.worldBound.center.y - (worldBound.height * 0.5f);
                        break;
                    case 'T':
                        targetX = target.worldBound.center.x - (worldBound.width * 0.5f);
                        targetY = target.worldBound.yMin - worldBound.height - 5;
                        break;
                    default:
                        targetX = target.worldBound.center.x - (worldBound.width * 0.5f);
                        targetY = target.worldBound.yMax + 5;
                        break;
                }

                // Keeps the tooltip inside its parent. The right and bottom checks run last, so
                // they win when the tooltip is larger than the parent.
                if (targetX < parent.worldBound.xMin)
                {
                    targetX = parent.worldBound.xMin;
                }

                if (targetX + this.worldBound.width > parent.worldBound.xMax)
                {
                    targetX = parent.worldBound.xMax - this.worldBound.width;
                }

                if (targetY < parent.worldBound.yMin)
                {
                    targetY = parent.worldBound.yMin;
                }

                if (targetY + this.worldBound.height > parent.worldBound.yMax)
                {
                    targetY = parent.worldBound.yMax - this.worldBound.height;
                }
                
                style.left = targetX;
                style.top = targetY;
                // Fading in needs both a positive fade time and a fade type that includes fading
                // in. Otherwise the tooltip appears at full opacity at once.
                if (WindowFrameController.Instance.TooltipFadeTime > 0.0f && (_tooltipFadeType == TooltipFadeType.FadeIn || _tooltipFadeType == TooltipFadeType.FadeInAndOut))
                {
                    FadeInTooltip();
                }
                else
                {
                    style.visibility = Visibility.Visible;
                    style.opacity = 1f;
                }
                
            }).StartingIn(Mathf.RoundToInt(delay));
        }
        
        private void FadeInTooltip()
        {
            _task?.Pause();
            _task = schedule.Execute(() =>
            {
                var delta = WindowFrameController.Instance.TooltipFadeTime;
                // Opacity rises by frame time divided by fade time. A 0.2 second fade at 16 ms per
                // frame adds 0.08 per frame and reaches 1 in about 13 frames.
                style.opacity = Mathf.Clamp01(resolvedStyle.opacity + (Time.unscaledDeltaTime / delta));
                // Visibility is switched on only after opacity reaches 0.01. The loop ends at full
                // opacity.
                if (resolvedStyle.opacity < 0.01f)
                {
                    return;
                }
                
                style.visibility = Visibility.Visible;
            }).Every(0).Until((() =>
            {
                return resolvedStyle.opacity >= 1;
            }));
        }
        
        public void Close()
        {
            // A tooltip that is still hidden or fading in is hidden at once, with no wait for the
            // fade delay.
            if (style.opacity.value < 1)
            {
                CloseNow();
                return;
            }
            _task?.Pause();
            // Hiding waits TooltipFadeDelay seconds, converted to milliseconds. A Show arriving
            // within that time pauses this task, so the tooltip stays up.
            _task = schedule.Execute(() =>
            {
                if (WindowFrameController.Instance?.TooltipFadeTime > 0 && resolvedStyle.visibility != Visibility.Hidden)
                {
                    // With fade type None or FadeIn the tooltip vanishes when the delay ends. Only
                    // the other types fade it out.
                    if (_tooltipFadeType == TooltipFadeType.None || _tooltipFadeType == TooltipFadeType.FadeIn)
                    {
                        style.visibility = Visibility.Hidden;
                        style.opacity = 0;
                    }
                    else
                    {
                        FadeOutTooltip();
                    }
                }
                else
                {
                    style.visibility = Visibility.Hidden;
                    style.opacity = 0;
                }
            }).StartingIn(Mathf.RoundToInt(WindowFrameController.Instance.TooltipFadeDelay * 1000));
        }

        private void FadeOutTooltip()
        {
            _task?.Pause();
            _task = schedule.Execute(() =>
            {
                var delta = WindowFrameController.Instance.TooltipFadeTime;
                // Opacity falls by frame time divided by fade time until it reaches 0. The tooltip
                // is then hidden and the loop stops.
                style.opacity = Mathf.Clamp01(resolvedStyle.opacity - (Time.unscaledDeltaTime / delta));
                if (resolvedStyle.opacity > 0)
                {
                    return;
                }
                
                style.visibility = Visibility.Hidden;
            }).Every(0).Until((() =>
            {
                return resolvedStyle.opacity <= 0;
            }));
        }

        public void CloseNow()
        {
            // Also cancels a pending Show, so a tooltip that was scheduled to appear never does.
            _task?.Pause();
            _task = null;
            style.visibility = Visibility.Hidden;
            style.opacity = 0;
        }
    }
}
