/*
 * A UXML form with two sliders that edit the context menu fade delay and fade duration held by
 * WindowFrameController. Each property reads from and writes through to the controller when one
 * exists, and keeps a local copy so the element still works without a controller. The sliders are
 * built in the constructor. On the first geometry change they are refreshed from the properties,
 * and only then do they get change callbacks, so the initial value assignments never write back to
 * the controller.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CALRERA.WindowFramework.FormElements {
    [UxmlElement]
    public partial class ContextMenuSettingsFormElement : VisualElement {
        /// <summary>
        /// Reading refreshes the cached value from the controller first, so it reflects changes
        /// made elsewhere; writing updates both the controller and the cache.
        /// </summary>
        [UxmlAttribute]
        public float ContextMenuFadeTime {
            get {
                if (WindowFrameController.Instance) _contentMenuFadeTime = WindowFrameController.Instance.ContextMenuFadeTime;
                return _contentMenuFadeTime;
            }
            set {
                if (WindowFrameController.Instance) WindowFrameController.Instance.ContextMenuFadeTime = value;
                _contentMenuFadeTime = value;
            }
        }

        /// <summary>
        /// Same pattern as the fade time, backed by the controller's ContextMenuFadeDelay.
        /// </summary>
        [UxmlAttribute]
        public float ContextMenuDelay {
            get {
                if (WindowFrameController.Instance) _contentMenuDelay = WindowFrameController.Instance.ContextMenuFadeDelay;
                return _contentMenuDelay;
            }
            set {
                if (WindowFrameController.Instance) WindowFrameController.Instance.ContextMenuFadeDelay = value;
                _contentMenuDelay = value;
            }
        }

        private float _contentMenuFadeTime;
        private float _contentMenuDelay;

        private Slider _contextMenuFadeTimeSlider;
        private Slider _contextMenuFadeDelaySlider;

        /// <summary>
        /// flexShrink 0 keeps the form from being squeezed by its parent. The backing fields are
        /// seeded from the controller so the sliders start at its values.
        /// </summary>
        public ContextMenuSettingsFormElement() {
            style.flexShrink = 0;
            if (WindowFrameController.Instance != null) {
                _contentMenuFadeTime = WindowFrameController.Instance.ContextMenuFadeTime;
                _contentMenuDelay = WindowFrameController.Instance.ContextMenuFadeDelay;
            }

            Add(CreateFormElement());
            // Runs once, so the sliders are resynced and their callbacks are attached a single
            // time.
            RegisterCallbackOnce<GeometryChangedEvent>(Callback);
        }

        private void Callback(GeometryChangedEvent evt) {
            // Re-reading here picks up any property values assigned after the constructor ran.
            _contextMenuFadeDelaySlider.value = ContextMenuDelay;
            _contextMenuFadeTimeSlider.value = ContextMenuFadeTime;
            RegisterCallbacks();
        }

        public VisualElement CreateFormElement() {
            var root = new VisualElement {
                name = "ContextMenuSettingsForm",
                style = {
                    flexShrink = 0,
                    flexGrow = 1,
                    flexDirection = FlexDirection.Column
                }
            };
            root.AddToClassList("context-menu-settings-form");

            var title = new Label("Context Menu Settings") {
                name = "ContextMenuSettingsFormTitle"
            };
            title.AddToClassList("context-menu-settings-form__title-label");
            root.Add(title);

            var contentContainer = new VisualElement {
                name = "ContextMenuSettingsFormElementsContainer"
            };
            contentContainer.AddToClassList("context-menu-settings-form__elements-container");
            root.Add(contentContainer);


            // The delay range is 0 to 5 seconds, paged in 0.1 steps, and the input field allows
            // typing exact values.
            _contextMenuFadeDelaySlider = new Slider {
                name = "ContextMenuFadeDelaySlider",
                label = "Fade Delay",
                lowValue = 0,
                highValue = 5,
                pageSize = 0.1f,
                value = ContextMenuDelay,
                showInputField = true,
                tooltip = "Delay in seconds before the context menu begins to fade out."
            };
            _contextMenuFadeDelaySlider.AddToClassList("form__slider-element");
            contentContainer.Add(_contextMenuFadeDelaySlider);

            // The fade time range is 0 to 3 seconds.
            _contextMenuFadeTimeSlider = new Slider {
                name = "ContextMenuFadeTimeSlider",
                label = "Fade Time",
                lowValue = 0,
                highValue = 3,
                tooltip = "Duration in seconds for the context menu fade animation.",
                value = ContextMenuFadeTime,
                showInputField = true
            };
            _contextMenuFadeTimeSlider.AddToClassList("form__slider-element");
            contentContainer.Add(_contextMenuFadeTimeSlider);
            return root;
        }

        private void RegisterCallbacks() {
            // Without a controller the sliders still move, but their changes never reach the
            // properties.
            if (!WindowFrameController.Instance) return;
            _contextMenuFadeDelaySlider.RegisterValueChangedCallback(evt => ContextMenuDelay = evt.newValue);
            _contextMenuFadeTimeSlider.RegisterValueChangedCallback(evt => ContextMenuFadeTime = evt.newValue);
        }

        ~ContextMenuSettingsFormElement() {
            _contextMenuFadeDelaySlider.UnregisterValueChangedCallback(evt => { });
            _contextMenuFadeTimeSlider.UnregisterValueChangedCallback(evt => { });
        }
    }
}
