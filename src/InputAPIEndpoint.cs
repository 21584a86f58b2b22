/*
 * A popup for adding an API endpoint from a key and a server address. CreateScene looks up both
 * input fields by child path, clears them and binds the buttons, so it must run before
 * UpdateLanguage or OnUIEvent use those fields. On a point-up-inside on BtnOK, both trimmed values
 * are appended to MgrAppData.apiEndpoints; BtnOK and BtnCancel both close the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XLAF.Extension;
using XLAF.Public;

public class InputAPIEndpoint : Storyboard
{
    InputField input;
    InputField inputServer;

    public override void OnUIEvent(XLAF_UIEvent e)
    {
        if(e.phase == XLAF_UIEventPhase.PointUpInside)
        {
            MgrAudio.PlaySound("s_click.mp3");
            if(e.target.name == "BtnOK")
            {
                var key = input.text.Trim();
                var addr = inputServer.text.Trim().TrimEnd('/');
                // If either field is blank after trimming, nothing is added, but the popup still
                // closes below.
                if(!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(addr)) {
                    var apiEndpoints = MgrAppData.apiEndpoints;
                    apiEndpoints.Add(new MgrAppData.EOSApiEndpoint(key, addr, true));
                    // The list is assigned back after Add so the property setter runs, whether or
                    // not the getter handed out a shared instance.
                    MgrAppData.apiEndpoints = apiEndpoints;
                }
                MgrPopup.Hide(sceneName,0.1f);
            }
            else if(e.target.name == "BtnCancel")
            {
                MgrPopup.Hide(sceneName,0.1f);
            }
        }
    }
    public override void CreateScene(System.Object obj)
    {
        input       = transform.GetChild<InputField>("Background/InputField");
        input.text  = "";
        inputServer = transform.GetChild<InputField>("Background/InputServer");
        inputServer.text  = "";
        BindAllButtonsClickEvent ();
    }

    public override void WillEnterScene(System.Object obj) { }

    public override void EnterScene(System.Object obj) { }

    public override void WillExitScene() { }

    public override void ExitScene() { }

    public override void DestroyScene() { }

    public override void UpdateLanguage()
    {
        // Placeholders are set on the fields cached in CreateScene; the labels are looked up by
        // path on each call.
        inputServer.placeholder.GetComponent<Text>().text = MgrMultiLanguage.GetString("inputapi.placeholder1");
        input.placeholder.GetComponent<Text>().text       = MgrMultiLanguage.GetString("inputapi.placeholder2");

        transform.GetChild<Text>("Background/Text1").text       = MgrMultiLanguage.GetString("inputapi.title1");
        transform.GetChild<Text>("Background/Text").text        = MgrMultiLanguage.GetString("inputapi.title2");
        transform.GetChild<Text>("Background/BtnOK/Text").text  = MgrMultiLanguage.GetString("nomal.ok");
        transform.GetChild<Text>("Background/BtnCancel/Text").text = MgrMultiLanguage.GetString("nomal.cancel");

    }

    public override void AndroidGoBack()
    {

    }

    void Update()
    {
        
    }
}
