/*
 * Runs the settings popup. Its panel slides in, and the player can switch language, toggle music
 * and sound, switch between the official and special styles, log out to the menu, or close.
 * CreateScene reads the stored settings once and sets each toggle's color and knob to match;
 * OnUIEvent then flips a setting and animates the same color and knob. canClick blocks button
 * handling while a slide runs. Actions that leave the popup pass their scene change to
 * HideSettings, which runs it only after the popup has slid out and been hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using XLAF.Employees;
using XLAF.Extension;
using XLAF.Public;

public class PopSettings : Storyboard
{
	private Dropdown dpLanguage;
	private Image music, sound, style;
	private Transform musicCore, soundCore, styleCore;
	private GameObject btnExit;
	/// <summary>
	/// Maps each dropdown label to the language code passed to MgrMultiLanguage. The options are
	/// built from its keys, so the selected option's text always finds an entry.
	/// </summary>
	private Dictionary<string, string> languages = new Dictionary<string, string>();
	private Color btnBgColor = new Color(0.85f, 0.85f, 0.85f, 1f);

	#region Fade

	/// <summary>
	/// False until the show slide completes and set false again as soon as a hide starts, so
	/// OnUIEvent ignores taps during both animations.
	/// </summary>
	private bool canClick = false;

	#endregion

	private void OnSelectLanguage(int selectedid)
	{
		MgrMultiLanguage.SwitchLanguage(languages[dpLanguage.options[selectedid].text]);
	}

	private void RefreshLanguage()
	{
		dpLanguage.ClearOptions();
		languages.Clear();
		List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
		languages.Add("简体中文", "zh_cn");
		languages.Add("English", "en_us");
		foreach (var item in languages)
		{
			options.Add(new Dropdown.OptionData(item.Key));
		}
		dpLanguage.AddOptions(options);
		// Indices 0 and 1 follow the order in which the two entries were added, and any other
		// current language selects index 1. The listener is attached before this runs, so setting
		// value to a different index fires OnSelectLanguage; choosing index 1 therefore switches
		// an unknown current language to en_us.
		if (MgrMultiLanguage.GetCurrentLanguage().Equals("zh_cn"))
		{
			dpLanguage.value = 0;
		}
		else if (MgrMultiLanguage.GetCurrentLanguage().Equals("en_us"))
		{
			dpLanguage.value = 1;
		}
		else
		{
			dpLanguage.value = 1;
		}
	}

    /// <summary>
    /// Slides Bg right by 300 from its current x over 0.2; with Bg at -300 the tween moves it to 0.
    /// Clicks are enabled only when the slide completes.
    /// </summary>
    private void ShowSettings() {
        canClick = false;

        {
            iTween.FadeTo(btnExit, 0.2f, 0.2f);
        }
        {
            var t = base.transform.GetChild("Bg");
            var bgX = t.localPosition.x;
            iTween.ValueTo(t.gameObject, new iTweenHashBuilder().SetDelay(0.0f).SetTime(0.2f).SetFrom(0.0f).SetTo(300).SetOnUpdate((System.Single f) => {
                t.SetX(bgX + f, true);
            }).SetOnComplete(() => {
                canClick = true;
            }).Build());
        }
    }

    /// <summary>
    /// Mirrors ShowSettings by sliding Bg left by 300 from its current x. It then hides this popup
    /// and only afterwards runs callback, which is how scene changes wait for the slide. canClick
    /// stays false, since nothing here sets it back.
    /// </summary>
    private void HideSettings(System.Action callback = null) {
        canClick = false;

        {
            iTween.FadeTo(btnExit, 0f, 0.2f);
        }
        {
            var t = base.transform.GetChild("Bg");
            var bgX = t.localPosition.x;
            iTween.ValueTo(t.gameObject, new iTweenHashBuilder().SetDelay(0.0f).SetTime(0.2f).SetFrom(0.0f).SetTo(300).SetOnUpdate((System.Single f) => {
                t.SetX(bgX -f, true);
            }).SetOnComplete(() => {

                MgrPopup.Hide(sceneName, 0.1f);
                if (callback != null) {
                    callback();
                }

            }).Build());
        }
        
    }

	public override void OnUIEvent(XLAF_UIEvent e)
	{
		switch (e.phase)
		{
		case XLAF_UIEventPhase.HandleTrigger:
			{
                if (!canClick) {
                    return;
                }

				MgrAudio.PlaySound("s_click.mp3", 0.5f);
				if (e.target.name == "BtnMusic")
				{
					Vector3 v;
					// The branch follows the old value. If music was on, the button turns the off
					// color and the knob moves to x -20; the flag flips only afterwards.
					if (XLAFDataManagerImpl.systemMusic)
					{
						iTween.ColorTo(music.gameObject, iTween.Hash("color", btnBgColor, "includechildren", false, "time", 0.2f));
						v = musicCore.localPosition;
						v.x = -20;
						iTween.MoveTo(musicCore.gameObject, iTween.Hash("position", v, "islocal", true, "time", 0.2f));
					}
					else
					{
						iTween.ColorTo(music.gameObject, iTween.Hash("color", Color.green, "includechildren", false, "time", 0.2f));
						v = musicCore.localPosition;
						v.x = 20;
						iTween.MoveTo(musicCore.gameObject, iTween.Hash("position", v, "islocal", true, "time", 0.2f));
					}
					XLAFDataManagerImpl.systemMusic = !XLAFDataManagerImpl.systemMusic;
					// The new flag decides the audio: off stops the music, on starts m_bgm.mp3
					// again.
					if (!XLAFDataManagerImpl.systemMusic)
					{
						MgrAudio.StopMusic(0.5f);
					}
					else
					{
						MgrAudio.PlayMusic("m_bgm.mp3", 0.2f, 0.5f, true);
					}
				}
				else if (e.target.name == "BtnSound")
				{
					if (XLAFDataManagerImpl.systemSound)
					{
						iTween.ColorTo(sound.gameObject, iTween.Hash("color", btnBgColor, "includechildren", false, "time", 0.2f));
						Vector3 v = soundCore.localPosition;
						v.x = -20;
						iTween.MoveTo(soundCore.gameObject, iTween.Hash("position", v, "islocal", true, "time", 0.2f));
					}
					else
					{
						iTween.ColorTo(sound.gameObject, iTween.Hash("color", Color.green, "includechildren", false, "time", 0.2f));
						Vector3 v = soundCore.localPosition;
						v.x = 20;
						iTween.MoveTo(soundCore.gameObject, iTween.Hash("position", v, "islocal", true, "time", 0.2f));
					}
					XLAFDataManagerImpl.systemSound = !XLAFDataManagerImpl.systemSound;
				}
				else if (e.target.name == "BtnStyle")
				{
					ConfirmConfig config = new ConfirmConfig(MgrMultiLanguage.GetString("nomal.tips"), MgrMultiLanguage.GetString("style.change.tips"));
					config.SetButton1Text(MgrMultiLanguage.GetString("nomal.ok"));
					config.SetButton3Text(MgrMultiLanguage.GetString("nomal.cancel"));
					config.SetCallback((int i) =>
					{
						// Only button 1 acts. The style flips, the toggle animates, and after the
						// popup slides out the game goes to ChangeStyle, a name not passed through
						// StyleConfig.Format, unlike Confirm and Menu.
						if (i == 1)
						{
							if (StyleConfig.isOfficial)
							{
								StyleConfig.SetCurrStyle(StyleConfig.STYLE_SPECIAL);
								iTween.ColorTo(style.gameObject, iTween.Hash("color", btnBgColor, "includechildren", false, "time", 0.2f));
								var v = styleCore.localPosition;
								v.x = -20;
								iTween.MoveTo(styleCore.gameObject, iTween.Hash("position", v, "islocal", true, "time", 0.2f));
							}
							else
							{
								StyleConfig.SetCurrStyle(StyleConfig.STYLE_OFFICIAL);
								iTween.ColorTo(style.gameObject, iTween.Hash("color", Color.green, "includechildren", false, "time", 0.2f));
								var v = styleCore.localPosition;
								v.x = 20;
								iTween.MoveTo(styleCore.gameObject, iTween.Hash("position", v, "islocal", true, "time", 0.2f));
							}
							HideSettings(() => {
								Log.Debug("即将 ChangeStyle");
								MgrScene.GotoScene("ChangeStyle", 0.1f);
							});
						}
					});
					MgrPopup.Show(StyleConfig.Format("Confirm"), config, 0.1f);
				}
				else if (e.target.name == "BtnLogout") {
					// 退出到登录界面
					HideSettings(() => {
						MgrScene.GotoScene(StyleConfig.Format("Menu"), 0.1f);
					});
					
				}
				else if (e.target.name == "BtnExit") {
					// 关闭设置
					HideSettings();
				}

				break;
			}
		}
	}

	public override void CreateScene(object obj)
	{
		preventDoubleClickTime = 1;

		var acc = base.transform.GetChild<Text>("Bg/Acc");
		acc.text = GameConfig.account;

		var cp = base.transform.GetChild<Text>("Bg/CombatPower");
		cp.text = GameConfig.combatPower.ToString();

		dpLanguage = base.transform.GetChild<Dropdown>("Bg/DPLanguage");
		dpLanguage.onValueChanged.AddListener(OnSelectLanguage);
		RefreshLanguage();
		music = base.transform.GetChild<Image>("Bg/BtnMusic");
		musicCore = base.transform.GetChild("Bg/BtnMusic/Image");
		music.color = XLAFDataManagerImpl.systemMusic ? Color.green : btnBgColor;
		// A knob x of 20 marks on and -20 marks off, the same positions OnUIEvent animates to.
		musicCore.SetX(XLAFDataManagerImpl.systemMusic ? 20 : -20, true);

		sound = base.transform.GetChild<Image>("Bg/BtnSound");
		soundCore = base.transform.GetChild("Bg/BtnSound/Image");
		sound.color = XLAFDataManagerImpl.systemSound ? Color.green : btnBgColor;
		soundCore.SetX(XLAFDataManagerImpl.systemSound ? 20 : -20, true);

		style = base.transform.GetChild<Image>("Bg/BtnStyle");
		styleCore = base.transform.GetChild("Bg/BtnStyle/Image");
		style.color = StyleConfig.isOfficial ? Color.green : btnBgColor;
		styleCore.SetX(StyleConfig.isOfficial ? 20 : -20, true);
		// Logout is shown only when the current scene's name does not start with Menu.
		base.transform.GetChild("Bg/BtnLogout").gameObject.SetActive(!MgrScene.GetCurrentScene().sceneName.StartsWith("Menu"));

        // 允许退出设置的按钮
		btnExit = base.transform.GetChild("BtnExit").gameObject;
        // The exit button starts invisible; ShowSettings fades it to 0.2 alpha.
        ModUIUtils.ChangeAlpha(btnExit, 0f);

        BindAllButtonsClickEvent();
	}

	public override void WillEnterScene(object obj)
	{

	}

	public override void EnterScene(object obj)
	{
		ShowSettings();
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

	public override void UpdateLanguage()
	{
		base.transform.GetChild<Text>("Bg/TextLanguage").text = MgrMultiLanguage.GetString("settings.language");
		base.transform.GetChild<Text>("Bg/TextMusic").text = MgrMultiLanguage.GetString("settings.music");
		base.transform.GetChild<Text>("Bg/TextSound").text = MgrMultiLanguage.GetString("settings.sound");
		base.transform.GetChild<Text>("Bg/TextStyle").text = MgrMultiLanguage.GetString("settings.style");
        base.transform.GetChild<Text>("Bg/TxtRecords").text = MgrMultiLanguage.GetString("settings.records");
		base.transform.GetChild<Text>("Bg/BtnLogout/Text").text = MgrMultiLanguage.GetString("settings.logout");

        // Each record reads first-second:flag, where a flag of 1 means the first account won and
        // any other value means the second did. An entry lacking the colon or the hyphen makes the
        // indexing throw. For record p1-p2:1 viewed by account p2, winacc is p1 and acc2 is p1, so
        // the text reads p2 VS p1 lose. Texts are found under TxtRecords by child names 1, 2 and
        // so on.
        for (int i = 0; i < GameConfig.recordsInfo.GetRecordCount(); i++) {
            var record = GameConfig.recordsInfo.recordlist[i].Split(':');
            var accs = record[0].Split('-');
            var winacc = record[1] == "1" ? accs[0] : accs[1];
            var acc1 = GameConfig.account;
            var acc2 = accs[0] == GameConfig.account ? accs[1] : accs[0];

            var txt = base.transform.GetChild<Text>("Bg/TxtRecords/" + (i + 1).ToString());
            txt.text = string.Format("{0} VS {1} {2}", acc1, acc2, (winacc == acc1 ? "win": "lose"));
        }
	}

	public override void AndroidGoBack()
	{

	}

	private void Update()
	{
	}

}
