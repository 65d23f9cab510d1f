// Stand-in for the Unity engine's UI Toolkit, not the engine: the controls, documents, panels and assets
// that the project's code uses, and the plainest layout that places them; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public string text { get; set; }
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) => this.text = text;
    }

    public class Button : TextElement
    {
        private readonly Clickable clickable;

        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            clickable = new Clickable(clickEvent);
            AddManipulator(clickable);
        }

        public event Action clicked
        {
            add => clickable.clicked += value;
            remove => clickable.clicked -= value;
        }
    }

    /// <summary>What the player's set command and tree read from a field.</summary>
    internal interface IPlayerField
    {
        Action Edit(string text);
        string ValueText { get; }
    }

    /// <summary>Setting a different value sends ChangeEvent to the value changed callbacks.</summary>
    public abstract class BaseField<T> : VisualElement, IPlayerField
    {
        private T _value;

        protected BaseField(string label)
        {
            labelElement.text = label;
            hierarchy.Add(labelElement);
        }

        public Label labelElement { get; } = new();

        public string label
        {
            get => labelElement.text;
            set => labelElement.text = value;
        }

        public virtual T value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                // The ChangeEvent goes out whether or not the field is in a panel. Unity sends
                // ChangeEvent only from a field attached to a panel; a detached field just stores
                // the value.
                EventBase.Dispatch(this, new ChangeEvent<T> { newValue = value });
            }
        }

        public void RegisterValueChangedCallback(EventCallback<ChangeEvent<T>> callback) => RegisterCallback(callback);
        public void UnregisterValueChangedCallback(EventCallback<ChangeEvent<T>> callback) => UnregisterCallback(callback);

        internal abstract T Parse(string text);

        Action IPlayerField.Edit(string text)
        {
            var parsed = Parse(text);
            return () => value = parsed;
        }

        string IPlayerField.ValueText => Convert.ToString(_value, CultureInfo.InvariantCulture);
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle(string label) : base(label) { }
        internal override bool Parse(string text) => bool.Parse(text);
    }

    public class TextField : BaseField<string>
    {
        public TextField(string label) : base(label) { }
        internal override string Parse(string text) => text;
    }

    /// <summary>The value is kept between lowValue and highValue.</summary>
    public class Slider : BaseField<float>
    {
        public Slider() : base(null) { }
        public float lowValue { get; set; }
        public float highValue { get; set; } = 10;
        public float pageSize { get; set; }
        public bool showInputField { get; set; }

        public override float value
        {
            get => base.value;
            set => base.value = Math.Clamp(value, lowValue, highValue);
        }

        internal override float Parse(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    }

    public class DropdownField : BaseField<string>
    {
        public DropdownField() : base(null) { }
        public List<string> choices { get; set; } = new();
        internal override string Parse(string text) => choices.Contains(text) ? text : throw new ArgumentException($"'{text}' is not a choice");
    }

    public class ScrollView : VisualElement
    {
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }
    }

    public class TwoPaneSplitView : VisualElement
    {
        public float fixedPaneInitialDimension { get; set; }
    }

    public class TemplateContainer : VisualElement { }

    public class ListView : VisualElement
    {
        public Func<VisualElement> makeItem { get; set; }
        public Action<VisualElement, int> bindItem { get; set; }
        public IList itemsSource { get; set; }
        public float fixedItemHeight { get; set; }
        public int selectedIndex { get; private set; } = -1;

        /// <summary>
        /// Only the index is stored, so no selection callbacks run. Unity's SetSelection notifies
        /// the selection callbacks; SetSelectionWithoutNotify is the quiet one.
        /// </summary>
        public void SetSelection(int index) => selectedIndex = index;

        /// <summary>Makes and binds one row per entry.</summary>
        public void Rebuild()
        {
            Clear();
            // One row is made and bound for every entry, visible or not. Unity's ListView makes
            // only enough rows to fill its viewport and rebinds them as it scrolls. With 1000
            // entries, this makes 1000 rows.
            for (var i = 0; i < (itemsSource?.Count ?? 0); i++)
            {
                var row = makeItem();
                row.style.height = fixedItemHeight;
                hierarchy.Add(row);
                bindItem(row, i);
            }
        }
    }

    public class StyleSheet : Object { }

    /// <summary>Reads its UXML file: each tag makes the element type of its name; of an inline style, the
    /// width and height in pixels.</summary>
    public class VisualTreeAsset : Object
    {
        internal string file;

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer();
            foreach (var element in XDocument.Load(file).Root!.Elements()) container.Add(Build(element));
            return container;
        }

        public TemplateContainer CloneTree() => Instantiate();

        private static VisualElement Build(XElement xml)
        {
            var type = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + xml.Name.LocalName);
            var element = (VisualElement)Activator.CreateInstance(type ?? typeof(VisualElement));
            element.name = (string)xml.Attribute("name");
            element.tooltip = (string)xml.Attribute("tooltip");
            if (element is TextElement textElement) textElement.text = (string)xml.Attribute("text");
            foreach (var className in ((string)xml.Attribute("class") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                element.AddToClassList(className);
            var inline = ((string)xml.Attribute("style") ?? "").Split(';').Select(rule => rule.Split(':', 2)).Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim().Replace("px", ""));
            if (inline.TryGetValue("width", out var width)) element.style.width = float.Parse(width, CultureInfo.InvariantCulture);
            if (inline.TryGetValue("height", out var height)) element.style.height = float.Parse(height, CultureInfo.InvariantCulture);
            foreach (var child in xml.Elements()) element.Add(Build(child));
            return element;
        }
    }

    public interface IPanel
    {
        VisualElement visualTree { get; }
        VisualElement GetCapturingElement(int pointerId);
    }

    /// <summary>A component whose root is the root of a panel of its own, sized to the screen.</summary>
    public class UIDocument : MonoBehaviour
    {
        private Panel _panel;
        public VisualElement rootVisualElement => (_panel ??= new Panel()).visualTree;
    }

    internal class Panel : IPanel
    {
        internal VisualElement capture;

        internal Panel()
        {
            visualTree.panelOwner = this;
            Player.panels.Add(this);
        }

        public VisualElement visualTree { get; } = new();
        public VisualElement GetCapturingElement(int pointerId) => capture;

        /// <summary>
        /// Lays the tree out and sends GeometryChangedEvent to each element whose rect changed or that is
        /// laid out for the first time; what those handlers change is laid out again, a few passes at most.
        /// </summary>
        internal void Layout()
        {
            for (var pass = 0; pass < 5; pass++)
            {
                var changed = new List<(VisualElement element, Rect oldRect)>();
                Arrange(visualTree, new Rect(0, 0, Screen.width, Screen.height), default, changed);
                if (changed.Count == 0) return;
                foreach (var (element, oldRect) in changed)
                    EventBase.Dispatch(element, new GeometryChangedEvent { oldRect = oldRect, newRect = element.layout });
            }
        }

        /// <summary>
        /// An absolute child sits at its left and top; the others are stacked along the flexDirection and
        /// fill the element across. A set size wins, in pixels or a percentage of the element.
        /// </summary>
        private static void Arrange(VisualElement element, Rect rect, Vector2 origin, List<(VisualElement, Rect)> changed)
        {
            if (!element.laidOut || element.rect != rect) changed.Add((element, element.rect));
            element.rect = rect;
            element.laidOut = true;
            element.world = new Rect(origin.x + rect.x, origin.y + rect.y, rect.width, rect.height);
            var row = element.style.flexDirection.value == FlexDirection.Row;
            float next = 0;
            foreach (var child in element.children.ToList())
            {
                var style = child.style;
                if (style.display.value == DisplayStyle.None) continue;
                var absolute = style.position.value == Position.Absolute;
                // Sizes come only from width, height, min and max, text length and children.
                // Margins, padding, borders, flexGrow, flexShrink, justifyContent and alignItems
                // are ignored, unlike in Unity's flexbox layout. An element with flexGrow 1 in a
                // row still gets only its measured width.
                var width = style.width.Resolve(rect.width) ?? (absolute || row ? Measure(child, true) : rect.width);
                var height = style.height.Resolve(rect.height) ?? (absolute || !row ? Measure(child, false) : rect.height);
                width = Clamp(width, style.minWidth, style.maxWidth, rect.width);
                height = Clamp(height, style.minHeight, style.maxHeight, rect.height);
                var place = absolute ? new Rect(style.left.Resolve(rect.width) ?? 0, style.top.Resolve(rect.height) ?? 0, width, height)
                    : row ? new Rect(next, 0, width, height) : new Rect(0, next, width, height);
                if (!absolute) next += row ? width : height;
                Arrange(child, place, element.world.position, changed);
            }
        }

        private static float Clamp(float size, StyleLength min, StyleLength max, float of) =>
            Math.Max(Math.Min(size, max.Resolve(of) ?? float.MaxValue), min.Resolve(of) ?? 0);

        /// <summary>Unset size: a text is one 20 px line, 8 px a character; a container the sum of its children.</summary>
        private static float Measure(VisualElement element, bool horizontal)
        {
            var style = element.style;
            var size = (horizontal ? style.width : style.height).Resolve(0);
            if (size == null && element is TextElement textElement)
                size = horizontal ? 8 * (textElement.text ?? "").Split('\n').Max(line => line.Length) : 20;
            if (size == null)
            {
                var sizes = element.children.Where(c => c.style.display.value != DisplayStyle.None && c.style.position.value != Position.Absolute)
                    .Select(c => Measure(c, horizontal)).DefaultIfEmpty(0);
                size = horizontal == (style.flexDirection.value == FlexDirection.Row) ? sizes.Sum() : sizes.Max();
            }
            return Clamp(size.Value, horizontal ? style.minWidth : style.minHeight, horizontal ? style.maxWidth : style.maxHeight, 0);
        }
    }
}
