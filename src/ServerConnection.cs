/*
 * Connects the client to a Pomelo chat server for a match and routes its messages to MainGame.
 * Init stores the MainGame reference and registers handlers for chat, user add, user leave and
 * error pushes. ConnectServerAndEnterHall enters a hall and records its user list. StartMatch,
 * UseSkill and EndTurn each wrap a JSON request in a room message. OnChat reads each incoming
 * message's "type" and hands the typed payload to a MainGame method. Init must run before any chat
 * push arrives or UseSkill and EndTurn are called, since all three dereference maingame.
 */
using UnityEngine;
using XLAF.Public;
using Newtonsoft.Json;
using System.Collections.Generic;


public class ServerConnection {

    /// <summary>
    /// Set only by Init; it is both the target of every OnChat dispatch and the source of
    /// matchedTarget for directed sends.
    /// </summary>
    private MainGame maingame;

	public void Init(MainGame maingame){
        this.maingame = maingame;
        PomeloHelper.AddChatListener("chat", OnChat, true);
        PomeloHelper.AddUserAddListener("add", OnUserAdd, true);
        PomeloHelper.AddUserLeaveListener("leave", OnUserLeave, true);
        PomeloHelper.AddErrorListener("error", OnError, true);
    }

    /// <summary>
    /// Holds the user names from the most recent hall entry; join and leave pushes change
    /// currUserCount but never this list, so the two can drift apart.
    /// </summary>
    public List<string> users = new List<string>();
    /// <summary>
    /// Seeded from users.Count on entry, then moved by one on each add or leave push, and shown in
    /// the matching tip.
    /// </summary>
    private int currUserCount;
    public void ConnectServerAndEnterHall(string hallID, System.Action<Pomelo.DotNetClient.Message> callback)
    {
        PomeloHelper.EnterChatServer(GameConfig.pkServerIp, GameConfig.pkServerPort, GameConfig.account, hallID, (msg) =>{
            // Clearing first means entering a hall again replaces the previous list instead of
            // appending duplicates to it.
            users.Clear();
            var tmp = JsonConvert.DeserializeObject<List<string>>(msg.jsonObj["users"].ToString());
            foreach (var item in tmp)
            {
                users.Add(item);
            }

            // For example, a reply listing 3 users sets the count to 3, so the next add push shows
            // 4 in the tip.
            currUserCount = users.Count;
            // The caller's callback runs only after users and currUserCount are updated, so it can
            // read them directly.
            callback(msg);
        });
    }

    public void Disconnect(){
        PomeloHelper.Disconnect();
    }

	/// <summary>
	/// Sent to the "*" target rather than a specific player, carrying the app version and the
	/// configured knight and skill info; the reply callback is empty, so any outcome reaches this
	/// class only through OnChat.
	/// </summary>
	public void StartMatch(){
        PKSendMatch msg = new PKSendMatch();
        msg.ver = Application.version;
        msg.knts = GameConfig.knightsInfo;
        msg.skills = GameConfig.skillInfo;


        PomeloHelper.SendMessageToChatServer(
            new SimpleJson.JsonObject() { ["rid"] = GameConfig.roomid,
                                          ["from"] = GameConfig.account,
                                          ["content"] = msg.ToJson(),
                                          ["target"] = "*"
                                        },
                                          (Pomelo.DotNetClient.Message msgg) => {}
        );
	}

    /// <summary>
    /// Addressed to maingame.matchedTarget, so it is only meaningful once a match target has been
    /// set; the optional callback fires on the send's reply and is separate from the skill result
    /// that OnChat later dispatches.
    /// </summary>
    public void UseSkill(KnightSkillsInfo.Skill skill, int toknt, int mage, bool isdouble, System.Action callback = null) {
        PKSendUseSkill msg = new PKSendUseSkill();
        msg.skill = skill;
        msg.isdouble = isdouble;
        msg.toknt = toknt;
        msg.mage = mage;

        PomeloHelper.SendMessageToChatServer(
            new SimpleJson.JsonObject() { ["rid"] = GameConfig.roomid,
                                          ["from"] = GameConfig.account,
                                          ["content"] = msg.ToJson(),
                                          ["target"] = maingame.matchedTarget
                                        },
                                          (Pomelo.DotNetClient.Message msgg) => {
                                              // The null check is needed because callback defaults
                                              // to null when the caller passes none.
                                              if(callback != null) {callback();}
                                          }
        );
    }

