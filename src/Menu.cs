/*
 * Runs a menu scene where the user picks an EOS API endpoint and a server, then logs in through
 * one of two wallet types or a typed account and moves on to the LoadingInfo scene. Both dropdowns
 * are rebuilt from MgrAppData and MgrAppConfig. Each choice is written to GameConfig, and its
 * index is stored back in MgrAppData so it can be restored on the next rebuild. The API dropdown
 * ends with an extra entry that opens an input popup. When that overlay ends, the list is rebuilt
 * and its newest endpoint is selected.
 */
using System;
using System.Collections.Generic;
using Crosshair;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using XLAF;
using XLAF.ECS;
using XLAF.Extension;
using XLAF.Public;
using XLAF.UIComponent;
using XLAF.Utility;
#pragma warning disable 1998


public class Menu : Storyboard
{
    /// <summary>
    /// Keyed by shortName, the same text shown in the dropdown, so a selected option's text leads
    /// back to its endpoint.
    /// </summary>
    private Dictionary<string, MgrAppData.EOSApiEndpoint> apiEndpoints = new Dictionary<string, MgrAppData.EOSApiEndpoint>();
    private Dictionary<string, string> servers = new Dictionary<string, string>();

    private Dropdown dropdownEOSAPI;
    private Dropdown dropdownServer;
    private GameObject btnDelete;

    /// <summary>
    /// A failed result does nothing. A succeeded result with an inactive key only shows a
    /// one-button notice, and the scene stays put.
    /// </summary>
    private void OnAuthCallBack(PocketAuthData result)
    {
        if (result.isSucceed)
        {
            if (!result.isActiveKey)
            {
                ConfirmConfig tempConfirm = new ConfirmConfig(MgrMultiLanguage.GetString("nomal.error"), MgrMultiLanguage.GetString("menu.notactivekey"));
                tempConfirm.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
                tempConfirm.SetCallback((int i) => { });
                MgrPopup.Show(StyleConfig.Format("Confirm"), tempConfirm, 0.1f);
                return;
            }

            GameConfig.account = result.account;
            MgrScene.GotoScene(StyleConfig.Format("LoadingInfo"), new LoadingInfo.LoadingInfoConfig(GameConfig.account));
        }
    }


    private void OnSelectAPIEndpoint(int selectedid)
    {
        // The last option is always the "Add API Endpoint" entry appended by RefreshEndPoints, so
        // picking it opens the input popup and changes no selection.
        if (selectedid == dropdownEOSAPI.options.Count - 1)
        {
            MgrPopup.Show(StyleConfig.Format("InputAPIEndpoint"), 0.1f);
            return;
        }

        string keyName = dropdownEOSAPI.options[selectedid].text;
        MgrAppData.EOSApiEndpoint endpoint = apiEndpoints[keyName];
        // The delete button is shown only for endpoints flagged isManual.
        btnDelete.SetActive(endpoint.isManual);
        MgrAppData.currSelectedApi = selectedid;
        GameConfig.currApiUrl = endpoint.url;
        Log.Debug("curr api endpoint:", GameConfig.currApiUrl);
    }

