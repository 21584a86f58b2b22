// Stand-in for iTween and XLAF's iTweenHashBuilder: values move linearly over time on the engine
// clock, onupdate each frame, oncomplete at the end. A tween is a component on its target.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using XLAF.Public;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeInCirc, easeOutCirc, easeInOutCirc }

    private Hashtable args;
    private string kind;
    private float created;
    private Action<float> step;
    private bool done;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        // An odd trailing argument is dropped here, where iTween logs an error and returns null.
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void FadeTo(GameObject target, float alpha, float time) { FadeTo(target, Hash("alpha", alpha, "time", time)); }
    public static void FadeTo(GameObject target, Hashtable args) { Launch(target, "fade", args); }
    public static void ColorTo(GameObject target, Hashtable args) { Launch(target, "color", args); }
    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, "move", args); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, "value", args); }

    private static void Launch(GameObject target, string kind, Hashtable args)
    {
        var tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.args = args;
        tween.created = Time.time;
    }

    private float Arg(string key, float defValue) { return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : defValue; }

    private Action<float> Begin()
    {
        switch (kind)
        {
            case "fade":
                {
                    var graphics = ModUIUtils.Graphics(gameObject, !args.ContainsKey("includechildren") || (bool)args["includechildren"]);
                    var from = graphics.Count > 0 ? graphics[0].color.a : 1f;
                    var to = Arg("alpha", 0f);
                    return p => ModUIUtils.ChangeAlphaOf(graphics, Mathf.Lerp(from, to, p));
                }
            case "color":
                {
                    // Children are included only when includechildren is set true here, while
                    // iTween's ColorTo includes them by default.
                    var graphics = ModUIUtils.Graphics(gameObject, args.ContainsKey("includechildren") && (bool)args["includechildren"]);
                    var from = graphics.Count > 0 ? graphics[0].color : Color.white;
                    var to = (Color)args["color"];
                    return p => graphics.ForEach(g => g.color = new Color(Mathf.Lerp(from.r, to.r, p), Mathf.Lerp(from.g, to.g, p), Mathf.Lerp(from.b, to.b, p), Mathf.Lerp(from.a, to.a, p)));
                }
            case "move":
                {
                    var from = transform.localPosition;
                    var to = args.ContainsKey("position") ? (Vector3)args["position"] : from;
                    to = new Vector3(Arg("x", to.x), Arg("y", to.y), Arg("z", to.z));
                    // Always the local position in this stub, whatever islocal says; iTween moves
                    // in world space unless islocal is true.
                    return p => transform.localPosition = new Vector3(Mathf.Lerp(from.x, to.x, p), Mathf.Lerp(from.y, to.y, p), Mathf.Lerp(from.z, to.z, p));
                }
            default:
                {
                    var from = Arg("from", 0f);
                    var to = Arg("to", 0f);
                    var onupdate = args["onupdate"] as Action<float>;
                    return p => onupdate?.Invoke(Mathf.Lerp(from, to, p));
                }
        }
    }

    private void Update()
    {
        if (done) return;
        var elapsed = Time.time - created - Arg("delay", 0f);
        if (elapsed < 0) return;
        if (step == null) step = Begin();
        var time = Arg("time", 1f);
        // Progress is linear whatever easetype holds; iTween eases, by default with easeOutExpo.
        var progress = time <= 0 ? 1f : Math.Min(1f, elapsed / time);
        step(progress);
        if (progress < 1f) return;
        done = true;
        Destroy(this);
        (args["oncomplete"] as Action)?.Invoke();
    }
}

public class iTweenHashBuilder
{
    private readonly Hashtable args = new Hashtable();

    private iTweenHashBuilder Set(string key, object value)
    {
        args[key] = value;
        return this;
    }

    public iTweenHashBuilder SetDelay(float delay) { return Set("delay", delay); }
    public iTweenHashBuilder SetTime(float time) { return Set("time", time); }
    public iTweenHashBuilder SetAlpha(float alpha) { return Set("alpha", alpha); }
    public iTweenHashBuilder SetFrom(float from) { return Set("from", from); }
    public iTweenHashBuilder SetTo(float to) { return Set("to", to); }
    public iTweenHashBuilder SetX(float x) { return Set("x", x); }
    public iTweenHashBuilder SetIsLocal(bool isLocal) { return Set("islocal", isLocal); }
    public iTweenHashBuilder SetEaseType(iTween.EaseType easeType) { return Set("easetype", easeType); }
    public iTweenHashBuilder SetOnUpdate(Action<float> onUpdate) { return Set("onupdate", onUpdate); }
    public iTweenHashBuilder SetOnComplete(Action onComplete) { return Set("oncomplete", onComplete); }
    public Hashtable Build() { return args; }
}
