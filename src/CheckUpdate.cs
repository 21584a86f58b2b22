/*
 * Runs the launch splash and version check. The logo fades in while the scene is entering, then
 * dims, and once it has dimmed the game asks a server for the latest version info. Check sends one
 * GET request and hands the parsed CheckedInfo, or null, to a callback supplied by ShowSplash,
 * which picks between going to the Menu scene and showing a download prompt. Every path writes
 * status text to title, which CreateScene must have found first. In the editor the request is
 * skipped and the menu opens after a short delay.
 */
using BestHTTP;
using Newtonsoft.Json;
using Org.BouncyCastle.Utilities.Date;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using XLAF.Employees;
using XLAF.Extension;
using XLAF.Public;

public class CheckUpdate : Storyboard
{
    [System.Serializable]
    public class CheckedInfo {
        [System.Serializable]
        public class Msg {
            public string title = "";
            public string msg = "";
            /// <summary>
            /// Replaces each literal backslash followed by n (two characters, not a line break)
            /// with Environment.NewLine, so a message stored with such sequences shows as separate
            /// lines.
            /// </summary>
            public string GetReplacedMsg() {
                return msg.Replace(@"\n", System.Environment.NewLine);
            }
        }

        /// <summary>
        /// Looks the message up by the current language code; when msgs has no entry for it, the
        /// result is a fresh Msg whose title and text are empty strings rather than null.
        /// </summary>
        public CheckedInfo.Msg GetCurrLanguageMsg() {
            Msg msg;
            if (msgs.TryGetValue(MgrMultiLanguage.GetCurrentLanguage(), out msg)) {
                return msg;
            }
            return new Msg();
        }

        /// <summary>
        /// True for any difference from the running version, not only a higher one: a server ver of
        /// 1.2 against an app at 1.3 still counts as new.
        /// </summary>
        public bool hasNewVer {
            get {
                return !ver.Equals(Application.version);
            }
        }

        public string ver = UnityEngine.Application.version;
        public bool mustupdate = true;
        public string url = "";
        public Dictionary<string, Msg> msgs = new Dictionary<string, Msg>();
    }


	private Text title;

    /// <summary>
    /// The 0.5 delay equals the length of the fade-in started in WillEnterScene; after it the logo
    /// dims to 0.4 alpha over 0.5. Everything else runs in the completion callback, so the version
    /// check starts only after the dimming.
    /// </summary>
    private void ShowSplash() {
        // 显示logo
        iTween.FadeTo(base.transform.GetChild("Splash" + (StyleConfig.isOfficial ? "o" : "s")).gameObject, new iTweenHashBuilder()
            .SetDelay(0.5f).SetTime(0.5f).SetAlpha(0.4f).SetOnComplete(() => {
                if (Application.isEditor) {
                    Log.Debug("编辑器模式下跳过检测更新");
                    title.text = "编辑器模式下\n跳过检测更新";
                    ModUtils.DelayCall(1, () => {
                        MgrScene.GotoScene(StyleConfig.Format("Menu"), 0.5f);
                    });
                } 
                else {
                    // 检测版本
                    Check((CheckedInfo info) => {
                        // Null means the request did not finish, for example on the two-second
                        // timeout, or the server answered an error or a body that is not the
                        // version info. The game continues to the menu anyway.
                        if (info == null) {
                            title.text = MgrMultiLanguage.GetString("checkupdate.error");

                            ModUtils.DelayCall(1, () => {
                                MgrScene.GotoScene(StyleConfig.Format("Menu"), 0.5f);
                            });
                        } else {
                            title.text = MgrMultiLanguage.GetString("checkupdate.ok");

                            if (info.hasNewVer)
                            {
                                var msg = info.GetCurrLanguageMsg();
                                // 检测到新版本，提示
                                ConfirmConfig config = new ConfirmConfig(msg.title, msg.GetReplacedMsg());
                                config.SetButton1Text(MgrMultiLanguage.GetString("checkupdate.confirm.download"));
                                if (info.mustupdate)
                                {
                                    config.SetButton3Text(MgrMultiLanguage.GetString("checkupdate.confirm.exit"));
                                }
                                else {
                                    config.SetButton3Text(MgrMultiLanguage.GetString("checkupdate.confirm.skip"));
                                }
                                // Button 1 opens the download link and leaves this scene showing a
                                // wait message. Button 3 quits on a forced update and goes to the
                                // menu otherwise. Any other index does nothing.
                                config.SetCallback((int i) =>
                                {
                                    if (i == 1)
                                    {
                                        title.text = MgrMultiLanguage.GetString("checkupdate.confirm.wait");
                                        Application.OpenURL(info.url);
                                    }
                                    else if (i == 3) {
                                        if (info.mustupdate)
                                        {
                                            Application.Quit();
                                        }
                                        else {
                                            MgrScene.GotoScene(StyleConfig.Format("Menu"), 0.5f);
                                        }
                                    }
                                });
                                MgrPopup.Show(StyleConfig.Format("Confirm"), config, 0.1f);
                            }
                            else {
                                ModUtils.DelayCall(1, () => {
                                    MgrScene.GotoScene(StyleConfig.Format("Menu"), 0.5f);
                                });
                            }

                        }
                    });
                }
                
            })
            .Build()
        );

    }