    private void RefreshEndPoints(bool selectLastAPI = false)
    {
        dropdownEOSAPI.ClearOptions();
        apiEndpoints.Clear();
        List<Dropdown.OptionData> listOpts = new List<Dropdown.OptionData>();

        // Options are added in list order before the add entry, so a dropdown index equals the
        // index in MgrAppData.apiEndpoints. The delete handler relies on this. Two endpoints
        // sharing a shortName would make Add throw.
        foreach(MgrAppData.EOSApiEndpoint endpoint in MgrAppData.apiEndpoints)
        {
            listOpts.Add(new Dropdown.OptionData(endpoint.shortName));
            apiEndpoints.Add(endpoint.shortName, endpoint);
        }
        
        listOpts.Add(new Dropdown.OptionData("Add API Endpoint"));
        dropdownEOSAPI.AddOptions(listOpts);

        if (selectLastAPI)
        {
            // Count - 2 is the newest endpoint. For example, with three endpoints there are four
            // options, and index 2 is the third endpoint.
            dropdownEOSAPI.value = dropdownEOSAPI.options.Count - 2;
            OnSelectAPIEndpoint(dropdownEOSAPI.value);
        }
        else
        {
            dropdownEOSAPI.value = MgrAppData.currSelectedApi;

            // A stored index that lands on the "Add API Endpoint" entry is stepped back to the
            // last real endpoint, so the input popup is not opened; a real endpoint is then
            // selected either way.
            if(dropdownEOSAPI.value == dropdownEOSAPI.options.Count - 1)
            {
                dropdownEOSAPI.value -= 1;
            }
            // With no endpoints stored, only the add entry exists. The Dropdown clamps the
            // stepped-back value to 0, this test fails, and nothing is selected.
            if(dropdownEOSAPI.value < dropdownEOSAPI.options.Count - 1)
            {
                OnSelectAPIEndpoint(dropdownEOSAPI.value);
            }
        }
    }

    private void OnSelectServer(int selectedid)
    {
        // The server address is looked up through the option's display text.
        GameConfig.pkServerIp = servers[dropdownServer.options[selectedid].text];
        MgrAppData.currSelectedServer = selectedid;
        Log.Debug("curr server:", GameConfig.pkServerIp);
    }

    private void RefreshServers()
    {
        dropdownServer.ClearOptions();
        servers.Clear();
        List<Dropdown.OptionData> listOpts = new List<Dropdown.OptionData>();

        // The stored value under each config key is used when present; otherwise the literal shown
        // is used. The dropdown order follows this dictionary's enumeration, and
        // currSelectedServer indexes into it.
        servers.Add("CN-BeiJing", MgrAppConfig.GetString("server.CN-BeiJing", "203.0.113.10"));
        servers.Add("US-Atlanta", MgrAppConfig.GetString("server.US-Atlanta", "203.0.113.20"));
        
        foreach (var item in servers)
        {
            listOpts.Add(new Dropdown.OptionData(item.Key));
        }

        dropdownServer.AddOptions(listOpts);

        dropdownServer.value = MgrAppData.currSelectedServer;
        OnSelectServer(dropdownServer.value);
    }

    public override void OnUIEvent(XLAF_UIEvent e)
    {
        // Only the Began phase is handled. Every handled press plays the click sound before the
        // target name is checked.
        if (e.phase == XLAF_UIEventPhase.Began)
        {
            MgrAudio.PlaySound("s_click.mp3", 0.5f);

            if (e.target.name == "TempLogin")
            {
                //测试输入账户
                MgrPopup.Show(StyleConfig.Format("InputAccount"), 0.1f);
            }
            else if (e.target.name.Equals("TokenPocket"))
            {
                // In the editor, wallet authorisation is skipped and a fixed account name goes
                // straight to LoadingInfo.
                if (Application.isEditor)
                {
                    GameConfig.account = "testaccount1";
                    MgrScene.GotoScene(StyleConfig.Format("LoadingInfo"), new LoadingInfo.LoadingInfoConfig(GameConfig.account));
                }
                else
                {
                    GameConfig.mgrPockets.AuthLogin(MgrPockets.PocketType.TOKENPOCKET, OnAuthCallBack);
                }
            }
            else if (e.target.name.Equals("MeetOne"))
            {
                if (Application.isEditor)
                {
                    GameConfig.account = "testaccount2";
                    MgrScene.GotoScene(StyleConfig.Format("LoadingInfo"), new LoadingInfo.LoadingInfoConfig(GameConfig.account));
                }
                else
                {
                    GameConfig.mgrPockets.AuthLogin(MgrPockets.PocketType.MEETONE, OnAuthCallBack);
                }
            }
            else if (e.target.name.Equals("BtnSettings"))
            {
                //应用设置
                MgrPopup.Show(StyleConfig.Format("PopSettings"), SceneAnimation.none, 0.1f);
            }
            else if (e.target.name.Equals("BtnDeleteDropDown"))
            {
                // The name is captured before the popup opens, so the callback and message refer
                // to the endpoint selected at the time of the press.
                string shortname = dropdownEOSAPI.options[dropdownEOSAPI.value].text;
                ConfirmConfig tempConfirm = new ConfirmConfig(MgrMultiLanguage.GetString("menu.apidel.title"), MgrMultiLanguage.GetString("menu.apidel.content", shortname));
                tempConfirm.SetButton1Text(MgrMultiLanguage.GetString("nomal.ok"));
                tempConfirm.SetButton3Text(MgrMultiLanguage.GetString("nomal.cancel"));
                tempConfirm.SetCallback((int i) => {
                    // Button 1 is the OK button. Cancel leaves the list unchanged.
                    if (i == 1)
                    {
                        List<MgrAppData.EOSApiEndpoint> temp = MgrAppData.apiEndpoints;
                        // This removes by dropdown index, which matches the list index.
                        temp.RemoveAt(dropdownEOSAPI.value);
                        apiEndpoints.Remove(shortname);
                        MgrAppData.apiEndpoints = temp;
                        // Rebuilding restores the stored index, so a deleted last entry is stepped
                        // back off the add entry.
                        RefreshEndPoints();
                    }
                });
                MgrPopup.Show(StyleConfig.Format("Confirm"), tempConfirm, 0.1f);
            }
        }
    }