    /// <summary>
    /// Sends a PKSendEndTurn with no fields set, to the same matched target as UseSkill.
    /// </summary>
    public void EndTurn() {
        PKSendEndTurn msg = new PKSendEndTurn();

        PomeloHelper.SendMessageToChatServer(
            new SimpleJson.JsonObject() { ["rid"] = GameConfig.roomid,
                                          ["from"] = GameConfig.account,
                                          ["content"] = msg.ToJson(),
                                          ["target"] = maingame.matchedTarget
                                        },
                                          (Pomelo.DotNetClient.Message msgg) => {}
        );
    }

	/// <summary>
	/// The "msg" field holds JSON text that is parsed a second time into a JContainer, and its
	/// "type" is compared against each receive class's CODE. For example, a type equal to
	/// PKReceiveYourTurn.CODE converts the whole object to PKReceiveYourTurn and passes it to
	/// maingame.YourTurn. Types matching no case are ignored.
	/// </summary>
	void OnChat(Pomelo.DotNetClient.Message data)
	{
		Log.Debug ("OnChat=>", data.rawString);

        Newtonsoft.Json.Linq.JContainer json = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JContainer>(data.jsonObj["msg"].ToString());
        // There is no try block here, so a "type" that is not an integer string throws out of this
        // handler.
        int code = System.Convert.ToInt32(json["type"].ToString());

        switch (code) {
            case PKReceiveMatchResult.CODE:
                var matchrst = json.ToObject<PKReceiveMatchResult>();
                maingame.MatchSucceed(matchrst);
            break;

            case PKReceiveGameStart.CODE:
                var gamestart = json.ToObject<PKReceiveGameStart>();
                maingame.GameStart(gamestart);
            break;

            case PKReceiveYourTurn.CODE:
                var yourturn = json.ToObject<PKReceiveYourTurn>();
                maingame.YourTurn(yourturn);
            break;

            case PKReceiveUseSkillResult.CODE:
                var useskillrst = json.ToObject<PKReceiveUseSkillResult>();
                maingame.UseSkillResult(useskillrst);
            break;

            case PKReceiveUseSkillResultEndTurn.CODE:
                var useskillrstendturn = json.ToObject<PKReceiveUseSkillResultEndTurn>();
                maingame.UseSkillResultEndTurn(useskillrstendturn);
            break;

            // Both game-over codes call GameOver with the winner; only the boolean second argument
            // tells them apart (false here, true for PKReceiveGameOver2).
            case PKReceiveGameOver.CODE:
                var gameover = json.ToObject<PKReceiveGameOver>();
                maingame.GameOver(gameover.winner, false);
            break;

            case PKReceiveGameOver2.CODE:
                var gameover2 = json.ToObject<PKReceiveGameOver2>();
                maingame.GameOver(gameover2.winner, true);
            break;
            case PKReceiveInvalidVersion.CODE:
                var invalidversion = json.ToObject<PKReceiveInvalidVersion>();
                maingame.InvalidVersion(invalidversion);
                break;
            case PKReceiveCombatPowerNotMatch.CODE:
                var powernotmatch = json.ToObject<PKReceiveCombatPowerNotMatch>();
                maingame.CombatPowerNotMatch(powernotmatch);
                break;
            case PKReceiveOtherError.CODE:
                var othererror = json.ToObject<PKReceiveOtherError>();
                maingame.OtherError(othererror);
                break;
        }
	}

    /// <summary>
    /// The count is incremented before the popup lookup, so it still changes even if fetching the
    /// tip or sending ChangeTip throws and is caught.
    /// </summary>
    void OnUserAdd(Pomelo.DotNetClient.Message data) {
        try {
            currUserCount++;

            XComponentScript tip = MgrPopup.GetPopup(StyleConfig.Format("MaskTip"));
            // currUserCount is passed as the argument to the localized "masktip.matching" string.
            tip.script.SendMessage("ChangeTip", MgrMultiLanguage.GetString("masktip.matching", currUserCount));
        } catch (System.Exception e) {
            Log.Debug(e);
        }

        Log.Debug("OnUserAdd", data.rawString);
        
    }

    /// <summary>
    /// Mirrors OnUserAdd with a decrement; again the count changes even when updating the tip
    /// fails.
    /// </summary>
    void OnUserLeave(Pomelo.DotNetClient.Message data) {
        try {
            currUserCount--;

            XComponentScript tip = MgrPopup.GetPopup(StyleConfig.Format("MaskTip"));
            tip.script.SendMessage("ChangeTip", MgrMultiLanguage.GetString("masktip.matching", currUserCount));
        } catch (System.Exception e) {
            Log.Debug(e);
        }

        Log.Debug("OnUserLeave", data.rawString);
    }

    /// <summary>
    /// Server error pushes are only logged; no game state changes.
    /// </summary>
    void OnError(Pomelo.DotNetClient.Message data) {
        Log.Debug("OnError", data.rawString);
    }
}
