/*
 * Loads one account's data through a fixed chain of asynchronous calls when the scene is entered,
 * then switches to the main game scene. Each loader sets the progress label, requests one item for
 * the account given to CreateScene, stores the result in GameConfig and starts the next loader
 * from its callback. The order is blacklist, knights, skills, status, tickets, records, gifts and
 * tournament. A failed step shows a message and returns to the menu after a delay, while a
 * blacklisted account gets a confirm popup instead. Meanwhile Update spins the icon every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLAF.Extension;
using XLAF.Public;

public class LoadingInfo : Storyboard {

    /// <summary>
    /// Argument that CreateScene expects; account is passed to every loader, and loadtype is not
    /// read in this class.
    /// </summary>
    public class LoadingInfoConfig {
        public string account = "";
        public int loadtype;
        public LoadingInfoConfig() {}
        public LoadingInfoConfig(string account) : this(account, 0) {}
        public LoadingInfoConfig(string account, int loadtype) {
            this.account = account;
            this.loadtype = loadtype;
        }
    }

    /// <summary>
    /// Default instance, replaced by the object handed to CreateScene.
    /// </summary>
    private LoadingInfoConfig loadingInfoConfig = new LoadingInfoConfig();
    private Transform icon;
    private Text progress;

    /// <summary>
    /// First step of the chain, started by EnterScene; each later step starts only from the
    /// previous step's success callback.
    /// </summary>
    private void LoadBlacklist() {
        progress.text = MgrMultiLanguage.GetString("loading.blacklist");
        MgrEOSMainnet.LoadBlacklist(loadingInfoConfig.account, delegate(bool ? isInBlacklist, string timeStamp) {
            // A null result means the lookup failed, which is handled separately from a false
            // result.
            if (null == isInBlacklist) {
                LoadError(MgrMultiLanguage.GetString("loading.blacklist.error"));
                return;
            }
            if (true == isInBlacklist) {
                // The Unix epoch, treated as UTC and converted to local time, so the shown date is
                // in the device's time zone.
                DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                // Appending seven zeros multiplies a seconds value by ten million, giving
                // 100-nanosecond ticks; "60" becomes 600000000 ticks, which is one minute after
                // the epoch.
                long timeStampLong = long.Parse(timeStamp + "0000000");
                TimeSpan timeSpan = new TimeSpan(timeStampLong);
                string dttm = (startTime.Add(timeSpan)).ToString("yyyy/MM/dd HH:mm:ss");
                ConfirmConfig confirmConfig = new ConfirmConfig(MgrMultiLanguage.GetString("nomal.warning"), MgrMultiLanguage.GetString("loading.blacklist.reject", dttm));
                confirmConfig.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
                // Any button leads back to the menu, because the index is ignored; the chain does
                // not continue past this point.
                confirmConfig.SetCallback(delegate(int i) {
                    MgrScene.GotoScene(StyleConfig.Format("Menu"), 0.1f);
                });
                MgrPopup.Show(StyleConfig.Format("Confirm"), confirmConfig, 0.1f);
            } else {
                LoadKnightsInfo();
            }
        });
    }

    private void LoadKnightsInfo() {
        progress.text = MgrMultiLanguage.GetString("loading.knights");
        MgrEOSMainnet.LoadKnightsInfo(loadingInfoConfig.account, delegate(List<KnightsInfo> knights) {
            // A list with fewer than three knights counts as a failed load.
            if (knights.Count < 3) {
                LoadError(MgrMultiLanguage.GetString("loading.knights.error"));
            } else {
                foreach (KnightsInfo knightInfo in knights) {
                    knightInfo.InitMaxHP();
                }
                // Assigned only after every knight has its max HP initialised.
                GameConfig.knightsInfo = knights;
                LoadSkillInfo();
            }
        });
    }
    /// <summary>
    /// This and each following loader repeat one pattern: a null result ends the chain through
    /// LoadError, and a non-null result is stored before the next loader starts.
    /// </summary>
    private void LoadSkillInfo() {
        progress.text = MgrMultiLanguage.GetString("loading.skills");
        MgrEOSMainnet.LoadSkillInfo(loadingInfoConfig.account, delegate(KnightSkillsInfo skills) {
            if (null == skills) {
                LoadError(MgrMultiLanguage.GetString("loading.skills.error"));
            } else {
                GameConfig.skillInfo = skills;
                LoadPKStatus();
            }
        });
    }
    private void LoadPKStatus() {
        progress.text = MgrMultiLanguage.GetString("loading.status");
        MgrEOSMainnet.LoadStatusInfo(loadingInfoConfig.account, delegate(PlayerPKStatus status) {
            if (null == status) {
                LoadError(MgrMultiLanguage.GetString("loading.status.error"));
            } else {
                GameConfig.statusInfo = status;
                LoadPKTickets();
            }
        });
    }
    private void LoadPKTickets() {
        progress.text = MgrMultiLanguage.GetString("loading.tickets");
        MgrEOSMainnet.LoadTicketsInfo(loadingInfoConfig.account, delegate(PlayerPKTickets tickets) {
            if (null == tickets) {
                LoadError(MgrMultiLanguage.GetString("loading.tickets.error"));
            } else {
                GameConfig.ticketsInfo = tickets;
                LoadPKRecords();
            }
        });
    }
    private void LoadPKRecords() {
        progress.text = MgrMultiLanguage.GetString("loading.records");
        MgrEOSMainnet.LoadRecordsInfo(loadingInfoConfig.account, delegate(PlayerPKRecords records) {
            if (null == records) {
                LoadError(MgrMultiLanguage.GetString("loading.records.error"));
            } else {
                GameConfig.recordsInfo = records;
                LoadPKGifts();
            }
        });
    }
    private void LoadPKGifts() {
        progress.text = MgrMultiLanguage.GetString("loading.gifts");
        MgrEOSMainnet.LoadGifts(loadingInfoConfig.account, delegate(PlayerPKGifts gifts) {
            if (null == gifts) {
                LoadError(MgrMultiLanguage.GetString("loading.gifts.error"));
            } else {
                GameConfig.giftsInfo = gifts;
                LoadPKTournament();
            }
        });
    }
    /// <summary>
    /// Last loader; its success leads to LoadFinished.
    /// </summary>
    private void LoadPKTournament() {
        progress.text = MgrMultiLanguage.GetString("loading.tour");
        MgrEOSMainnet.LoadTournament(loadingInfoConfig.account, delegate(PlayerPKTournaments tournament) {
            if (null == tournament) {
                LoadError(MgrMultiLanguage.GetString("loading.tour.error"));
            } else {
                GameConfig.tournamentInfo = tournament;
                LoadFinished();
            }
        });
    }

    /// <summary>
    /// No next loader is called after this, so the chain stops; the message stays on screen for the
    /// delay before the menu loads.
    /// </summary>
    private void LoadError(string msg) {
        progress.text = msg;
        ModUtils.DelayCall(2, delegate() {
            MgrScene.GotoScene(StyleConfig.Format("Menu"), 0.1f);
        });
    }
    private void LoadFinished() {
        progress.text = MgrMultiLanguage.GetString("loading.finished");
        MgrScene.GotoScene(StyleConfig.Format("MainGame"), 0.1f);
    }

    public override void OnUIEvent(XLAF_UIEvent e)
    {
        if (e.phase == XLAF_UIEventPhase.Click) {
            // Every click in this scene plays the sound at half volume.
            MgrAudio.PlaySound("s_click.mp3", 0.5f);
        }
    }
    /// <summary>
    /// Must run before EnterScene, because the loaders read loadingInfoConfig and progress; an obj
    /// of another type makes the cast throw.
    /// </summary>
    public override void CreateScene(object obj) {
        loadingInfoConfig = (LoadingInfoConfig)obj;
        icon = transform.GetChild("Icon");
        progress = transform.GetChild<Text>("Progress");
    }
    public override void WillEnterScene(object obj) {}
    public override void EnterScene(object obj) {
        LoadBlacklist();
    }
    public override void WillExitScene() {}
    public override void ExitScene() {}
    public override void DestroyScene() {}
    public override void OverlayBegan(string overlaySceneName) {}
    public override void OverlayEnded(string overlaySceneName) {}
    public override void UpdateLanguage() {}
    public override void AndroidGoBack() {}

    /// <summary>
    /// Adds 0.2 degrees about z per frame, so the spin speed depends on the frame rate; frames
    /// before CreateScene finds the icon are skipped.
    /// </summary>
    void Update() {
        if (null == icon)
            return;
        var angles = icon.localEulerAngles;
        angles.z += 0.2f;
        icon.localEulerAngles = angles;
    }
}