    //场景对象被创建时，仅会调用一次
    public override void CreateScene(object obj)
    {
        preventDoubleClickTime = 2f;
        
        // The delete button must be found before RefreshEndPoints, because selecting an endpoint
        // toggles it.
        btnDelete = base.transform.GetChild("Top2/BtnDeleteDropDown").gameObject;
        dropdownEOSAPI = base.transform.GetChild<Dropdown>("Top2/Dropdown");
        
        RefreshEndPoints();
        // The listener is attached only after the first refresh, so the initial selection runs
        // through the refresh's own explicit call.
        dropdownEOSAPI.onValueChanged.AddListener(OnSelectAPIEndpoint);

        dropdownServer = base.transform.GetChild<Dropdown>("Top3/Dropdown");

        RefreshServers();
        dropdownServer.onValueChanged.AddListener(OnSelectServer);
        
        BindAllButtonsClickEvent();
    }

    //场景每次进入时调用一次
    public override void WillEnterScene(object obj)
    {
        // Clearing the account on every entry means a return to the menu always starts without a
        // logged-in account.
        GameConfig.account = "";
        MgrAudio.PlayMusic("m_bgm.mp3", 0.2f, 0.5f, true);
    }

    public override void EnterScene(object obj)
    {
    }

    public override void WillExitScene()
    {
    }

    public override void ExitScene()
    {
    }

    //场景被卸载时调用一次
    public override void DestroyScene()
    {
        dropdownEOSAPI.onValueChanged.RemoveAllListeners();
    }

    //场景每次被覆盖时会调用一次
    public override void OverlayBegan(string overlaySceneName)
    {

    }

    public override void OverlayEnded(string overlaySceneName)
    {
        // Runs whenever the endpoint input popup closes. If nothing was added, the last existing
        // endpoint is selected instead.
        if (overlaySceneName.StartsWith("InputAPIEndpoint")) {
            RefreshEndPoints(true);
        }
    }

    //刷新多语言，如果页面上所有文字都是多语言的话，那么建议每个Scene都写一个这个方法
    public override void UpdateLanguage()
    {
        // These labels are resolved by path under the scene's transform, the same Top2 and Top3
        // groups that hold the dropdowns.
        base.transform.GetChild<Text>("Top2/Text").text = MgrMultiLanguage.GetString("menu.apidesc");
        base.transform.GetChild<Text>("Top3/Text").text = MgrMultiLanguage.GetString("menu.serverdesc");
    }

    public override void AndroidGoBack()
    {
    }

    void Update()
    {
    }
}
