// Replacement for the XLAF framework: scenes and popups as Storyboards under
// the view roots, with the lifecycle calls, taps and helpers that the game uses.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace XLAF { }
namespace XLAF.ECS { }
namespace XLAF.UIComponent { }
namespace XLAF.Utility { }
namespace XLAF.Employees { }
namespace XLAF.Extension { }
namespace Crosshair { }

namespace XLAF.Public
{
    public enum XLAF_UIEventPhase { Began, PointUpInside, Click, HandleTrigger }

    public enum SceneAnimation { none, fade }

    public class XLAF_UIEvent
    {
        public XLAF_UIEventPhase phase;
        public GameObject target;
    }

    public class XComponentScript
    {
        public Storyboard script;
    }

    public abstract class Storyboard : MonoBehaviour
    {
        public string sceneName = "";
        public float preventDoubleClickTime = 0f;
        private bool buttonsBound;
        private float lastTap = float.MinValue;
        internal bool closed;

        public virtual void OnUIEvent(XLAF_UIEvent e) { }
        public virtual void CreateScene(object obj) { }
        public virtual void WillEnterScene(object obj) { }
        public virtual void EnterScene(object obj) { }
        public virtual void WillExitScene() { }
        public virtual void ExitScene() { }
        public virtual void DestroyScene() { }
        public virtual void OverlayBegan(string overlaySceneName) { }
        public virtual void OverlayEnded(string overlaySceneName) { }
        public virtual void UpdateLanguage() { }
        public virtual void AndroidGoBack() { }

        public void BindAllButtonsClickEvent() { buttonsBound = true; }

        /// <summary>A tap on a bound button: every phase once, a second tap within preventDoubleClickTime dropped.</summary>
        internal void Tap(GameObject target)
        {
            if (!buttonsBound || closed || Time.time - lastTap < preventDoubleClickTime) return;
            lastTap = Time.time;
            foreach (XLAF_UIEventPhase phase in Enum.GetValues(typeof(XLAF_UIEventPhase)))
            {
                if (closed) break;
                Player.Guard(() => OnUIEvent(new XLAF_UIEvent { phase = phase, target = target }));
            }
        }

        internal static Storyboard Open(Transform parent, string name, object data)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            var sb = (Storyboard)go.AddComponent(typeof(Storyboard).Assembly.GetType(name.Split('_')[0], true));
            sb.sceneName = name;
            Player.Guard(() => sb.CreateScene(data));
            Player.Guard(sb.UpdateLanguage);
            Player.Guard(() => sb.WillEnterScene(data));
            Player.Guard(() => sb.EnterScene(data));
            return sb;
        }

        internal void Close()
        {
            closed = true;
            Player.Guard(WillExitScene);
            Player.Guard(ExitScene);
            Player.Guard(DestroyScene);
            Destroy(gameObject);
        }
    }

    public static class MgrScene
    {
        public static bool destroyOnSceneChange;
        private static Transform viewRoot;
        private static Storyboard current;

        public static void SetViewRoot(Transform root) { viewRoot = root; }
        public static Storyboard GetCurrentScene() { return current; }
        internal static void Reset() { current = null; }

        public static void GotoScene(string name, float duration) { GotoScene(name, null, SceneAnimation.fade); }
        public static void GotoScene(string name, object data, float duration = 0f) { GotoScene(name, data, SceneAnimation.fade); }

        public static void GotoScene(string name, object data, SceneAnimation animation)
        {
            Log.Debug("GotoScene", name);
            var old = current;
            current = null;
            if (old != null) old.Close();
            current = Storyboard.Open(viewRoot, name, data);
        }
    }

    public static class MgrPopup
    {
        private static Transform popupRoot;
        private static readonly Dictionary<string, Storyboard> popups = new Dictionary<string, Storyboard>();

        public static void SetPopupRoot(Transform root) { popupRoot = root; }
        internal static IEnumerable<Storyboard> Shown { get { return new List<Storyboard>(popups.Values); } }
        internal static void Reset() { popups.Clear(); }

        public static void Show(string name, float duration) { Show(name, null, duration); }
        public static void Show(string name, SceneAnimation animation, float duration) { Show(name, null, duration); }

        public static void Show(string name, object data, float duration = 0f)
        {
            Log.Debug("ShowPopup", name);
            if (popups.TryGetValue(name, out var old)) old.Close();
            popups[name] = Storyboard.Open(popupRoot, name, data);
            var scene = MgrScene.GetCurrentScene();
            if (scene != null) Player.Guard(() => scene.OverlayBegan(name));
        }

        public static void Hide(string name, float duration = 0f)
        {
            if (!popups.TryGetValue(name, out var popup)) return;
            Log.Debug("HidePopup", name);
            popups.Remove(name);
            popup.Close();
            var scene = MgrScene.GetCurrentScene();
            if (scene != null) Player.Guard(() => scene.OverlayEnded(name));
        }

        public static XComponentScript GetPopup(string name)
        {
            return popups.TryGetValue(name, out var popup) ? new XComponentScript { script = popup } : null;
        }
    }

    public static class XLAFMain
    {
        /// <summary>Starts the framework afresh: stored data is read again, no scene or popup is open.</summary>
        public static void Init()
        {
            MgrData.Reset();
            MgrScene.Reset();
            MgrPopup.Reset();
        }
    }

    public static class Log
    {
        public static void SetDebugLevel(int level) { }
        public static void SetInnerLogShown(bool shown) { }
        public static void Debug(params object[] args) { Console.WriteLine("[D] " + string.Join(" ", args)); }
        public static void Info(params object[] args) { Console.WriteLine("[I] " + string.Join(" ", args)); }
    }

    public static class ModUtils
    {
        public static void DelayCall(float seconds, Action action) { Player.Schedule(null, seconds, -1, action); }
    }

    public static class ModUIUtils
    {
        public static void ChangeAlpha(GameObject go, float alpha) { ChangeAlphaOf(Graphics(go, true), alpha); }

        internal static void ChangeAlphaOf(List<Graphic> graphics, float alpha)
        {
            foreach (var g in graphics)
            {
                var c = g.color;
                c.a = alpha;
                g.color = c;
            }
        }

        internal static List<Graphic> Graphics(GameObject go, bool includeChildren)
        {
            var list = new List<Graphic>();
            var g = go.FindComponent<Graphic>();
            if (g != null) list.Add(g);
            if (includeChildren)
                foreach (var child in go.transform.children) list.AddRange(Graphics(child.gameObject, true));
            return list;
        }
    }

    public static class ModEncryption
    {
        public static string aes_key;
        public static byte[] aes_IV;
    }

    public class XLAFEventTriggerListener : MonoBehaviour
    {
        public Action<GameObject, PointerEventData> onClick;

        public static XLAFEventTriggerListener Get(GameObject go) { return go.GetComponent<XLAFEventTriggerListener>(); }
    }
}
