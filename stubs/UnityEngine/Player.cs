// Stand-in for the Unity engine's player, not the engine: it plays the loaded scene, calling the
// components' lifecycle and running frames about 60 times a second, and turns input commands read as
// lines into the pointer and key events that the engine would send. `tree` prints the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public static class Player
    {
        internal static bool playing, quit;
        internal static readonly List<Component> components = new();
        internal static readonly List<Object> destroyQueue = new();
        internal static readonly List<Coroutine> coroutines = new();
        internal static readonly List<ScheduledItem> scheduled = new();
        internal static readonly List<Panel> panels = new();
        internal static readonly Stopwatch clock = new();
        private static readonly HashSet<Component> started = new();
        private static FrameContext context;
        private static SynchronizationContext previousContext;
        private static TimeSpan lastFrame;
        private static volatile bool inputEnded;
        private static (VisualElement element, int button, long time, int count) lastClick;

        internal static long Now => clock.ElapsedMilliseconds;

        /// <summary>
        /// Plays until the input ends, `quit` or Application.Quit(): one command a line, at most one a frame;
        /// blank lines and lines starting with # are skipped.
        /// </summary>
        public static void Play(TextReader input)
        {
            var lines = new ConcurrentQueue<string>();
            inputEnded = false;
            new Thread(() =>
            {
                for (var line = input.ReadLine(); line != null; line = input.ReadLine()) lines.Enqueue(line);
                inputEnded = true;
            }) { IsBackground = true }.Start();
            Begin();
            Frame();
            while (playing)
            {
                if (lines.TryDequeue(out var line)) Run(line);
                else if (inputEnded && lines.IsEmpty) End();
                else Frame();
            }
        }

        /// <summary>Starts play: Awake then OnEnable for every component of the scene.</summary>
        public static void Begin()
        {
            previousContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context = new FrameContext());
            (Screen.width, Screen.height) = (1920, 1080);
            quit = false;
            clock.Restart();
            lastFrame = TimeSpan.Zero;
            playing = true;
            foreach (var component in components.ToList())
            {
                Call(component, "Awake");
                Call(component, "OnEnable");
            }
        }

        /// <summary>Ends play: OnDisable then OnDestroy for every component, and the scene is unloaded.</summary>
        public static void End()
        {
            // Quitting calls only OnDisable and OnDestroy here, unlike Unity, which first calls
            // OnApplicationQuit on its objects.
            foreach (var component in components.ToList()) Destroyed(component);
            playing = false;
            components.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            scheduled.Clear();
            panels.Clear();
            started.Clear();
            SynchronizationContext.SetSynchronizationContext(previousContext);
        }

        /// <summary>Runs one input command, with the frames that it takes; a fault prints one error line.</summary>
        public static void Run(string command)
        {
            command = command.Trim();
            if (command.Length == 0 || command.StartsWith('#') || !playing) return;
            try
            {
                var args = Split(command, ' ').Where(arg => arg.Length > 0).ToList();
                switch (args[0])
                {
                    case "click": Click(Find(args[1]), 0); break;
                    case "rclick": Click(Find(args[1]), 1); break;
                    case "dblclick":
                        var target = Find(args[1]);
                        Click(target, 0);
                        Click(target, 0);
                        break;
                    case "drag": Drag(Find(args[1]), Number(args[2]), Number(args[3])); break;
                    case "hover":
                        var hovered = Find(args[1]);
                        Frame(() => Input(hovered, (element, at) =>
                        {
                            Pointer<PointerEnterEvent>(element, at, -1, 0, false);
                            Mouse<MouseMoveEvent>(element, at, 0, 0);
                        }));
                        break;
                    case "leave":
                        var left = Find(args[1]);
                        Frame(() => Input(left, (element, at) =>
                        {
                            Pointer<PointerLeaveEvent>(element, at, -1, 0, false);
                            Mouse<MouseLeaveEvent>(element, at, 0, 0, false);
                        }));
                        break;
                    case "set":
                        var field = Find(args[1]).GetFirstOfType<IPlayerField>() ?? throw new ArgumentException(args[1] + " is not a field");
                        Frame(field.Edit(args[2].Trim('"').Replace("\\n", "\n")));
                        break;
                    case "key" when args[1] == "escape":
                        Keyboard.current.escapeKey.wasPressedThisFrame = true;
                        Frame();
                        Keyboard.current.escapeKey.wasPressedThisFrame = false;
                        break;
                    case "wait":
                        var until = Now + (long)Number(args[1]);
                        do Frame(); while (Now < until && playing);
                        break;
                    case "screen":
                        var (width, height) = ((int)Number(args[1]), (int)Number(args[2]));
                        Frame(() => (Screen.width, Screen.height) = (width, height));
                        break;
                    case "tree":
                        Console.Write(Tree());
                        Frame();
                        break;
                    case "quit":
                        Application.Quit();
                        Frame();
                        break;
                    default: throw new ArgumentException("unknown command");
                }
            }
            catch (Exception e) when (e is ArgumentException or IndexOutOfRangeException or FormatException)
            {
                Console.WriteLine($"error: {command}: {e.Message}");
            }
        }

        /// <summary>A fault in the project's code is logged, as the engine logs it, and play goes on.</summary>
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException { InnerException: { } inner } ? inner : e);
            }
        }

        internal static void Added(Component component)
        {
            components.Add(component);
            if (!playing) return;
            Call(component, "Awake");
            Call(component, "OnEnable");
        }

        internal static bool Step(Coroutine coroutine)
        {
            var more = false;
            Guard(() => more = coroutine.routine.MoveNext());
            if (more) coroutine.resumeAt = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
            return more;
        }

        private static void Call(Component component, string method)
        {
            var found = component ? component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) : null;
            if (found != null) Guard(() => found.Invoke(component, null));
        }

        private static void Destroyed(Component component)
        {
            if (!component) return;
            Call(component, "OnDisable");
            Call(component, "OnDestroy");
            component.destroyed = true;
        }

        /// <summary>Input, coroutines, Start, Update, posted continuations, scheduler, layout, then destroys.</summary>
        private static void Frame(Action input = null)
        {
            var begun = clock.Elapsed;
            Time.unscaledDeltaTime = (float)(begun - lastFrame).TotalSeconds;
            lastFrame = begun;
            if (input != null) Guard(input);
            // Coroutines resume here, before Start and Update, unlike Unity, which resumes
            // yield-null and WaitForSeconds coroutines after Update. LateUpdate and FixedUpdate
            // are never called by this loop, unlike Unity's, and panels are laid out right after
            // the scheduler rather than at render time.
            foreach (var coroutine in coroutines.ToList())
                if (!coroutine.owner || (Time.time >= coroutine.resumeAt && !Step(coroutine)))
                    coroutines.Remove(coroutine);
            foreach (var component in components.ToList())
                if (component && started.Add(component)) Call(component, "Start");
            foreach (var component in components.ToList()) Call(component, "Update");
            context.Run();
            foreach (var item in scheduled.ToList()) item.Tick();
            foreach (var panel in panels.ToList()) panel.Layout();
            foreach (var obj in destroyQueue.ToList())
            {
                foreach (var component in obj is GameObject gameObject ? gameObject.components : new List<Component> { obj as Component })
                    Destroyed(component);
                obj.destroyed = true;
            }
            destroyQueue.Clear();
            if (quit) End();
            var rest = TimeSpan.FromMilliseconds(16) - (clock.Elapsed - begun);
            if (rest > TimeSpan.Zero) Thread.Sleep(rest);
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// A name, a type's name or a quoted text; A/B is B inside A; #N picks the Nth match in tree order,
        /// else the last displayed match is taken.
        /// </summary>
        private static VisualElement Find(string target)
        {
            var parts = Split(target, '#');
            var index = parts.Count > 1 ? int.Parse(parts[1]) : 0;
            var matches = panels.SelectMany(p => p.visualTree.Descendants()).ToList();
            var scope = matches;
            foreach (var part in Split(parts[0], '/'))
            {
                var text = part.StartsWith('"') ? part.Trim('"').Replace("\\n", "\n") : null;
                matches = scope.Where(e => text != null ? e is Label or Button && ((TextElement)e).text == text
                    : e.name == part || e.GetType().Name == part).ToList();
                scope = matches.SelectMany(m => m.Descendants().Skip(1)).Distinct().ToList();
            }
            var found = index > 0 ? matches.ElementAtOrDefault(index - 1) : matches.LastOrDefault(Displayed);
            return found ?? throw new ArgumentException("no element matches " + target);
        }

        /// <summary>Splits on the separator outside double quotes.</summary>
        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string> { "" };
            var quoted = false;
            foreach (var c in text)
            {
                if (c == '"') quoted = !quoted;
                if (c == separator && !quoted) parts.Add("");
                else parts[^1] += c;
            }
            return parts;
        }

        private static bool Displayed(VisualElement element) =>
            element.panelOwner != null && (element.parent == null || (element.style.display.value != DisplayStyle.None && Displayed(element.parent)));

        /// <summary>
        /// Sends the events to the element that takes them: the nearest one that picks, none when it or an
        /// ancestor is disabled or it has left the screen.
        /// </summary>
        private static void Input(VisualElement target, Action<VisualElement, Vector2> send)
        {
            // Events go to the named element itself, or to its nearest picking ancestor, whatever
            // lies over it on screen, unlike Unity, which sends pointer events to the topmost
            // picking element under the position.
            var at = target.worldBound.center;
            while (target.pickingMode == PickingMode.Ignore && target.parent != null) target = target.parent;
            for (var element = target; element != null; element = element.parent)
                if (!element.enabledSelf) return;
            if (target.panelOwner != null) send(target, at);
        }

        private static VisualElement Receiver(VisualElement target, bool captured) =>
            captured && target.panelOwner?.capture is { } capture ? capture : target.panelOwner == null ? null : target;

        private static void Mouse<T>(VisualElement target, Vector2 at, int button, int clicks, bool captured = true) where T : MouseEventBase<T>, new()
        {
            if (Receiver(target, captured) is { } receiver)
                EventBase.Dispatch(receiver, new T { mousePosition = at, localMousePosition = at - receiver.worldBound.position, button = button, clickCount = clicks });
        }

        private static void Pointer<T>(VisualElement target, Vector2 at, int button, int pressed, bool captured = true) where T : PointerEventBase<T>, new()
        {
            if (Receiver(target, captured) is { } receiver)
                EventBase.Dispatch(receiver, new T { position = at, button = button, pressedButtons = pressed });
        }

        /// <summary>A click on the same element with the same button within half a second counts on.</summary>
        private static void Click(VisualElement target, int button)
        {
            var clicks = lastClick.element == target && lastClick.button == button && Now - lastClick.time <= 500 ? lastClick.count + 1 : 1;
            lastClick = (target, button, Now, clicks);
            Frame(() => Input(target, (element, at) =>
            {
                Pointer<PointerDownEvent>(element, at, button, 1 << button);
                Mouse<MouseDownEvent>(element, at, button, clicks);
                Pointer<PointerUpEvent>(element, at, button, 0);
                Mouse<MouseUpEvent>(element, at, button, clicks);
                if (button == 0) Pointer<ClickEvent>(element, at, button, 0, false);
            }));
        }

        /// <summary>Left press, moves by dx,dy in four steps, one a frame, then the release.</summary>
        private static void Drag(VisualElement target, float dx, float dy)
        {
            VisualElement pressed = null;
            var start = target.worldBound.center;
            Frame(() => Input(target, (element, at) =>
            {
                pressed = element;
                Pointer<PointerDownEvent>(element, at, 0, 1);
                Mouse<MouseDownEvent>(element, at, 0, 1);
            }));
            if (pressed == null) return;
            for (var step = 1; step <= 4; step++)
            {
                var at = new Vector2(start.x + dx * step / 4, start.y + dy * step / 4);
                Frame(() =>
                {
                    Pointer<PointerMoveEvent>(pressed, at, -1, 1);
                    Mouse<MouseMoveEvent>(pressed, at, 0, 0);
                });
            }
            var end = new Vector2(start.x + dx, start.y + dy);
            Frame(() =>
            {
                Pointer<PointerUpEvent>(pressed, end, 0, 0);
                Mouse<MouseUpEvent>(pressed, end, 0, 1);
            });
        }

        /// <summary>Every displayed element, one a line, indented two spaces a level.</summary>
        private static string Tree()
        {
            var text = new StringBuilder();
            foreach (var panel in panels) Print(panel.visualTree, 0, text);
            return text.ToString();
        }

        private static void Print(VisualElement element, int depth, StringBuilder text)
        {
            var bound = element.worldBound;
            text.Append(' ', depth * 2).Append(element.GetType().Name);
            if (!string.IsNullOrEmpty(element.name)) text.Append(" #").Append(element.name);
            if (element is Label or Button) text.Append(" \"").Append(((TextElement)element).text?.Replace("\n", "\\n")).Append('"');
            if (element is IPlayerField field) text.Append(" value=").Append(field.ValueText);
            text.Append(FormattableString.Invariant($" @{Math.Round(bound.x)},{Math.Round(bound.y)} {Math.Round(bound.width)}x{Math.Round(bound.height)}"));
            foreach (var className in element.classes) text.Append(" .").Append(className);
            if (element.styleSheets.sheets.Count > 0) text.Append(" [sheets: ").AppendJoin(", ", element.styleSheets.sheets.Select(s => s?.name)).Append(']');
            if (element.resolvedStyle.opacity != 1) text.Append(" opacity=").Append(element.resolvedStyle.opacity.ToString("0.##", CultureInfo.InvariantCulture));
            if (!element.visible) text.Append(" hidden");
            if (!element.enabledSelf) text.Append(" disabled");
            text.AppendLine();
            foreach (var child in element.children.Where(c => c.style.display.value != DisplayStyle.None)) Print(child, depth + 1, text);
        }

        /// <summary>Runs the continuations that awaits post, in the frame loop, as the engine does.</summary>
        private class FrameContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted = new();

            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));

            internal void Run()
            {
                for (var count = posted.Count; count > 0 && posted.TryDequeue(out var work); count--)
                    Guard(() => work.callback(work.state));
            }
        }
    }
}
