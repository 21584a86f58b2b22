/*
 * Shows a localized style-change message and plays a click sound for triggered buttons. Once the
 * scene is entered, it waits and then opens the style-formatted Menu scene. The settings popup
 * sends the game here right after it switches the current style.
 */
using UnityEngine;
using XLAF.Employees;
using XLAF.Extension;
using XLAF.Public;

public class ChangeStyle : Storyboard
{
	public override void OnUIEvent(XLAF_UIEvent e)
	{
		switch (e.phase)
		{
			case XLAF_UIEventPhase.HandleTrigger:
				{
					MgrAudio.PlaySound("s_click.mp3", 0.5f);
					break;
				}
		}
	}

	public override void CreateScene(object obj)
	{
		// The text is set only here, and UpdateLanguage is empty, so switching language while this
		// scene is shown leaves the text unchanged.
		base.transform.GetChild<UnityEngine.UI.Text>("Text").text = MgrMultiLanguage.GetString("style.change");

		BindAllButtonsClickEvent();
	}

	public override void WillEnterScene(object obj)
	{

	}

	public override void EnterScene(object obj)
	{
		ModUtils.DelayCall(2, () => {
			MgrScene.GotoScene(StyleConfig.Format("Menu"), 0.1f);
		});
	}

	public override void WillExitScene()
	{

	}

	public override void ExitScene()
	{

	}

	public override void DestroyScene()
	{

	}

	public override void OverlayBegan(string overlaySceneName)
	{

	}

	public override void OverlayEnded(string overlaySceneName)
	{

	}

	public override void UpdateLanguage()
	{

	}

	public override void AndroidGoBack()
	{

	}

	private void Update()
	{
	}

}
