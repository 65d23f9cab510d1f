/*
 * Shows and edits the tooltip settings held by the WindowFrameController singleton. Each property
 * reads the controller's value when an instance exists and otherwise returns its own cached field,
 * and each setter writes to both. The constructor builds a toggle, three sliders and a dropdown,
 * seeding each from these properties. On the element's first GeometryChangedEvent,
 * ConfigToInstance re-reads the settings into the controls and then attaches value-changed
 * handlers that send the user's edits to the controller. UxmlSerializedData lets UXML create the
 * element through its parameterless constructor.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using CALRERA.Extensions;

namespace CALRERA.WindowFramework.FormElements
{
    [UxmlElement]
    public partial class TooltipSettingsFormElement : VisualElement
    {
        #region Tooltip Properties
		/// <summary>
		/// Cached copy used when no controller exists; each getter overwrites it with the
		/// controller's value when one does.
		/// </summary>
		private bool _tooltipsEnabled;
		/// <summary>
		/// Reading refreshes the cache from the controller, and writing sets the controller first
		/// and then the cache, so after either call the two agree; the other four properties follow
		/// the same pattern.
		/// </summary>
		public bool TooltipsEnabled
		{
			get
			{
				if (WindowFrameController.Instance)
				{
					_tooltipsEnabled = WindowFrameController.Instance.TooltipsActive;
				}
				return _tooltipsEnabled;
			}
			set
			{
				if (WindowFrameController.Instance)
				{
					WindowFrameController.Instance.TooltipsActive = value;
				}
				_tooltipsEnabled = value;
			}
		}
		[Range(0, 5)]
		private float _tooltipShowDelay;
		public float TooltipShowDelay
		{
			get
			{
				if (WindowFrameController.Instance)
				{
					_tooltipShowDelay = WindowFrameController.Instance.TooltipShowDelay;
				}
				return _tooltipShowDelay;
			}
			set
			{
				if (WindowFrameController.Instance)
				{
					WindowFrameController.Instance.TooltipShowDelay = value;
				}
				_tooltipShowDelay = value;
			}
		}
		[Range(0, 5)]
		private float _tooltipFadeDelay;
		public float TooltipFadeDelay
		{
			get
			{
				if (WindowFrameController.Instance)
				{
					_tooltipFadeDelay = WindowFrameController.Instance.TooltipFadeDelay;
				}
				return _tooltipFadeDelay;
			}
			set
			{
				if (WindowFrameController.Instance)
				{
					WindowFrameController.Instance.TooltipFadeDelay = value;
				}
				_tooltipFadeDelay = value;
			}
		}
		/// <summary>
		/// Stored as the enum itself; the dropdown works with its name, converted with ToString
		/// going out and Enum.Parse coming back.
		/// </summary>
		private TooltipFadeType _tooltipFadeType;
		public TooltipFadeType TooltipFadeType
		{
			get
			{
				if (WindowFrameController.Instance)
				{
					_tooltipFadeType = WindowFrameController.Instance.TooltipFadeType;
				}
				return _tooltipFadeType;
			}
			set
			{
				if (WindowFrameController.Instance)
				{
					WindowFrameController.Instance.TooltipFadeType = value;
				}
				_tooltipFadeType = value;
			}
		}
		[Range(0, 3)]
		private float _tooltipFadeTime;
		public float TooltipFadeTime
		{
			get
			{
				if (WindowFrameController.Instance)
				{
					_tooltipFadeTime = WindowFrameController.Instance.TooltipFadeTime;
				}
				return _tooltipFadeTime;
			}
			set
			{
				if (WindowFrameController.Instance)
				{
					WindowFrameController.Instance.TooltipFadeTime = value;
				}
				_tooltipFadeTime = value;
			}
		}
		#endregion
		#region Fields	
		/// <summary>
		/// Assigned in CreateFormElement during construction, so ConfigToInstance and the callback
		/// methods can use them without null checks.
		/// </summary>
		private SlideToggleControl _tooltipsEnabledToggle;
		private Slider _toolTipFadeTimeSlider;
		private Slider _tooltipShowDelaySlider;
		/// <summary>
		/// The "Hide Delay" slider is bound to the TooltipFadeDelay property.
		/// </summary>
		private Slider _tooltipHideDelaySlider;
		private DropdownField _tooltipFadeTypeField;
		#endregion
		#region Constructor & Destructor
		/// <summary>
		/// The controls are built first so the fields exist, and the sync waits for the first
		/// geometry change, which comes once the element is laid out in a panel.
		/// RegisterCallbackOnce drops the handler after that single call, so later layout changes
		/// do not re-sync.
		/// </summary>
		public TooltipSettingsFormElement() 
		{
			style.flexShrink = 0;
			style.unityTextAlign = UnityEngine.TextAnchor.MiddleLeft;
			Add(CreateFormElement());
			RegisterCallbackOnce<GeometryChangedEvent>(Callback);
		}	
        private void Callback(GeometryChangedEvent evt) => ConfigToInstance();
        	
	    private void OnAttachToPanel(AttachToPanelEvent evt) => ConfigToInstance();
		/// <summary>
		/// The controls are set here before RegisterCallbacks runs, so these assignments do not
		/// send the same values back to the controller. Reading the properties also pulls the
		/// controller's current values into the cached fields.
		/// </summary>
		private void ConfigToInstance() 
		{
			UnregisterCallbacks();
			_tooltipsEnabled = TooltipsEnabled;
			_tooltipShowDelay = TooltipShowDelay;
			_tooltipFadeDelay = TooltipFadeDelay;
			_tooltipFadeType = TooltipFadeType;
			_tooltipFadeTime = TooltipFadeTime;

			_tooltipsEnabledToggle.value = _tooltipsEnabled;
			_toolTipFadeTimeSlider.value = _tooltipFadeTime;
			_tooltipShowDelaySlider.value = _tooltipShowDelay;
			_tooltipHideDelaySlider.value = _tooltipFadeDelay;
			// The name always matches a choice, because the choices are built from the same enum.
			_tooltipFadeTypeField.value = _tooltipFadeType.ToString();
			RegisterCallbacks();
		}		
		~TooltipSettingsFormElement()
		{
			UnregisterCallbacks();
		}
		#endregion
		#region FormBuilder
		/// <summary>
		/// Returns a column wrapper holding a title label and a container with the toggle, the
		/// show-delay slider, the hide-delay slider, the fade-type dropdown and the fade-time
		/// slider, in that order. The class names are hooks for style sheets.
		/// </summary>
		private VisualElement CreateFormElement()
        {
            var wrapper = new VisualElement()
            {
                name = "TooltipSettingsForm",
                style =
                {
                    flexDirection = FlexDirection.Column,
                    flexShrink = 0,
                    flexGrow = 1,
                },
            };
			wrapper.AddToClassList("tooltip__settings-form");
			var label = new Label("Tooltip Settings")
			{
				name = "TooltipSettingsFormTitle",
			};
			label.AddToClassList("tooltip__settings-form-title-label");
			label.AddToClassList("form__label-element");
			wrapper.Add(label);
			var elementContainer = new VisualElement()
			{
				name = "TooltipSettingsFormElementsContainer",
			};
			elementContainer.AddToClassList("tooltip__settings-form-elements-container");
			wrapper.Add(elementContainer);

			_tooltipsEnabledToggle = new SlideToggleControl("Tooltip Enabled")
			{
				name = "TooltipsEnabledToggle",
				tooltip = "Enable or disable tooltips in the window framework.",
				value = TooltipsEnabled,
			};
			elementContainer.Add(_tooltipsEnabledToggle);

			// Slider clamps values to its low and high range, so a controller show delay of 7
			// would appear as 5.
			_tooltipShowDelaySlider = new Slider()
			{
				label = "Show Delay",
				lowValue = 0,
				highValue = 5,
				value = TooltipShowDelay,
				showInputField = true,
				style =
				{
					marginTop = 0,
					marginBottom = 0,
				},
				name = "TooltipShowDelaySlider",
				tooltip = "Delay in seconds the mouse must hover before the tooltip appears.",
			};
			_tooltipShowDelaySlider.AddToClassList("form__slider-element");
			_tooltipShowDelaySlider.labelElement.AddToClassList("form_label-element");
			elementContainer.Add(_tooltipShowDelaySlider);
			_tooltipHideDelaySlider = new Slider()
			{
				name = "TooltipHideDelaySlider",
				label = "Hide Delay",
				lowValue = 0,
				highValue = 5,
				value = TooltipFadeDelay,
				showInputField = true,
				style =
				{
					marginTop = 0,
					marginBottom = 0,
				},
				tooltip = "Delay in seconds the tooltip will remain onscreen after the mouse leaves the control.",
			};
			_tooltipHideDelaySlider.AddToClassList("form__slider-element");
			_tooltipHideDelaySlider.labelElement.AddToClassList("form_label-element");
			elementContainer.Add(_tooltipHideDelaySlider);

			// Create a dropdown field for the fade type
			// Using the FadeType enum from the window framework
			_tooltipFadeTypeField = new DropdownField()
			{
				name = "TooltipFadeType",
			};
			_tooltipFadeTypeField.AddToClassList("form__enum-element");
			_tooltipFadeTypeField.AddToClassList("form__dropdown-element");
			_tooltipFadeTypeField.labelElement.AddToClassList("form_label-element");
			_tooltipFadeTypeField.label = "Fade Type";
			_tooltipFadeTypeField.tooltip = "Type of fade animation to use for the tooltip";
			// Populate the dropdown with values from the TooltipFadeType enum
			foreach (TooltipFadeType fadeType in System.Enum.GetValues(typeof(TooltipFadeType)))
			{
				// Enum.GetValues returns the members ordered by underlying value, so the list
				// order follows the enum's numbering rather than its declaration order.
				_tooltipFadeTypeField.choices.Add(fadeType.ToString());
			}
			// This has to come after the choices are filled, so the assigned name is already one
			// of the entries.
			_tooltipFadeTypeField.value = TooltipFadeType.ToString();
			elementContainer.Add(_tooltipFadeTypeField);

			// Fade time is limited to 0–3 seconds, while the two delay sliders go to 5.
			_toolTipFadeTimeSlider = new Slider()
			{
				label = "Fade Time",
				lowValue = 0,
				highValue = 3,
				value = TooltipFadeTime,
				showInputField = true,
				style =
				{
					marginTop = 0,
					marginBottom = 0,
				},
				name = "ToolTipFadeTimeSlider",
				tooltip = "Time (in seconds) it takes for the tooltip to fade out",
			};
			_toolTipFadeTimeSlider.AddToClassList("form__slider-element");
			_toolTipFadeTimeSlider.labelElement.AddToClassList("form_label-element");
			elementContainer.Add(_toolTipFadeTimeSlider);
			return wrapper;
        }
		#endregion
		#region Callbacks
		/// <summary>
		/// With no controller instance this returns before any handler is attached, so edits only
		/// change the controls themselves. Each handler forwards the new value through a property
		/// setter, except the toggle, which writes to the controller directly. After each handler
		/// is attached, the control is set again from the property, so it shows the controller's
		/// current value.
		/// </summary>
		private void RegisterCallbacks()
		{
			if (WindowFrameController.Instance == null)
			{
				return;
			}
			_tooltipsEnabledToggle.RegisterValueChangedCallback(evt =>
			{
				WindowFrameController.Instance.TooltipsActive = evt.newValue;
			});
			_tooltipsEnabledToggle.value = TooltipsEnabled;

			_toolTipFadeTimeSlider.RegisterValueChangedCallback(evt =>
			{
				TooltipFadeTime = evt.newValue;
			});
			_toolTipFadeTimeSlider.value = TooltipFadeTime;

			_tooltipShowDelaySlider.RegisterValueChangedCallback(evt =>
			{
				TooltipShowDelay = evt.newValue;
			});
			_tooltipShowDelaySlider.value = TooltipShowDelay;

			_tooltipHideDelaySlider.RegisterValueChangedCallback(evt =>
			{
				TooltipFadeDelay = evt.newValue;
			});
			_tooltipHideDelaySlider.value = TooltipFadeDelay;

			_tooltipFadeTypeField.RegisterValueChangedCallback(evt =>
			{
				// Parsing cannot meet an unknown name as long as the choices list is only filled
				// from the same enum.
				TooltipFadeType = (TooltipFadeType)System.Enum.Parse(typeof(TooltipFadeType), evt.newValue);
			});
			_tooltipFadeTypeField.value = TooltipFadeType.ToString();
		}
		public void UnregisterCallbacks()
		{
			_tooltipsEnabledToggle.UnregisterValueChangedCallback(evt =>
			{
			});
			_toolTipFadeTimeSlider.UnregisterValueChangedCallback(evt =>
			{
			});
			_tooltipShowDelaySlider.UnregisterValueChangedCallback(evt =>
			{
			});
			_tooltipHideDelaySlider.UnregisterValueChangedCallback(evt =>
			{
			});
			_tooltipFadeTypeField.UnregisterValueChangedCallback(evt =>
			{
			});
		}
		#endregion
		#region UXML Serialized Data
		/// <summary>
		/// CreateInstance is how UXML and UI Builder construct the element, so an instance loaded
		/// from markup gets the same controls and deferred sync as one created in code.
		/// </summary>
		[Serializable]
        public new class UxmlSerializedData : VisualElement.UxmlSerializedData
        {
			public override object CreateInstance() => new TooltipSettingsFormElement();
		}
		#endregion
	}
}
