/*
 * Exposes persisted app settings as static properties over MgrData, split between two stores. The
 * system settings store holds the version and the first-run flag; the app settings store holds the
 * API endpoint list, the selected API and server, and the UI style. Each getter reads through
 * MgrData with a default for keys never written, and each setter writes straight back, so nothing
 * is cached in this class.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using XLAF.Public;

public class MgrAppData : XLAFDataManagerImpl
{
    /// <summary>
    /// One entry of the endpoint list that is kept as JSON under "APP.EOSApiEndpoints"; the
    /// constructor leaves img unset.
    /// </summary>
    public class EOSApiEndpoint
    {
        public string shortName;
        public string url;
        public string img;
        public bool isManual;
        public EOSApiEndpoint(string shortName, string url, bool isManual = false)
        {
            this.isManual = isManual;
            this.shortName = shortName;
            this.url = url;
        }
    }

    public static int appVersion { get { return MgrData.GetInt(MgrData.sysSettingsName, "APP.ver", 10000); } }
    public static string appVersionString { get { return MgrData.GetString(MgrData.sysSettingsName, "APP.verStr", "1.0.0"); } }

    /// <summary>
    /// Writes the number and the display string as separate keys; until this runs, the getters
    /// return 10000 and "1.0.0".
    /// </summary>
    public static void SetVersion(int ver, string verStr)
    {
        MgrData.Set(MgrData.sysSettingsName, "APP.ver", ver);
        MgrData.Set(MgrData.sysSettingsName, "APP.verStr", verStr);
    }

    public static bool isFirstRun
    {
        // Reads true until Main.InitLanguage sets it to false after choosing a language.
        get { return MgrData.GetBool(MgrData.sysSettingsName, "APP.isFirstRun", true); }
        set { MgrData.Set(MgrData.sysSettingsName, "APP.isFirstRun", value); }
    }

    public static List<EOSApiEndpoint> apiEndpoints
    {
        get
        {
            // With no stored value, "[]" yields an empty list. Each read deserializes a new list,
            // so changes to it persist only when the list is assigned back through the setter.
            string endpoints = MgrData.GetString(MgrData.appSettingsName, "APP.EOSApiEndpoints", "[]");
            return JsonConvert.DeserializeObject<List<EOSApiEndpoint>>(endpoints);
        }
        set
        {
            string endpoints = JsonConvert.SerializeObject(value);
            MgrData.Set(MgrData.appSettingsName, "APP.EOSApiEndpoints", endpoints);
        }
    }

    public static int currSelectedApi
    {
        // This selection and currSelectedServer both read 0 until they are first written.
        get { return MgrData.GetInt(MgrData.appSettingsName, "APP.SelectedAPI", 0); }
        set { MgrData.Set(MgrData.appSettingsName, "APP.SelectedAPI", value); }
    }

    public static int currSelectedServer
    {
        get { return MgrData.GetInt(MgrData.appSettingsName, "APP.SelectedServer", 0); }
        set { MgrData.Set(MgrData.appSettingsName, "APP.SelectedServer", value); }
    }

    public static string currStyle
    {
        get { return MgrData.GetString(MgrData.appSettingsName, "APP.currStyle", StyleConfig.STYLE_OFFICIAL); }
        set { MgrData.Set(MgrData.appSettingsName, "APP.currStyle", value); }
    }
}
