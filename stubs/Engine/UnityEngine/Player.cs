// Stand-in for the Unity player (the host's part): builds the root object that the missing main
// scene would hold, runs frames about 60 times a second and takes the typed taps on standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.UI;
using XLAF.Public;

namespace UnityEngine
{
    public static class Player
    {
        internal class Timer
        {
            public object owner;
            public float due;
            public float repeat;
            public Action action;
        }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Timer> timers = new List<Timer>();
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();

        public static GameObject root { get; private set; }

        /// <summary>Counts the starts of the game; work begun before a new start is dropped with it.</summary>
        public static int Generation { get; private set; }

        /// <summary>Hands a callback from another thread to the game; it runs on the next frame.</summary>
        public static void Post(Action action) { Post(action, Generation); }

        /// <summary>As Post, for work begun in that start of the game.</summary>
        public static void Post(Action action, int generation)
        {
            mainThread.Enqueue(() =>
            {
                if (generation == Generation) action();
            });
        }

        internal static void Schedule(object owner, float delay, float repeat, Action action)
        {
            timers.Add(new Timer { owner = owner, due = Time.time + delay, repeat = repeat, action = action });
        }

        /// <summary>Like the engine, an exception in game code is logged and the frame goes on.</summary>
        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Console.WriteLine("Exception: " + ((e as TargetInvocationException)?.InnerException ?? e)); }
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            var stack = new Stack<GameObject>(roots);
            while (stack.Count > 0)
            {
                var go = stack.Pop();
                if (go.destroyed) continue;
                yield return go;
                foreach (var c in go.transform.children) stack.Push(c.gameObject);
            }
        }

        /// <summary>Builds the root object of the main scene and runs the first frame.</summary>
        public static GameObject Boot()
        {
            roots.Clear();
            destroyQueue.Clear();
            timers.Clear();
            while (mainThread.TryDequeue(out _)) { }
            clock.Restart();
            Generation++;
            root = new GameObject("Main");
            root.AddComponent<global::Main>();
            root.AddComponent<MgrPockets>();
            new GameObject("SceneViewRoot").transform.SetParent(root.transform);
            new GameObject("PopupViewRoot").transform.SetParent(root.transform);
            var mask = new GameObject("Mask");
            mask.transform.SetParent(root.transform);
            mask.AddComponent<BackMask>();
            Frame();
            return root;
        }

        public static void Frame()
        {
            while (mainThread.TryDequeue(out var action)) Guard(action);
            var now = Time.time;
            foreach (var t in timers.Where(t => t.due <= now).ToList())
            {
                if (!timers.Contains(t)) continue;
                if (t.repeat < 0) timers.Remove(t); else t.due += t.repeat;
                Guard(t.action);
            }
            foreach (var go in roots.ToArray()) Run(go);
            foreach (var obj in destroyQueue.ToArray()) Remove(obj);
            destroyQueue.Clear();
        }

        private static void Run(GameObject go)
        {
            if (!go.active || go.destroyed) return;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !mb.enabled || !go.components.Contains(mb) || !go.active) continue;
                if (!mb.started)
                {
                    mb.started = true;
                    mb.CallByName("Start");
                }
                mb.CallByName("Update");
            }
            foreach (var child in go.transform.children.ToArray()) Run(child.gameObject);
        }

        private static void Remove(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go.destroyed) return;
                foreach (var child in go.transform.children.ToArray()) Remove(child.gameObject);
                go.destroyed = true;
                go.transform.SetParent(null);
                roots.Remove(go);
                timers.RemoveAll(t => go.components.Contains(t.owner));
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                timers.RemoveAll(t => t.owner == c);
            }
        }

        /// <summary>Runs frames in real time for that long.</summary>
        public static void Wait(float seconds)
        {
            var end = Time.time + seconds;
            do
            {
                Frame();
                Thread.Sleep(16);
            } while (Time.time < end);
        }

        /// <summary>PATH starts at a scene or popup by the name it was opened with.</summary>
        public static GameObject Find(string path)
        {
            var parts = path.Split(new[] { '/' }, 2);
            foreach (var viewRoot in new[] { "PopupViewRoot", "SceneViewRoot" })
            {
                var view = root.transform.GetChildByPath(viewRoot).children
                    .LastOrDefault(c => c.name == parts[0] && !c.gameObject.destroyed && !c.gameObject.FindComponent<Storyboard>().closed);
                if (view != null) return parts.Length == 1 ? view.gameObject : view.GetChildByPath(parts[1]).gameObject;
            }
            return null;
        }

        private static GameObject Open(string path)
        {
            var go = Find(path);
            if (go == null) Console.WriteLine("no such scene or popup: " + path);
            return go;
        }

        public static void Click(string path)
        {
            if (root.transform.GetChildByPath("Mask").gameObject.active)
            {
                Console.WriteLine("covered by the loading mask: " + path);
                return;
            }
            var go = Open(path);
            if (go == null) return;
            if (!go.activeInHierarchy)
            {
                Console.WriteLine("not shown: " + path);
                return;
            }
            var listener = go.FindComponent<XLAFEventTriggerListener>();
            if (listener != null && listener.onClick != null)
            {
                Guard(() => listener.onClick(go, new EventSystems.PointerEventData()));
                return;
            }
            for (var t = go.transform; t != null; t = t.parent)
            {
                var storyboard = t.gameObject.FindComponent<Storyboard>();
                if (storyboard != null)
                {
                    storyboard.Tap(go);
                    return;
                }
            }
        }

        public static void Type(string path, string text)
        {
            var go = Open(path);
            if (go != null) go.GetComponent<InputField>().text = text;
        }

        public static void Select(string path, int index)
        {
            var go = Open(path);
            if (go != null) go.GetComponent<Dropdown>().value = index;
        }

        /// <summary>Every active object under the scene and popup roots, then the loading mask, with their texts.</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            foreach (var viewRoot in new[] { "SceneViewRoot", "PopupViewRoot" })
                foreach (var child in root.transform.GetChildByPath(viewRoot).children.ToArray())
                    Print(sb, child.gameObject, 0);
            Print(sb, root.transform.GetChildByPath("Mask").gameObject, 0);
            return sb.ToString();
        }

        private static void Print(StringBuilder sb, GameObject go, int depth)
        {
            if (!go.active || go.destroyed) return;
            sb.Append(new string(' ', depth * 2)).Append(go.name);
            var text = go.FindComponent<Text>();
            if (text != null) sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
            var input = go.FindComponent<InputField>();
            if (input != null) sb.Append(" [input \"").Append(input.text).Append("\"]");
            var dropdown = go.FindComponent<Dropdown>();
            if (dropdown != null)
                sb.Append(" [").Append(string.Join(" | ", dropdown.options.Select((o, i) => (i == dropdown.value ? "*" : "") + o.text))).Append(']');
            sb.AppendLine();
            foreach (var child in go.transform.children.ToArray()) Print(sb, child.gameObject, depth + 1);
        }

        /// <summary>One typed command; false on quit.</summary>
        public static bool Command(string line)
        {
            Console.WriteLine("> " + line);
            var parts = line.Trim().Split(new[] { ' ' }, 3);
            switch (parts[0])
            {
                case "click": Click(parts[1]); break;
                case "type": Type(parts[1], parts.Length > 2 ? parts[2] : ""); break;
                case "select": Select(parts[1], int.Parse(parts[2])); break;
                case "wait": Wait(float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                case "show": Console.Write(Show()); break;
                case "quit": return false;
                case "": break;
                default: Console.WriteLine("commands: click PATH | type PATH TEXT | select PATH N | wait SECONDS | show | quit"); break;
            }
            return true;
        }

        public static void Main(string[] args)
        {
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string l;
                while ((l = Console.ReadLine()) != null) lines.Add(l);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            Boot();
            while (!lines.IsCompleted)
            {
                if (lines.TryTake(out var line))
                {
                    var ok = true;
                    Guard(() => ok = Command(line));
                    if (!ok) break;
                }
                Frame();
                Thread.Sleep(16);
            }
        }
    }
}
