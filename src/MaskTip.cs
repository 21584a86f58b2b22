/*
 * A popup that shows a message and, after a wait, offers a button that drops the connection and
 * restarts loading. CreateScene sets the text from its string argument and hides the button.
 * EnterScene schedules ShowBtn five seconds later, and WillExitScene cancels it. ChangeTip lets
 * other code replace the text while the popup is open.
 */
using System;
using XLAF.Public;
using XLAF.Extension;

public class MaskTip : Storyboard
{
    public void ChangeTip(string tip)
    {
        transform.GetChild<UnityEngine.UI.Text>("Tip").text = tip;
    }

    void ShowBtn()
    {
        transform.GetChild("Button").gameObject.SetActive(true);
    }

    public override void OnUIEvent(XLAF_UIEvent e)
    {
        if (e.phase == XLAF_UIEventPhase.PointUpInside)
        {
            MgrAudio.PlaySound("s_click.mp3");
            if (e.target.name == "Button")
            {
                PomeloHelper.Disconnect();
                MgrPopup.Hide(sceneName,0.1f);
                MgrScene.GotoScene(StyleConfig.Format("LoadingInfo"), new LoadingInfo.LoadingInfoConfig(GameConfig.account, 0));
            }
        }
    }
    public override void CreateScene(System.Object obj)
    {
        // A non-string argument makes this cast throw; null leaves the tip empty.
        var tip = (string)obj;
        transform.GetChild<UnityEngine.UI.Text>("Tip").text = tip;
        transform.GetChild("Button").gameObject.SetActive(false);
        // This fixed label is replaced by the localized nomal.cancel text whenever UpdateLanguage
        // runs.
        transform.GetChild<UnityEngine.UI.Text>("Button/Text").text = "取消";
        BindAllButtonsClickEvent ();

    }

    public override void WillEnterScene(System.Object obj) { }

    public override void EnterScene(System.Object obj) {
        // Invoke finds ShowBtn by name, so renaming that method silently stops the button from
        // appearing.
        Invoke("ShowBtn", 5);
    }

    public override void WillExitScene() {
        // CancelInvoke with no arguments cancels every pending Invoke on this component, so
        // ShowBtn cannot fire after the popup leaves.
        CancelInvoke();
    }

    public override void ExitScene() { }

    public override void DestroyScene() { }

    public override void UpdateLanguage()
    {
        transform.GetChild<UnityEngine.UI.Text>("Button/Text").text = MgrMultiLanguage.GetString("nomal.cancel");
    }

    public override void AndroidGoBack()
    {

    }

    void Update()
    {
        
    }
}
