/*
 * A popup that asks for an account name and starts loading with it. CreateScene caches and clears
 * the input field and binds the buttons. A point-up-inside on BtnOK stores the trimmed text in
 * GameConfig.account, closes the popup and switches to the LoadingInfo scene. BtnCancel only
 * closes the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XLAF.Extension;
using XLAF.Public;

public class InputAccount : Storyboard
{
    InputField input;

    public override void OnUIEvent(XLAF_UIEvent e)
    {
        if(e.phase == XLAF_UIEventPhase.PointUpInside)
        {
            MgrAudio.PlaySound("s_click.mp3");
            if(e.target.name == "BtnOK")
            {
                // Nothing checks the trimmed text here, so an empty string is stored and passed on
                // just like a real name.
                GameConfig.account = input.text.Trim();
                MgrPopup.Hide(sceneName,0.1f);
                // The popup is hidden before the scene change, and the account is read back from
                // GameConfig rather than from the field.
                MgrScene.GotoScene(StyleConfig.Format("LoadingInfo"), new LoadingInfo.LoadingInfoConfig(GameConfig.account, 0));
            }
            else if(e.target.name == "BtnCancel")
            {
                MgrPopup.Hide(sceneName,0.1f);
            }
        }
    }
    public override void CreateScene(System.Object obj)
    {
        input = transform.GetChild<InputField>("Background/InputField");
        input.text         = "";
        BindAllButtonsClickEvent ();
    }

    public override void WillEnterScene(System.Object obj) { }

    public override void EnterScene(System.Object obj) { }

    public override void WillExitScene() { }

    public override void ExitScene() { }

    public override void DestroyScene() { }

    public override void UpdateLanguage()
    {
        input.placeholder.GetComponent<Text>().text = MgrMultiLanguage.GetString("input.placeholder");
        transform.GetChild<Text>("Background/Text").text = MgrMultiLanguage.GetString("input.title");
        transform.GetChild<Text>("Background/BtnOK/Text").text = MgrMultiLanguage.GetString("nomal.ok");
        transform.GetChild<Text>("Background/BtnCancel/Text").text = MgrMultiLanguage.GetString("nomal.cancel");

    }

    public override void AndroidGoBack()
    {

    }

    void Update()
    {
        
    }
}
