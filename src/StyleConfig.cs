/*
 * Keeps the current style suffix, "_o" or "_s", in MgrAppData.currStyle and appends it to scene or
 * popup names. Example: under "_o", Format("Main") gives "Main_o".
 */
using UnityEngine;

public class StyleConfig {

	public static readonly string STYLE_OFFICIAL;
	public static readonly string STYLE_SPECIAL;

	static StyleConfig(){
		STYLE_OFFICIAL = "_o";
		STYLE_SPECIAL = "_s";
	}

	public static void Init(){
		SetCurrStyle (GetCurrStyle ());
	}

	public static bool isOfficial{
		get{
			return GetCurrStyle ().Equals(STYLE_OFFICIAL);
		}
	}

	public static string GetCurrStyle(){
		return MgrAppData.currStyle;
	}

	public static void SetCurrStyle(string style){
		MgrAppData.currStyle = style;
	}

	public static string Format(string sceneOrPopupName){
		return sceneOrPopupName + GetCurrStyle ();
	}
}
