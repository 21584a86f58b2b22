/*
 * Boots the app from Start: it sets up framework services, logging and sound preloads, chooses a
 * language on first launch, and applies style settings. It then points the scene and popup
 * managers at this object's child roots, prepares GameConfig and the MgrPockets component on this
 * GameObject, and opens the "CheckUpdate" scene.
 */
using UnityEngine;
using XLAF.Public;

public class Main : MonoBehaviour
{
    void Init()
    {
        MgrScene.destroyOnSceneChange = true;
        Application.targetFrameRate = 60;
        XLAFMain.Init();
        Log.SetDebugLevel(0xF);
        Log.SetInnerLogShown(false);
        MgrMultiLanguage.Init();
        ModEncryption.aes_key = "YOUR_AES_KEY";
        ModEncryption.aes_IV = new byte[16];
        // s_hp_inc, s_hp_dec and s_attack2 are the heal, damage and miss sounds that
        // KnightDesc.SetAttackedHp plays.
        MgrAudio.PreloadAudio("m_bgm.mp3");
        MgrAudio.PreloadAudio("s_attack2.mp3");
        MgrAudio.PreloadAudio("s_buff.mp3");
        MgrAudio.PreloadAudio("s_click.mp3");
        MgrAudio.PreloadAudio("s_hp_dec.mp3");
        MgrAudio.PreloadAudio("s_hp_inc.mp3");
        MgrAudio.PreloadAudio("s_start_king.mp3");
        MgrAudio.PreloadAudio("s_timeup.mp3");
        MgrAudio.PreloadAudio("s_yourturn.mp3");
        
    }

    void InitLanguage()
    {
        // The language is chosen only once, because the flag is cleared below. In the editor,
        // Simplified Chinese is always picked.
        if (MgrAppData.isFirstRun)
        {
            if (Application.systemLanguage == SystemLanguage.ChineseSimplified
                || Application.isEditor)
            {
                MgrMultiLanguage.SwitchLanguage("zh_cn");
            }
            else
            {
                MgrMultiLanguage.SwitchLanguage("en_us");
            }
            MgrAppData.isFirstRun = false;
        }
    }

    void Start()
    {
        Init();
        // Must follow Init, which runs MgrMultiLanguage.Init before SwitchLanguage is used here.
        InitLanguage();
        StyleConfig.Init();
        MgrScene.SetViewRoot(transform.GetChild<Transform>("SceneViewRoot"));
        MgrPopup.SetPopupRoot(transform.GetChild<Transform>("PopupViewRoot"));
        GameConfig.Init();
        // MgrPockets must already be a component on this GameObject, and its Init runs only after
        // it is stored in GameConfig.
        GameConfig.mgrPockets = gameObject.GetComponent<MgrPockets>();
        GameConfig.mgrPockets.Init();
        MgrScene.GotoScene("CheckUpdate", 0.5f);
    }
}
