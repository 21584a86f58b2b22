// Replacement for the XLAF framework's extension methods on transforms and game objects.
using UnityEngine;

public static class XLAFExtension
{
    public static Transform GetChild(this Transform t, string path) { return t.GetChildByPath(path); }

    public static T GetChild<T>(this Transform t, string path) where T : Component
    {
        return t.GetChildByPath(path).gameObject.GetComponent<T>();
    }

    public static Transform GetChild(this GameObject go, string path) { return go.transform.GetChildByPath(path); }

    public static T GetChild<T>(this GameObject go, string path) where T : Component { return go.transform.GetChild<T>(path); }

    public static void SetX(this Transform t, float x, bool isLocal)
    {
        var p = t.localPosition;
        p.x = x;
        t.localPosition = p;
    }

    public static void SetY(this Transform t, float y, bool isLocal)
    {
        var p = t.localPosition;
        p.y = y;
        t.localPosition = p;
    }

    public static void SetData(this Transform t, params int[] data) { t.gameObject.data = data; }

    public static int GetData(this GameObject go, int index) { return go.data[index]; }
}