    private void Check(System.Action<CheckedInfo> callback) {
        Log.Debug("Application.platform", Application.platform);

        // Every platform other than iPhone, desktop players included, reports as android.
        var platStr = Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android";
        // The r parameter is the current time in Unix milliseconds, so requests made at different
        // milliseconds get different URLs.
        var addParam = string.Format("?p={0}&r={1}", platStr, DateTimeUtilities.DateTimeToUnixMs(DateTime.Now).ToString());

        title.text = MgrMultiLanguage.GetString("checkupdate.checking");
        var httpRequest = new HTTPRequest(
           new Uri(GameConfig.checkUpdateUrl + addParam),
           HTTPMethods.Get,
           (originalRequest, response) =>
           {
               // Only a finished request with a success status is parsed. A timed-out, aborted or
               // failed request takes the else branch and yields null.
               if (originalRequest.State == HTTPRequestStates.Finished && response.IsSuccess)
               {
                   Log.Debug("Check Update", response.DataAsText);
                   CheckedInfo checkInfo = null;
                   // A body that is not valid JSON throws JsonException, which leaves checkInfo
                   // null; a body holding only the JSON literal null also deserializes to null.
                   try
                   {
                       checkInfo = JsonConvert.DeserializeObject<CheckedInfo>(response.DataAsText);
                   }
                   catch (JsonException)
                   {
                   }
                   callback(checkInfo);
               }
               else
               {
                   Log.Debug(originalRequest.State);
                   callback(null);
               }

           }
       );

        httpRequest.AddHeader("content-type", "application/json; charset=UTF-8");
        httpRequest.Timeout = TimeSpan.Parse("00:00:02");
        httpRequest.Send();
    }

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
        title = base.transform.GetChild("Text").GetComponent<Text>();
        // Both splash images exist, but only the one matching the current style is active.
        // ShowSplash and WillEnterScene pick that same image by its o or s suffix.
        base.transform.GetChild("Splasho").gameObject.SetActive(StyleConfig.isOfficial);
        base.transform.GetChild("Splashs").gameObject.SetActive(!StyleConfig.isOfficial);

		BindAllButtonsClickEvent();
	}

	public override void WillEnterScene(object obj)
	{
        var logo = base.transform.GetChild("Splash" + (StyleConfig.isOfficial ? "o" : "s"));
        // Alpha is forced to 0 first, so the 0.5-second fade to 1 always starts from invisible.
        ModUIUtils.ChangeAlpha(logo.gameObject, 0f);
        // 显示logo
        iTween.FadeTo(logo.gameObject, new iTweenHashBuilder()
            .SetDelay(0f).SetTime(0.5f).SetAlpha(1f).SetOnComplete(() => {
            
            })
            .Build()
        );
    }

	public override void EnterScene(object obj)
	{
        ShowSplash();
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
