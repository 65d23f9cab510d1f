// Stand-in for the Unity engine's UI Toolkit, not the engine: the element tree, its queries, callbacks,
// scheduler and style sheets, written from how the project's code calls them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Position, Ignore }
    /// <summary>
    /// UsageHints has only DynamicTransform here, at value 0, so a new element's usageHints already
    /// equals DynamicTransform; Unity's enum starts with None at 0 and holds more hints.
    /// </summary>
    public enum UsageHints { DynamicTransform }
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    [AttributeUsage(AttributeTargets.Class)] public class UxmlElementAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public class UxmlAttributeAttribute : Attribute { }

    public class VisualElement
    {
        internal readonly List<VisualElement> children = new();
        internal readonly List<string> classes = new();
        internal readonly List<(Type type, Delegate callback, TrickleDown phase, bool once, Action<EventBase> call)> callbacks = new();
        internal Panel panelOwner;
        internal bool enabledSelf = true, laidOut;
        internal Rect rect, world;

        public string name { get; set; }
        public string tooltip { get; set; }
        public object userData { get; set; }
        public PickingMode pickingMode { get; set; }
        public UsageHints usageHints { get; set; }
        public IStyle style { get; } = new InlineStyle();
        public ResolvedStyle resolvedStyle => new(this);
        public Rect layout => rect;
        public Rect worldBound => world;
        public Rect contentRect => new(0, 0, rect.width, rect.height);
        public IPanel panel => panelOwner;
        public VisualElement parent { get; private set; }
        public Hierarchy hierarchy => new(this);
        public IVisualElementScheduler schedule => new Scheduler(this);
        public VisualElementStyleSheetSet styleSheets { get; } = new();
        public virtual VisualElement contentContainer => this;

        public bool visible
        {
            get => style.visibility.value != Visibility.Hidden;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>A disabled element, and all below it, gets no input.</summary>
        public void SetEnabled(bool value) => enabledSelf = value;

        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !classes.Contains(className)) classes.Add(className);
        }

        public void RemoveFromClassList(string className) => classes.Remove(className);
        public bool ClassListContains(string className) => classes.Contains(className);

        public void Add(VisualElement child) => contentContainer.hierarchy.Add(child);
        /// <summary>
        /// Removing an element that is not a child of the content container does nothing in this
        /// stub, while Unity throws an ArgumentException.
        /// </summary>
        public void Remove(VisualElement child) => contentContainer.RemoveChild(child);
        public void Clear() => contentContainer.children.ToList().ForEach(contentContainer.RemoveChild);
        public IEnumerable<VisualElement> Children() => contentContainer.children.ToList();
        public int childCount => contentContainer.children.Count;
        public void RemoveFromHierarchy() => parent?.RemoveChild(this);
        /// <summary>
        /// Empty in this stub; in Unity it marks the element to be repainted.
        /// </summary>
        public void MarkDirtyRepaint() { }

        public void BringToFront()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Add(this);
        }

        public void SendToBack()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(0, this);
        }

        /// <summary>The element itself first, then its ancestors.</summary>
        public T GetFirstOfType<T>() where T : class
        {
            for (var element = this; element != null; element = element.parent)
                if (element is T found) return found;
            return null;
        }

        public UQueryBuilder<T> Query<T>(string name = null) where T : VisualElement => new(this, name);
        public UQueryBuilder<VisualElement> Query(string name = null) => new(this, name);
        public T Q<T>(string name = null) where T : VisualElement => Query<T>(name).ToList().FirstOrDefault();
        public VisualElement Q(string name = null) => Q<VisualElement>(name);

        public void RegisterCallback<T>(EventCallback<T> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where T : EventBase<T>, new() =>
            callbacks.Add((typeof(T), callback, useTrickleDown, false, e => callback((T)e)));

        public void RegisterCallbackOnce<T>(EventCallback<T> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where T : EventBase<T>, new() =>
            callbacks.Add((typeof(T), callback, useTrickleDown, true, e => callback((T)e)));

        public void UnregisterCallback<T>(EventCallback<T> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where T : EventBase<T>, new()
        {
            var index = callbacks.FindIndex(c => c.type == typeof(T) && c.phase == useTrickleDown && Equals(c.callback, callback));
            if (index >= 0) callbacks.RemoveAt(index);
        }

        public void AddManipulator(Manipulator manipulator) => manipulator.target = this;

        public abstract class UxmlSerializedData
        {
            public abstract object CreateInstance();
        }

        /// <summary>Runs this element's callbacks for the event; the target runs both phases.</summary>
        internal void Invoke(EventBase evt, TrickleDown? phase)
        {
            foreach (var entry in callbacks.ToList())
            {
                if (entry.type != evt.GetType() || (phase != null && entry.phase != phase)) continue;
                if (entry.once) callbacks.Remove(entry);
                Player.Guard(() => entry.call(evt));
            }
        }

        internal void Insert(VisualElement child)
        {
            child.parent?.children.Remove(child);
            children.Add(child);
            child.parent = this;
            child.SetPanel(panelOwner);
        }

        internal void RemoveChild(VisualElement child)
        {
            if (!children.Remove(child)) return;
            child.parent = null;
            child.SetPanel(null);
        }

        /// <summary>Leaving sends DetachFromPanelEvent while panel is still set; joining sends AttachToPanelEvent.</summary>
        private void SetPanel(Panel newPanel)
        {
            if (panelOwner == newPanel) return;
            if (panelOwner != null)
            {
                EventBase.Dispatch(this, new DetachFromPanelEvent());
                if (panelOwner.capture == this) panelOwner.capture = null;
            }
            panelOwner = newPanel;
            laidOut = false;
            if (newPanel != null) EventBase.Dispatch(this, new AttachToPanelEvent());
            foreach (var child in children.ToList()) child.SetPanel(newPanel);
        }

        internal IEnumerable<VisualElement> Descendants()
        {
            yield return this;
            foreach (var child in children.ToList())
                foreach (var element in child.Descendants())
                    yield return element;
        }
    }

    public readonly struct Hierarchy
    {
        private readonly VisualElement owner;
        internal Hierarchy(VisualElement owner) => this.owner = owner;
        public void Add(VisualElement child) => owner.Insert(child);
    }

    /// <summary>Over the element and all below it, in tree order.</summary>
    public class UQueryBuilder<T> where T : VisualElement
    {
        private readonly VisualElement root;
        private readonly string name;

        internal UQueryBuilder(VisualElement root, string name)
        {
            this.root = root;
            this.name = name;
        }

        public UQueryBuilder<T> Build() => this;
        public UQueryBuilder<T2> OfType<T2>() where T2 : VisualElement => new(root, name);
        public List<T> ToList() => root.Descendants().OfType<T>().Where(e => name == null || e.name == name).ToList();
    }

    public class VisualElementStyleSheetSet
    {
        internal readonly List<StyleSheet> sheets = new();

        public void Add(StyleSheet styleSheet)
        {
            if (!sheets.Contains(styleSheet)) sheets.Add(styleSheet);
        }

        public bool Remove(StyleSheet styleSheet) => sheets.Remove(styleSheet);
        public bool Contains(StyleSheet styleSheet) => sheets.Contains(styleSheet);
        public void Clear() => sheets.Clear();
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action action);
    }

    public interface IVisualElementScheduledItem
    {
        void ExecuteLater(long delayMs);
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem Until(Func<bool> stopCondition);
        void Pause();
    }

    internal class Scheduler : IVisualElementScheduler
    {
        private readonly VisualElement owner;
        internal Scheduler(VisualElement owner) => this.owner = owner;

        public IVisualElementScheduledItem Execute(Action action)
        {
            var item = new ScheduledItem { owner = owner, action = action, due = Player.Now };
            Player.scheduled.Add(item);
            return item;
        }
    }

    /// <summary>Runs in the frame loop when due, while its element is in a panel.</summary>
    internal class ScheduledItem : IVisualElementScheduledItem
    {
        internal VisualElement owner;
        internal Action action;
        internal long due, interval = -1;
        private Func<bool> until;

        public void ExecuteLater(long delayMs)
        {
            due = Player.Now + delayMs;
            if (!Player.scheduled.Contains(this)) Player.scheduled.Add(this);
        }

        public IVisualElementScheduledItem StartingIn(long delayMs)
        {
            due += delayMs;
            return this;
        }

        public IVisualElementScheduledItem Every(long intervalMs)
        {
            interval = intervalMs;
            return this;
        }

        public IVisualElementScheduledItem Until(Func<bool> stopCondition)
        {
            until = stopCondition;
            return this;
        }

        public void Pause() => Player.scheduled.Remove(this);

        internal void Tick()
        {
            if (owner.panel == null || Player.Now < due || !Player.scheduled.Contains(this)) return;
            if (until != null && until())
            {
                Pause();
                return;
            }
            if (interval < 0) Pause();
            else due = Player.Now + interval;
            Player.Guard(action);
        }
    }
}
