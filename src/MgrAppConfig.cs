/*
 * Loads the bundled JSON text resource "Cfg/cfg" once, in the static constructor, and answers
 * typed lookups from the parsed tree. Each getter reads one top-level key. When the lookup or
 * conversion throws, it logs that and returns the caller's default instead. fullData instead
 * reparses the stored text on every access.
 */
using UnityEngine;
using XLAF.Public;
using SimpleJSON;

public class MgrAppConfig
{

    static JSONNode fulldata;
    static string fullStr;

    /// <summary>
    /// Runs once, before the first use of any static member, so the parse cost falls on whichever
    /// call comes first.
    /// </summary>
    static MgrAppConfig()
    {
        fullStr = Resources.Load<TextAsset>("Cfg/cfg").ToString();
        fulldata = JSONNode.Parse(fullStr);
        Log.Debug("MgrAppConfig fulldata bytes", fulldata);
    }

    /// <summary>
    /// Its only effect is to force the static constructor to run, so the config is loaded at a
    /// chosen moment rather than on the first lookup.
    /// </summary>
    public static void Init() { }

    public static string GetString(string key, string defValue)
    {
        // Any exception from the indexer or the conversion is caught and turned into defValue;
        // every typed getter below repeats this pattern.
        try
        {
            return fulldata[key].Value;
        }
        catch
        {
            Log.Info("get key error return default value");
            return defValue;
        }
    }
    public static bool GetBool(string key, bool defValue)
    {
        try
        {
            return fulldata[key].AsBool;
        }
        catch
        {
            Log.Info("get key error return default value");
            return defValue;
        }
    }
    public static double GetDouble(string key, double defValue)
    {
        try
        {
            return fulldata[key].AsDouble;
        }
        catch
        {
            Log.Info("get key error return default value");
            return defValue;
        }
    }
    public static float GetFloat(string key, float defValue)
    {
        try
        {
            return fulldata[key].AsFloat;
        }
        catch
        {
            Log.Info("get key error return default value");
            return defValue;
        }
    }
    public static int GetInt(string key, int defValue)
    {
        try
        {
            return fulldata[key].AsInt;
        }
        catch
        {
            Log.Info("get key error return default value");
            return defValue;
        }
    }
    public static JSONClass GetJsonClass(string key, JSONClass defValue)
    {
        try
        {
            return fulldata[key].AsObject;
        }
        catch
        {
            Log.Info("get key error return default value");
            return defValue;
        }
    }
    public static JSONArray GetJsonArray(string key, JSONArray defValue)
    {
        try
        {
            return fulldata[key].AsArray;
        }
        catch
        {
            Log.Info("get key error return default value");
            return defValue;
        }
    }

    /// <summary>
    /// Returns a freshly parsed tree each time, so callers can change it without touching the
    /// cached fulldata, at the cost of a full parse per access.
    /// </summary>
    public static JSONNode fullData
    {
        get
        {
            return JSONNode.Parse(fullStr);
        }
    }
}
