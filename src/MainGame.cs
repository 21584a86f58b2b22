/*
 * Runs a lobby screen with four tabs and a turn-based two-player battle view, driven both by UI
 * button events and by server-message handlers on the same object. The handlers that carry both
 * players' states use the isUser1 flag, recorded when a match is found, to send the local player's
 * data to userDown and the opponent's to userUp. Indexes 0, 1 and 2 of each side always mean
 * Knight, Archer and Mage. The mask object marks whose turn it is: it is active while the opponent
 * acts, and the countdown and the skill-result animation both read it. CreateScene must run before
 * any handler, because it resolves every view reference. Entering a room passes roster, ticket and
 * combat-power checks, then connects, enters the hall and starts matching.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using XLAF.Extension;
using XLAF.Public;

public class MainGame : Storyboard
{
	/// <summary>
	/// Filled in CreateScene with Tab1 to Tab4 in that order; SwitchTab treats index i as tab
	/// number i + 1.
	/// </summary>
	private List<GameObject> tabs = new List<GameObject>();
	/// <summary>
	/// One connection object for the scene's lifetime. CreateScene passes this scene to its Init,
	/// and GameOver and each error path disconnect it.
	/// </summary>
	private ServerConnection serverConnection = new ServerConnection();
	/// <summary>
	/// Angular speed used by Update for the sponsor bob. With 2, |sin(2t)| repeats every π/2 ≈ 1.57
	/// seconds.
	/// </summary>
	private float duration = 2f;
	/// <summary>
	/// Seconds left in the current turn. YourTurn sets it to 60 and CountDown lowers it by one each
	/// second.
	/// </summary>
	private int currTime = 60;
	private GameObject tabPK;
	/// <summary>
	/// Active while it is not the local player's turn. CreateScene turns it on, YourTurn toggles
	/// it, and CountDown and UseSkillResult read it.
	/// </summary>
	private GameObject mask;
	/// <summary>
	/// Parent of the five skill-icon slots that AddSkillHistory fills and ClearSkillHistory hides
	/// by child index 0 to 4.
	/// </summary>
	private GameObject skillHistory;
	private Image sponsor;
	/// <summary>
	/// Time.time taken in CreateScene, used as the phase origin of the sponsor bob in Update.
	/// </summary>
	private float startTime;
	private Text timeTxt;
	/// <summary>
	/// Set from the match result. When true, the server's user1 array and users[0] belong to the
	/// local player (userDown); otherwise user2 and users[1] do.
	/// </summary>
	private bool isUser1;
	/// <summary>
	/// Set once a skill request is sent in KnightClick and cleared only in UseSkillResult, so
	/// knight clicks in between do nothing.
	/// </summary>
	private bool ignoreKnightClick;
	public string matchedTarget = "";
	/// <summary>
	/// userUp always shows the opponent and userDown the local player, whichever server slot each
	/// holds.
	/// </summary>
	private UserUpView userUp;
	private UserDownView userDown;

	/// <summary>
	/// Changes the MaskTip text to the matched message. After half a second it hides that popup,
	/// fills both sides' accounts and stats, and plays the intro slide.
	/// </summary>
	public void MatchSucceed(PKReceiveMatchResult result)
	{
		this.isUser1 = result.IsMeUser1();
		this.matchedTarget = result.target;
		MgrPopup.GetPopup(StyleConfig.Format("MaskTip")).script.SendMessage("ChangeTip", MgrMultiLanguage.GetString("masktip.matched"));

		ModUtils.DelayCall(0.5f, () =>
		{
			MgrPopup.Hide(StyleConfig.Format("MaskTip"), 0.1f);
			// Example: with isUser1 true, users[0] and user1[0..2] go to userDown and users[1] and
			// user2[0..2] go to userUp. The else branch swaps both pairs.
			if (this.isUser1)
			{
				this.userDown.SetAccount(result.users[0]);
				this.userDown.InitKnightHADL(KnightsInfo.KnightType.Knight, result.user1[0].hp, result.user1[0].attack, result.user1[0].defense, result.user1[0].luck);
				this.userDown.InitKnightHADL(KnightsInfo.KnightType.Archer, result.user1[1].hp, result.user1[1].attack, result.user1[1].defense, result.user1[1].luck);
				this.userDown.InitKnightHADL(KnightsInfo.KnightType.Mage, result.user1[2].hp, result.user1[2].attack, result.user1[2].defense, result.user1[2].luck);
				this.userUp.SetAccount(result.users[1]);
				this.userUp.InitKnightHADL(KnightsInfo.KnightType.Knight, result.user2[0].hp, result.user2[0].attack, result.user2[0].defense, result.user2[0].luck);
				this.userUp.InitKnightHADL(KnightsInfo.KnightType.Archer, result.user2[1].hp, result.user2[1].attack, result.user2[1].defense, result.user2[1].luck);
				this.userUp.InitKnightHADL(KnightsInfo.KnightType.Mage, result.user2[2].hp, result.user2[2].attack, result.user2[2].defense, result.user2[2].luck);
			}
			else
			{
				this.userDown.SetAccount(result.users[1]);
				this.userDown.InitKnightHADL(KnightsInfo.KnightType.Knight, result.user2[0].hp, result.user2[0].attack, result.user2[0].defense, result.user2[0].luck);
				this.userDown.InitKnightHADL(KnightsInfo.KnightType.Archer, result.user2[1].hp, result.user2[1].attack, result.user2[1].defense, result.user2[1].luck);
				this.userDown.InitKnightHADL(KnightsInfo.KnightType.Mage, result.user2[2].hp, result.user2[2].attack, result.user2[2].defense, result.user2[2].luck);
				this.userUp.SetAccount(result.users[0]);
				this.userUp.InitKnightHADL(KnightsInfo.KnightType.Knight, result.user1[0].hp, result.user1[0].attack, result.user1[0].defense, result.user1[0].luck);
				this.userUp.InitKnightHADL(KnightsInfo.KnightType.Archer, result.user1[1].hp, result.user1[1].attack, result.user1[1].defense, result.user1[1].luck);
				this.userUp.InitKnightHADL(KnightsInfo.KnightType.Mage, result.user1[2].hp, result.user1[2].attack, result.user1[2].defense, result.user1[2].luck);
			}
			// ShowStartPKAnim makes tabPK visible. A null callback means nothing runs when the
			// slide ends.
			this.ShowStartPKAnim(null);
		});
	}

	/// <summary>
	/// After a fixed 4-second delay, shows a talent mark on each of the six knights whose buff-mark
	/// list holds the code checked for its slot. It then reloads all six stat sets with the same
	/// side mapping as MatchSucceed.
	/// </summary>
	public void GameStart(PKReceiveGameStart result)
	{
		ModUtils.DelayCall(4f, () =>
		{
			if (this.isUser1)
			{
				// The code checked depends only on the slot: 18 for index 0, 28 for index 1 and 38
				// for index 2. Both players use the same triple; only the view they land on
				// changes with isUser1.
				if (result.user1[0].buffnuff.GetAllBuffMark().Contains(18))
				{
					this.userDown.ShowTalentMark(KnightsInfo.KnightType.Knight, result.user1[0].buffnuff);
				}
				if (result.user1[1].buffnuff.GetAllBuffMark().Contains(28))
				{
					this.userDown.ShowTalentMark(KnightsInfo.KnightType.Archer, result.user1[1].buffnuff);
				}
				if (result.user1[2].buffnuff.GetAllBuffMark().Contains(38))
				{
					this.userDown.ShowTalentMark(KnightsInfo.KnightType.Mage, result.user1[2].buffnuff);
				}
				if (result.user2[0].buffnuff.GetAllBuffMark().Contains(18))
				{
					this.userUp.ShowTalentMark(KnightsInfo.KnightType.Knight, result.user2[0].buffnuff);
				}
				if (result.user2[1].buffnuff.GetAllBuffMark().Contains(28))
				{
					this.userUp.ShowTalentMark(KnightsInfo.KnightType.Archer, result.user2[1].buffnuff);
				}
				if (result.user2[2].buffnuff.GetAllBuffMark().Contains(38))
				{
					this.userUp.ShowTalentMark(KnightsInfo.KnightType.Mage, result.user2[2].buffnuff);
				}
			}
			else
			{
				if (result.user1[0].buffnuff.GetAllBuffMark().Contains(18))
				{
					this.userUp.ShowTalentMark(KnightsInfo.KnightType.Knight, result.user1[0].buffnuff);
				}
				if (result.user1[1].buffnuff.GetAllBuffMark().Contains(28))
				{
					this.userUp.ShowTalentMark(KnightsInfo.KnightType.Archer, result.user1[1].buffnuff);
				}
				if (result.user1[2].buffnuff.GetAllBuffMark().Contains(38))
				{
					this.userUp.ShowTalentMark(KnightsInfo.KnightType.Mage, result.user1[2].buffnuff);
				}
				if (result.user2[0].buffnuff.GetAllBuffMark().Contains(18))
				{
					this.userDown.ShowTalentMark(KnightsInfo.KnightType.Knight, result.user2[0].buffnuff);
				}
				if (result.user2[1].buffnuff.GetAllBuffMark().Contains(28))
				{
					this.userDown.ShowTalentMark(KnightsInfo.KnightType.Archer, result.user2[1].buffnuff);
				}
				if (result.user2[2].buffnuff.GetAllBuffMark().Contains(38))
				{
					this.userDown.ShowTalentMark(KnightsInfo.KnightType.Mage, result.user2[2].buffnuff);
				}
			}
			// Stats are applied after the talent marks. The return ends the isUser1 case, so the
			// lines below are the swapped mapping for user2.
			if (this.isUser1)
			{
				this.userDown.InitKnightHADL(KnightsInfo.KnightType.Knight, result.user1[0].hp, result.user1[0].attack, result.user1[0].defense, result.user1[0].luck);
				this.userDown.InitKnightHADL(KnightsInfo.KnightType.Archer, result.user1[1].hp, result.user1[1].attack, result.user1[1].defense, result.user1[1].luck);
				this.userDown.InitKnightHADL(KnightsInfo.KnightType.Mage, result.user1[2].hp, result.user1[2].attack, result.user1[2].defense, result.user1[2].luck);
				this.userUp.InitKnightHADL(KnightsInfo.KnightType.Knight, result.user2[0].hp, result.user2[0].attack, result.user2[0].defense, result.user2[0].luck);
				this.userUp.InitKnightHADL(KnightsInfo.KnightType.Archer, result.user2[1].hp, result.user2[1].attack, result.user2[1].defense, result.user2[1].luck);
				this.userUp.InitKnightHADL(KnightsInfo.KnightType.Mage, result.user2[2].hp, result.user2[2].attack, result.user2[2].defense, result.user2[2].luck);
				return;
			}
			this.userDown.InitKnightHADL(KnightsInfo.KnightType.Knight, result.user2[0].hp, result.user2[0].attack, result.user2[0].defense, result.user2[0].luck);
			this.userDown.InitKnightHADL(KnightsInfo.KnightType.Archer, result.user2[1].hp, result.user2[1].attack, result.user2[1].defense, result.user2[1].luck);
			this.userDown.InitKnightHADL(KnightsInfo.KnightType.Mage, result.user2[2].hp, result.user2[2].attack, result.user2[2].defense, result.user2[2].luck);
			this.userUp.InitKnightHADL(KnightsInfo.KnightType.Knight, result.user1[0].hp, result.user1[0].attack, result.user1[0].defense, result.user1[0].luck);
			this.userUp.InitKnightHADL(KnightsInfo.KnightType.Archer, result.user1[1].hp, result.user1[1].attack, result.user1[1].defense, result.user1[1].luck);
			this.userUp.InitKnightHADL(KnightsInfo.KnightType.Mage, result.user1[2].hp, result.user1[2].attack, result.user1[2].defense, result.user1[2].luck);
		});
	}

	/// <summary>
	/// Starts a turn for either player. The local player gets sound, mage value and skill hand only
	/// when turnuser equals the local account, and the 60-second countdown restarts for both
	/// players.
	/// </summary>
	public void YourTurn(PKReceiveYourTurn result)
	{
		// A string comparison with GameConfig.account. On the local player's turn the mask is
		// hidden; otherwise it covers the battle view.
		this.mask.SetActive(!result.turnuser.Equals(GameConfig.account));
		this.ClearSkillHistory();
		if (result.turnuser.Equals(GameConfig.account))
		{
			MgrAudio.PlaySound("s_yourturn.mp3", 0.5f);
			this.userDown.SetMage(result.mage);
			this.userDown.SetSkills(result.skills);
		}
		// The parameterless CancelInvoke stops every pending Invoke on this component, including
		// an earlier CountDown. This keeps two timers from running at once.
		base.CancelInvoke();
		this.currTime = 60;
		this.timeTxt.text = this.currTime.ToString();
		// CountDown first runs one second from now and then every second. From 60 it reaches 8
		// after 52 calls (warning sound) and 0 after 60 calls.
		base.InvokeRepeating("CountDown", 1f, 1f);
	}

	/// <summary>
	/// Handles the result of a skill used by either player. It frees knight clicks, updates the
	/// local hand when the skill was local, plays sounds, records the icon, and refreshes buff
	/// marks and stats on both sides.
	/// </summary>
	public void UseSkillResult(PKReceiveUseSkillResult result)
	{
		this.ignoreKnightClick = false;
		Log.Debug("技能使用结果");
		if (result.IsMeUsedSkill(this.isUser1))
		{
			Log.Debug("是我使用的技能");
			// isdouble becomes true only when the local player uses code 37 and false after any
			// other local skill; KnightClick passes it to UseSkill. Opponent skills leave it
			// unchanged.
			if (result.skill.code == 37)
			{
				this.userDown.isdouble = true;
			}
			else
			{
				this.userDown.isdouble = false;
			}
			this.userDown.SetMage(result.mage);
			this.userDown.RemoveSkill(result.skill.code);
		}
		else
		{
			Log.Debug("不是我使用的技能");
		}
		// Each code here also appears in KnightClick's own-side group, which also holds 33.
		switch (result.skill.code)
		{
			case 15:
			case 16:
			case 23:
			case 24:
			case 32:
			case 35:
			case 36:
			case 37:
				MgrAudio.PlaySound("s_buff.mp3", 0.5f);
				break;
		}
		// Appends to the first free of five history slots; YourTurn empties the slots at the start
		// of each turn.
		AddSkillHistory(result.skill);
		if (this.isUser1)
		{
			this.userDown.UpdateBuffNuffMark(KnightsInfo.KnightType.Knight, result.user1[0].buffnuff);
			this.userDown.UpdateBuffNuffMark(KnightsInfo.KnightType.Archer, result.user1[1].buffnuff);
			this.userDown.UpdateBuffNuffMark(KnightsInfo.KnightType.Mage, result.user1[2].buffnuff);
			this.userUp.UpdateBuffNuffMark(KnightsInfo.KnightType.Knight, result.user2[0].buffnuff);
			this.userUp.UpdateBuffNuffMark(KnightsInfo.KnightType.Archer, result.user2[1].buffnuff);
			this.userUp.UpdateBuffNuffMark(KnightsInfo.KnightType.Mage, result.user2[2].buffnuff);
		}
		else
		{
			this.userUp.UpdateBuffNuffMark(KnightsInfo.KnightType.Knight, result.user1[0].buffnuff);
			this.userUp.UpdateBuffNuffMark(KnightsInfo.KnightType.Archer, result.user1[1].buffnuff);
			this.userUp.UpdateBuffNuffMark(KnightsInfo.KnightType.Mage, result.user1[2].buffnuff);
			this.userDown.UpdateBuffNuffMark(KnightsInfo.KnightType.Knight, result.user2[0].buffnuff);
			this.userDown.UpdateBuffNuffMark(KnightsInfo.KnightType.Archer, result.user2[1].buffnuff);
			this.userDown.UpdateBuffNuffMark(KnightsInfo.KnightType.Mage, result.user2[2].buffnuff);
		}
		// Taken from the mask's state when the result arrives, so it is true only on the local
		// player's turn. It goes to every SetKnightHADL call, together with true for userDown rows
		// and false for userUp rows.
		bool act = !this.mask.activeSelf;
		if (this.isUser1)
		{
			// Each row gets its side's new stats plus the shared skill code, toknt and miss
			// values, so all six knights see the same skill context.
			this.userDown.SetKnightHADL(KnightsInfo.KnightType.Knight, result.user1[0].hp, result.user1[0].attack, result.user1[0].defense, result.user1[0].luck, this.isUser1, act, true, result.skill.code, result.toknt, result.miss);
			this.userDown.SetKnightHADL(KnightsInfo.KnightType.Archer, result.user1[1].hp, result.user1[1].attack, result.user1[1].defense, result.user1[1].luck, this.isUser1, act, true, result.skill.code, result.toknt, result.miss);
			this.userDown.SetKnightHADL(KnightsInfo.KnightType.Mage, result.user1[2].hp, result.user1[2].attack, result.user1[2].defense, result.user1[2].luck, this.isUser1, act, true, result.skill.code, result.toknt, result.miss);
			this.userUp.SetKnightHADL(KnightsInfo.KnightType.Knight, result.user2[0].hp, result.user2[0].attack, result.user2[0].defense, result.user2[0].luck, this.isUser1, act, false, result.skill.code, result.toknt, result.miss);
			this.userUp.SetKnightHADL(KnightsInfo.KnightType.Archer, result.user2[1].hp, result.user2[1].attack, result.user2[1].defense, result.user2[1].luck, this.isUser1, act, false, result.skill.code, result.toknt, result.miss);
			this.userUp.SetKnightHADL(KnightsInfo.KnightType.Mage, result.user2[2].hp, result.user2[2].attack, result.user2[2].defense, result.user2[2].luck, this.isUser1, act, false, result.skill.code, result.toknt, result.miss);
			return;
		}
		this.userDown.SetKnightHADL(KnightsInfo.KnightType.Knight, result.user2[0].hp, result.user2[0].attack, result.user2[0].defense, result.user2[0].luck, this.isUser1, act, true, result.skill.code, result.toknt, result.miss);
		this.userDown.SetKnightHADL(KnightsInfo.KnightType.Archer, result.user2[1].hp, result.user2[1].attack, result.user2[1].defense, result.user2[1].luck, this.isUser1, act, true, result.skill.code, result.toknt, result.miss);
		this.userDown.SetKnightHADL(KnightsInfo.KnightType.Mage, result.user2[2].hp, result.user2[2].attack, result.user2[2].defense, result.user2[2].luck, this.isUser1, act, true, result.skill.code, result.toknt, result.miss);
		this.userUp.SetKnightHADL(KnightsInfo.KnightType.Knight, result.user1[0].hp, result.user1[0].attack, result.user1[0].defense, result.user1[0].luck, this.isUser1, act, false, result.skill.code, result.toknt, result.miss);
		this.userUp.SetKnightHADL(KnightsInfo.KnightType.Archer, result.user1[1].hp, result.user1[1].attack, result.user1[1].defense, result.user1[1].luck, this.isUser1, act, false, result.skill.code, result.toknt, result.miss);
		this.userUp.SetKnightHADL(KnightsInfo.KnightType.Mage, result.user1[2].hp, result.user1[2].attack, result.user1[2].defense, result.user1[2].luck, this.isUser1, act, false, result.skill.code, result.toknt, result.miss);
	}

	/// <summary>
	/// Applies end-of-turn state with the same side mapping as UseSkillResult. It passes only hp,
	/// attack, defense and luck to SetKnightHADLEndTurn, with no skill code or turn flags.
	/// </summary>
	public void UseSkillResultEndTurn(PKReceiveUseSkillResultEndTurn result)
	{
		if (this.isUser1)
		{
			this.userDown.UpdateBuffNuffMark(KnightsInfo.KnightType.Knight, result.user1[0].buffnuff);
			this.userDown.UpdateBuffNuffMark(KnightsInfo.KnightType.Archer, result.user1[1].buffnuff);
			this.userDown.UpdateBuffNuffMark(KnightsInfo.KnightType.Mage, result.user1[2].buffnuff);
			this.userUp.UpdateBuffNuffMark(KnightsInfo.KnightType.Knight, result.user2[0].buffnuff);
			this.userUp.UpdateBuffNuffMark(KnightsInfo.KnightType.Archer, result.user2[1].buffnuff);
			this.userUp.UpdateBuffNuffMark(KnightsInfo.KnightType.Mage, result.user2[2].buffnuff);
		}
		else
		{
			this.userUp.UpdateBuffNuffMark(KnightsInfo.KnightType.Knight, result.user1[0].buffnuff);
			this.userUp.UpdateBuffNuffMark(KnightsInfo.KnightType.Archer, result.user1[1].buffnuff);
			this.userUp.UpdateBuffNuffMark(KnightsInfo.KnightType.Mage, result.user1[2].buffnuff);
			this.userDown.UpdateBuffNuffMark(KnightsInfo.KnightType.Knight, result.user2[0].buffnuff);
			this.userDown.UpdateBuffNuffMark(KnightsInfo.KnightType.Archer, result.user2[1].buffnuff);
			this.userDown.UpdateBuffNuffMark(KnightsInfo.KnightType.Mage, result.user2[2].buffnuff);
		}
		if (this.isUser1)
		{
			this.userDown.SetKnightHADLEndTurn(KnightsInfo.KnightType.Knight, result.user1[0].hp, result.user1[0].attack, result.user1[0].defense, result.user1[0].luck);
			this.userDown.SetKnightHADLEndTurn(KnightsInfo.KnightType.Archer, result.user1[1].hp, result.user1[1].attack, result.user1[1].defense, result.user1[1].luck);
			this.userDown.SetKnightHADLEndTurn(KnightsInfo.KnightType.Mage, result.user1[2].hp, result.user1[2].attack, result.user1[2].defense, result.user1[2].luck);
			this.userUp.SetKnightHADLEndTurn(KnightsInfo.KnightType.Knight, result.user2[0].hp, result.user2[0].attack, result.user2[0].defense, result.user2[0].luck);
			this.userUp.SetKnightHADLEndTurn(KnightsInfo.KnightType.Archer, result.user2[1].hp, result.user2[1].attack, result.user2[1].defense, result.user2[1].luck);
			this.userUp.SetKnightHADLEndTurn(KnightsInfo.KnightType.Mage, result.user2[2].hp, result.user2[2].attack, result.user2[2].defense, result.user2[2].luck);
			return;
		}
		this.userDown.SetKnightHADLEndTurn(KnightsInfo.KnightType.Knight, result.user2[0].hp, result.user2[0].attack, result.user2[0].defense, result.user2[0].luck);
		this.userDown.SetKnightHADLEndTurn(KnightsInfo.KnightType.Archer, result.user2[1].hp, result.user2[1].attack, result.user2[1].defense, result.user2[1].luck);
		this.userDown.SetKnightHADLEndTurn(KnightsInfo.KnightType.Mage, result.user2[2].hp, result.user2[2].attack, result.user2[2].defense, result.user2[2].luck);
		this.userUp.SetKnightHADLEndTurn(KnightsInfo.KnightType.Knight, result.user1[0].hp, result.user1[0].attack, result.user1[0].defense, result.user1[0].luck);
		this.userUp.SetKnightHADLEndTurn(KnightsInfo.KnightType.Archer, result.user1[1].hp, result.user1[1].attack, result.user1[1].defense, result.user1[1].luck);
		this.userUp.SetKnightHADLEndTurn(KnightsInfo.KnightType.Mage, result.user1[2].hp, result.user1[2].attack, result.user1[2].defense, result.user1[2].luck);
	}

	/// <summary>
	/// Stops the countdown, disconnects, and shows a confirm popup. Its text depends on two inputs,
	/// and pressing it reloads the LoadingInfo scene and hides the battle tab.
	/// </summary>
	public void GameOver(string winner, bool isAnyoneOffline)
	{
		base.CancelInvoke();
		this.serverConnection.Disconnect();
		string title = "";
		string content = "";
		// Four outcomes. An offline win shows leave.content1 and an offline loss shows
		// leave.content2, both under the same leave title. Otherwise the win or lose title and
		// content pair is used.
		if (isAnyoneOffline)
		{
			if (winner.Equals(GameConfig.account))
			{
				title = MgrMultiLanguage.GetString("game.over.leave.title");
				content = MgrMultiLanguage.GetString("game.over.leave.content1");
			}
			else
			{
				title = MgrMultiLanguage.GetString("game.over.leave.title");
				content = MgrMultiLanguage.GetString("game.over.leave.content2");
			}
		}
		else
		{
			if (winner.Equals(GameConfig.account))
			{
				title = MgrMultiLanguage.GetString("game.over.win.title");
				content = MgrMultiLanguage.GetString("game.over.win.content");
			}
			else
			{
				title = MgrMultiLanguage.GetString("game.over.lose.title");
				content = MgrMultiLanguage.GetString("game.over.lose.content");
			}
		}
		ConfirmConfig config = new ConfirmConfig(title, content);
		config.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
		// The callback ignores the button index i, so any button on the popup leads to the same
		// scene change.
		config.SetCallback(delegate (int i)
		{
			MgrScene.GotoScene(StyleConfig.Format("LoadingInfo"), new LoadingInfo.LoadingInfoConfig(GameConfig.account, 0), SceneAnimation.none);
			this.tabPK.SetActive(false);
		});
		MgrPopup.Show(StyleConfig.Format("Confirm"), config, 0.1f);
	}

	/// <summary>
	/// Same shape as GameOver's popup, except that the countdown is not cancelled and the callback
	/// also hides the MaskTip popup before changing scene.
	/// </summary>
	public void InvalidVersion(PKReceiveInvalidVersion result)
	{
		this.serverConnection.Disconnect();
		ConfirmConfig config = new ConfirmConfig(MgrMultiLanguage.GetString("game.invalid.title"), MgrMultiLanguage.GetString("game.invalid.content"));
		config.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
		config.SetCallback(delegate (int i)
		{
			MgrPopup.Hide(StyleConfig.Format("MaskTip"), 0.1f);
			MgrScene.GotoScene(StyleConfig.Format("LoadingInfo"), new LoadingInfo.LoadingInfoConfig(GameConfig.account, 0), SceneAnimation.none);
			this.tabPK.SetActive(false);
		});
		MgrPopup.Show(StyleConfig.Format("Confirm"), config, 0.1f);
	}

	/// <summary>
	/// Same flow as InvalidVersion, using the pknotmatch strings that EnterFieldOfHonor also shows
	/// when the local combat-power check fails.
	/// </summary>
	public void CombatPowerNotMatch(PKReceiveCombatPowerNotMatch result)
	{
		this.serverConnection.Disconnect();
		ConfirmConfig config = new ConfirmConfig(MgrMultiLanguage.GetString("game.pknotmatch.title"), MgrMultiLanguage.GetString("game.pknotmatch.content"));
		config.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
		config.SetCallback(delegate (int i)
		{
			MgrPopup.Hide(StyleConfig.Format("MaskTip"), 0.1f);
			MgrScene.GotoScene(StyleConfig.Format("LoadingInfo"), new LoadingInfo.LoadingInfoConfig(GameConfig.account, 0), SceneAnimation.none);
			this.tabPK.SetActive(false);
		});
		MgrPopup.Show(StyleConfig.Format("Confirm"), config, 0.1f);
	}

	/// <summary>
	/// The title is the literal "error" and the body is the server's msg shown as is, with no
	/// localization lookup.
	/// </summary>
	public void OtherError(PKReceiveOtherError result)
	{
		this.serverConnection.Disconnect();
		ConfirmConfig config = new ConfirmConfig("error", result.msg);
		config.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
		config.SetCallback(delegate (int i)
		{
			MgrPopup.Hide(StyleConfig.Format("MaskTip"), 0.1f);
			MgrScene.GotoScene(StyleConfig.Format("LoadingInfo"), new LoadingInfo.LoadingInfoConfig(GameConfig.account, 0), SceneAnimation.none);
			this.tabPK.SetActive(false);
		});
		MgrPopup.Show(StyleConfig.Format("Confirm"), config, 0.1f);
	}

	/// <summary>
	/// Linear scan that returns the level of the first skill with a matching code. level stays 0
	/// and the result is false when no skill matches, including for an empty list.
	/// </summary>
	private bool HasSkill(List<KnightSkillsInfo.Skill> skills, int skillCode, out int level)
	{
		level = 0;
		foreach (KnightSkillsInfo.Skill skill in skills)
		{
			if (skill.code == skillCode)
			{
				level = skill.level;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// tab is 1-based: 1 shows only Tab1, and 0 or anything above the list's count hides every tab.
	/// The buy-tickets button is visible only on tab 2.
	/// </summary>
	private void SwitchTab(int tab)
	{
		for (int i = 0; i < this.tabs.Count; i++)
		{
			this.tabs[i].SetActive(tab == i + 1);
		}
		base.transform.GetChild("TabTop/BtnBuyTickets").gameObject.SetActive(tab == 2);
	}

	/// <summary>
	/// Requires exactly three knights and at least five skills in each of the knight, archer and
	/// mage lists.
	/// </summary>
	private bool CheckEnterFieldOfHonor()
	{
		return GameConfig.knightsInfo.Count == 3 && GameConfig.skillInfo.knight_skill.Count >= 5 && GameConfig.skillInfo.archer_skill.Count >= 5 && GameConfig.skillInfo.mage_skill.Count >= 5;
	}

	/// <summary>
	/// Passes if stat equals 10 + foh (room 3 needs stat 13), or a ticket for that room remains, or
	/// the room is 6. UpdateTickets marks rooms 1 to 5 with "*" on the same stat condition.
	/// </summary>
	private bool CheckTicket(int foh)
	{
		return GameConfig.statusInfo.stat == 10 + foh || GameConfig.ticketsInfo.GetTickets(foh) > 0 || foh == 6;
	}

	/// <summary>
	/// Checks run in a fixed order: roster, then ticket, then combat power. Each failure shows a
	/// confirm popup with an empty callback and returns before any connection is made.
	/// </summary>
	private void EnterFieldOfHonor(int foh)
	{
		if (!this.CheckEnterFieldOfHonor())
		{
			ConfirmConfig config = new ConfirmConfig(MgrMultiLanguage.GetString("nomal.tips"), MgrMultiLanguage.GetString("game.pk.invalid"));
			config.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
			config.SetCallback(delegate (int i)
			{
			});
			MgrPopup.Show(StyleConfig.Format("Confirm"), config, 0.1f);
			return;
		}
		if (!this.CheckTicket(foh))
		{
			ConfirmConfig config = new ConfirmConfig(MgrMultiLanguage.GetString("nomal.tips"), MgrMultiLanguage.GetString("game.pk.invalidtk"));
			config.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
			config.SetCallback(delegate (int i)
			{
			});
			MgrPopup.Show(StyleConfig.Format("Confirm"), config, 0.1f);
			return;
		}
		// roomid is written before the combat-power check, so it changes even when that check
		// fails and no connection follows.
		GameConfig.roomid = foh.ToString();
		if (this.CheckCombatPower(foh.ToString()))
		{
			MgrPopup.Show(StyleConfig.Format("MaskTip"), MgrMultiLanguage.GetString("masktip.connecting"), 0.1f);
			// A reply carrying an "error" key hides the MaskTip popup, closes the connection and
			// shows a failure popup. Matching starts only after the hall has been entered.
			this.serverConnection.ConnectServerAndEnterHall(foh.ToString(), delegate (Pomelo.DotNetClient.Message data)
			{
				if (data.jsonObj.ContainsKey("error"))
				{
					MgrPopup.Hide(StyleConfig.Format("MaskTip"), 0.1f);
					this.serverConnection.Disconnect();
					ConfirmConfig c = new ConfirmConfig(MgrMultiLanguage.GetString("nomal.tips"), MgrMultiLanguage.GetString("game.pk.connect.failed"));
					c.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
					c.SetCallback(delegate (int i)
					{
					});
					MgrPopup.Show(StyleConfig.Format("Confirm"), c, 0.1f);
					return;
				}
				// The matching tip is formatted with the count of serverConnection.users when the
				// hall reply arrives.
				MgrPopup.GetPopup(StyleConfig.Format("MaskTip")).script.SendMessage("ChangeTip", MgrMultiLanguage.GetString("masktip.matching", this.serverConnection.users.Count));
				this.serverConnection.StartMatch();
			});
			return;
		}
		ConfirmConfig config2 = new ConfirmConfig(MgrMultiLanguage.GetString("game.pknotmatch.title"), MgrMultiLanguage.GetString("game.pknotmatch.content"));
		config2.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
		config2.SetCallback(delegate (int i)
		{
		});
		MgrPopup.Show(StyleConfig.Format("Confirm"), config2, 0.1f);
	}

	/// <summary>
	/// Recomputes and stores each knight's combatPower and the total in GameConfig.combatPower,
	/// then checks the total against the room's band. The update happens whatever the room.
	/// </summary>
	private bool CheckCombatPower(string foh)
	{
		int total = 0;
		foreach (KnightsInfo knight in GameConfig.knightsInfo)
		{
			knight.combatPower = knight.CalculateCombatPower();
			total += knight.combatPower;
		}
		GameConfig.combatPower = total;
		// Bands: "1" 0–20000, "2" 20001–40000, "3" 40001–60000, "4" 60001 and up; "5" and "6"
		// accept any total. A total of 40000 fits "2" but not "3", and any other string returns
		// false.
		switch (foh)
		{
			case "1":
				return 0 <= total && total <= 20000;
			case "2":
				return 20001 <= total && total <= 40000;
			case "3":
				return 40001 <= total && total <= 60000;
			case "4":
				return 60001 <= total;
			case "5":
				return true;
			case "6":
				return true;
		}
		return false;
	}

	/// <summary>
	/// Banner intro. useru starts one screen width to the left and userd one to the right; both
	/// ease to 0 in 1.1 s and then on off the opposite side in another 1.1 s. The sound plays at
	/// 0.5 s.
	/// </summary>
	private void ShowStartPKAnim(Action callback = null)
	{
		Transform anim = this.tabPK.GetChild("Anim");
		GameObject useru = anim.GetChild("useru").gameObject;
		GameObject userd = anim.GetChild("userd").gameObject;
		anim.gameObject.SetActive(true);
		this.tabPK.SetActive(true);
		float halfTime = 1.1f;
		float screenWidth = Screen.width;
		useru.transform.SetX(-screenWidth, true);
		userd.transform.SetX(screenWidth, true);
		ModUtils.DelayCall(0.5f, () =>
		{
			MgrAudio.PlaySound("s_start_king.mp3", 0.5f);
		});
		iTween.MoveTo(useru, new iTweenHashBuilder().SetX(0f).SetTime(halfTime).SetDelay(0f).SetIsLocal(true).SetEaseType(iTween.EaseType.easeInCirc).SetOnComplete(() =>
		{
			iTween.MoveTo(useru, new iTweenHashBuilder().SetX(screenWidth).SetTime(halfTime).SetDelay(0f).SetIsLocal(true).SetEaseType(iTween.EaseType.easeInCirc).Build());
		}).Build());
		iTween.MoveTo(userd, new iTweenHashBuilder().SetX(0f).SetTime(halfTime).SetDelay(0f).SetIsLocal(true).SetEaseType(iTween.EaseType.easeInCirc).SetOnComplete(() =>
		{
			// Only userd's second move hides the animation root and runs the callback, about 2.2
			// seconds after the start.
			iTween.MoveTo(userd, new iTweenHashBuilder().SetX(-screenWidth).SetTime(halfTime).SetDelay(0f).SetIsLocal(true).SetEaseType(iTween.EaseType.easeInCirc).SetOnComplete(() =>
			{
				anim.gameObject.SetActive(false);
				if (callback != null)
				{
					callback();
				}
			}).Build());
		}).Build());
	}

	/// <summary>
	/// Turns a knight click into a skill request. isDown tells whether the clicked knight is on the
	/// local (userDown) side. Nothing is sent while a request is pending or when no skill is
	/// selected.
	/// </summary>
	public void KnightClick(bool isDown, int knight)
	{
		if (this.ignoreKnightClick)
		{
			return;
		}
		KnightSkillsInfo.Skill selectedSkill = this.userDown.GetSelectedSkill();
		if (selectedSkill == null)
		{
			return;
		}
		// The tens digit of opr is the server user number that owns the target, and the units
		// digit is the knight index. As user1, code 11 on upper knight 2 gives 22; as user2, code
		// 15 on own knight 2 also gives 22.
		int opr = 0;
		switch (selectedSkill.code)
		{
			case 11:
			case 12:
			case 13:
			case 14:
			case 17:
			case 21:
			case 22:
			case 25:
			case 26:
			case 27:
			case 31:
			case 34:
				// This group targets only the opponent; clicks on the local side are ignored.
				if (isDown)
				{
					return;
				}
				if (this.isUser1)
				{
					opr = 20 + knight;
				}
				else
				{
					opr = 10 + knight;
				}
				break;
			case 15:
			case 16:
			case 23:
			case 24:
			case 32:
			case 33:
			case 35:
			case 36:
			case 37:
				// This group targets only the local side; clicks on opponent knights are ignored.
				if (!isDown)
				{
					return;
				}
				if (this.isUser1)
				{
					opr = 10 + knight;
				}
				else
				{
					opr = 20 + knight;
				}
				break;
			// These codes and every unlisted code, 38 included, return without sending anything
			// and without setting ignoreKnightClick.
			case 18:
			case 19:
			case 20:
			case 28:
			case 29:
			case 30:
				return;
			default:
				return;
		}
		this.ignoreKnightClick = true;
		// The selected skill goes as a copy, with the current mage power and isdouble flag; the
		// completion callback does nothing.
		this.serverConnection.UseSkill(selectedSkill.GetCopy(), opr, this.userDown.GetMagPower(), this.userDown.isdouble, delegate
		{
		});
	}

	/// <summary>
	/// Acts only in the Began phase and dispatches on the target's name. The click sound at the end
	/// plays for every Began event, including names no branch matches.
	/// </summary>
	public override void OnUIEvent(XLAF_UIEvent e)
	{
		if (e.phase == XLAF_UIEventPhase.Began)
		{
			if (e.target.name == "BtnRefresh")
			{
				MgrScene.GotoScene(StyleConfig.Format("LoadingInfo"), new LoadingInfo.LoadingInfoConfig(GameConfig.account, 0), SceneAnimation.none);
			}
			else if (e.target.name == "BtnGetGift")
			{
				// A failed GetGift shows nothing. On success a mask is shown, and after 5 seconds
				// tickets and then status are reloaded before the labels refresh and the success
				// popup appears.
				GameConfig.mgrPockets.GetGift(delegate (PocketBaseData res)
				{
					Log.Debug("GetGift=>res=>", res.isSucceed, res.rawData);
					if (res.isSucceed)
					{
						GameConfig.mgrPockets.ShowMask();
						ModUtils.DelayCall(5f, delegate
						{
							MgrEOSMainnet.LoadTicketsInfo(GameConfig.account, delegate(PlayerPKTickets _res)
							{
								GameConfig.mgrPockets.HideMask();
								// A null ticket reply, or one IsSame reports as equal to the
								// cached tickets, is shown as an unknown error, and the status is
								// not loaded.
								if(_res == null || _res.IsSame(GameConfig.ticketsInfo))
								{
									ConfirmConfig _config = new ConfirmConfig(MgrMultiLanguage.GetString("nomal.error"), MgrMultiLanguage.GetString("nomal.unknownerror"));
									_config.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
									_config.SetCallback(delegate (int i)
									{
									});
									MgrPopup.Show(StyleConfig.Format("Confirm"), _config, 0.1f);
									return;
								}
								// Tickets are stored before the status request, so if that request
								// fails the cache is updated but UpdateTickets never runs.
								GameConfig.ticketsInfo = _res;
								MgrEOSMainnet.LoadStatusInfo(GameConfig.account, delegate(PlayerPKStatus __res)
								{
									// The wallet mask was already hidden before the ticket
									// check, so a null status only shows the error.
									if(__res == null)
									{
										ConfirmConfig _config = new ConfirmConfig(MgrMultiLanguage.GetString("nomal.error"), MgrMultiLanguage.GetString("nomal.unknownerror"));
										_config.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
										_config.SetCallback(delegate (int i)
										{
										});
										MgrPopup.Show(StyleConfig.Format("Confirm"), _config, 0.1f);
										return;
									}
									GameConfig.statusInfo = __res;
									UpdateTickets();
									ConfirmConfig _config0 = new ConfirmConfig(MgrMultiLanguage.GetString("pocket.succeed.title"), MgrMultiLanguage.GetString("pocket.gift.succeed"));
									_config0.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
									_config0.SetCallback(delegate (int i)
									{
									});
									MgrPopup.Show(StyleConfig.Format("Confirm"), _config0, 0.1f);
								});
							});
						});
					}
				});
			}
			else if (e.target.name == "BtnBuyTickets")
			{
				MgrPopup.Show(StyleConfig.Format("PopBuyTickets"), SceneAnimation.none, 0.1f);
			}
			else if (e.target.name == "BtnJoinTour")
			{
				// Only the NOT_BEGIN, OVER and VALID states act; any other state does nothing
				// beyond the click sound.
				if (GameConfig.tournamentInfo.currState == PlayerPKTournaments.TourState.NOT_BEGIN)
				{
					ConfirmConfig config = new ConfirmConfig(MgrMultiLanguage.GetString("nomal.tips"), MgrMultiLanguage.GetString("game.tour.notbegin"));
					config.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
					config.SetCallback(delegate (int i)
					{
					});
					MgrPopup.Show(StyleConfig.Format("Confirm"), config, 0.1f);
				}
				else if (GameConfig.tournamentInfo.currState == PlayerPKTournaments.TourState.OVER)
				{
					ConfirmConfig config = new ConfirmConfig(MgrMultiLanguage.GetString("nomal.tips"), MgrMultiLanguage.GetString("game.tour.over"));
					config.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
					config.SetCallback(delegate (int i)
					{
					});
					MgrPopup.Show(StyleConfig.Format("Confirm"), config, 0.1f);
				}
				else if (GameConfig.tournamentInfo.currState == PlayerPKTournaments.TourState.VALID)
				{
					// tourstat is checked against tournament number × 10 + 2 and + 1. For
					// tournament 4, 42 shows the failed3 message, 41 enters room 6 at once, and
					// any other value pays the fee first.
					if (GameConfig.statusInfo.tourstat == GameConfig.tournamentInfo.no * 10 + 2)
					{
						ConfirmConfig config = new ConfirmConfig(MgrMultiLanguage.GetString("nomal.tips"), MgrMultiLanguage.GetString("game.tour.failed3"));
						config.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
						config.SetCallback(delegate (int i)
						{
						});
						MgrPopup.Show(StyleConfig.Format("Confirm"), config, 0.1f);
					}
					else if (GameConfig.statusInfo.tourstat == GameConfig.tournamentInfo.no * 10 + 1)
					{
						this.EnterFieldOfHonor(6);
					}
					else
					{
						// TrimEnd treats its argument as a set of characters, so every trailing
						// space, E, O or S is stripped from regfee before it is passed on.
						GameConfig.mgrPockets.JoinTour(GameConfig.tournamentInfo.regfee.TrimEnd(" EOS".ToCharArray()), delegate (PocketBaseData res)
						{
							Log.Debug("JoinTour=>res=>", res.isSucceed, res.rawData);
							if (res.isSucceed)
							{
								GameConfig.mgrPockets.ShowMask();
								ModUtils.DelayCall(5f, delegate
								{
									MgrEOSMainnet.LoadStatusInfo(GameConfig.account, delegate(PlayerPKStatus __res)
									{
										// On a null status the mask is hidden before the error is shown.
										if(__res == null)
										{
											GameConfig.mgrPockets.HideMask();
											ConfirmConfig _config = new ConfirmConfig(MgrMultiLanguage.GetString("nomal.error"), MgrMultiLanguage.GetString("nomal.unknownerror"));
											_config.SetButton2Text(MgrMultiLanguage.GetString("nomal.ok"));
											_config.SetCallback(delegate (int i)
											{
											});
											MgrPopup.Show(StyleConfig.Format("Confirm"), _config, 0.1f);
											return;
										}
										GameConfig.statusInfo = __res;
										GameConfig.mgrPockets.HideMask();
										// Room 6 always passes CheckTicket and CheckCombatPower,
										// so only the roster check can stop this entry.
										EnterFieldOfHonor(6);
									});
								});
							}
						});
					}
				}
			}
			else if (e.target.name == "BtnSettings")
			{
				MgrPopup.Show(StyleConfig.Format("PopSettings"), SceneAnimation.none, 0.1f);
			}
			else if (e.target.name.StartsWith("BtnTab"))
			{
				// Uses the seventh character of the name, so "BtnTab3" selects tab 3. Names with
				// this prefix must have a digit at index 6.
				this.SwitchTab(System.Convert.ToInt32(e.target.name.Substring(6, 1)));
			}
			else if (e.target.name.StartsWith("FOH"))
			{
				// The fourth character is the room number, so "FOH2" enters room 2.
				this.EnterFieldOfHonor(System.Convert.ToInt32(e.target.name.Substring(3, 1)));
			}
			else if (e.target.name.Equals("BtnEndTurn"))
			{
				// The countdown is stopped before the end-turn request, so CountDown cannot send a
				// second one.
				base.CancelInvoke();
				MgrAudio.StopSound();
				Log.Debug("点击 回合结束 按钮");
				this.serverConnection.EndTurn();
			}
			MgrAudio.PlaySound("s_click.mp3", 0.5f);
		}
	}

	/// <summary>
	/// Resolves all view references. It builds the tab list before SwitchTab(1), hides the battle
	/// tab with the mask on, and fills the stats and eight skill slots for each of the three
	/// knights. Then it links the connection, binds buttons and starts the sponsor image load.
	/// </summary>
	public override void CreateScene(object obj)
	{
		this.tabs.Add(base.transform.GetChild("Tab1").gameObject);
		this.tabs.Add(base.transform.GetChild("Tab2").gameObject);
		this.tabs.Add(base.transform.GetChild("Tab3").gameObject);
		this.tabs.Add(base.transform.GetChild("Tab4").gameObject);
		this.SwitchTab(1);
		this.tabPK = base.transform.GetChild("TabPK").gameObject;
		this.timeTxt = this.tabPK.GetChild<Text>("PK/VS");
		this.skillHistory = this.tabPK.GetChild("PK/SkillHistory").gameObject;
		this.tabPK.SetActive(false);
		this.mask = this.tabPK.GetChild("Mask").gameObject;
		// The mask starts active, so the battle view is blocked until YourTurn names the local
		// account.
		this.mask.SetActive(true);
		this.userUp = this.tabPK.GetChild<UserUpView>("PK/UserUp");
		this.userUp.Init(this);
		this.userDown = this.tabPK.GetChild<UserDownView>("PK/UserDown");
		this.userDown.Init(this);
		for (int i = 0; i < 3; i++)
		{
			// Reads GameConfig.knightsInfo[0..2] by index, so at least three entries must exist
			// before the scene is created.
			base.transform.GetChild(string.Format("Tab1/{0}/HP/Text", i)).GetComponent<Text>().text = GameConfig.knightsInfo[i].hp.ToString();
			base.transform.GetChild(string.Format("Tab1/{0}/AT/Text", i)).GetComponent<Text>().text = GameConfig.knightsInfo[i].attack.ToString();
			base.transform.GetChild(string.Format("Tab1/{0}/DE/Text", i)).GetComponent<Text>().text = GameConfig.knightsInfo[i].defense.ToString();
			base.transform.GetChild(string.Format("Tab1/{0}/LU/Text", i)).GetComponent<Text>().text = GameConfig.knightsInfo[i].luck.ToString();
			Transform skillSlots = base.transform.GetChild(string.Format("Tab1/{0}/SK", i));
			List<KnightSkillsInfo.Skill> skills = new List<KnightSkillsInfo.Skill>();
			// skills starts as an empty list; since i runs 0 to 2, exactly one branch replaces it.
			if (i == 0)
			{
				skills = GameConfig.skillInfo.knight_skill;
			}
			else
			{
				if (i == 1)
				{
					skills = GameConfig.skillInfo.archer_skill;
				}
				else
				{
					if (i == 2)
					{
						skills = GameConfig.skillInfo.mage_skill;
					}
				}
			}
			for (int j = 0; j < 8; j++)
			{
				// Slot codes run (i + 1) × 10 + 1 to (i + 1) × 10 + 8; for the archer (i = 1),
				// slot j = 3 checks code 24.
				int skillCode = (i + 1) * 10 + (j + 1);
				int level = 0;
				bool hasSkill = this.HasSkill(skills, skillCode, out level);
				// An owned skill shows its level and hides the lock; a missing one shows only the
				// lock.
				skillSlots.GetChild(string.Format("Skill{0}/Level", j + 1)).gameObject.SetActive(hasSkill);
				skillSlots.GetChild(string.Format("Skill{0}/Lock", j + 1)).gameObject.SetActive(!hasSkill);
				if (hasSkill)
				{
					skillSlots.GetChild<Text>(string.Format("Skill{0}/Level/Text", j + 1)).text = level.ToString();
				}
			}
		}
		this.serverConnection.Init(this);
		this.BindAllButtonsClickEvent();
		this.startTime = Time.time;
		this.sponsor = base.transform.GetChild<Image>("Tab3/BtnJoinTour/ImgSponsor");
		// With no sponsor URL the image keeps its scene state. Otherwise it stays hidden and fully
		// transparent until the download callback shows it and fades alpha to 1 over one second.
		if (!string.IsNullOrEmpty(GameConfig.tournamentInfo.sponsorimg))
		{
			this.sponsor.gameObject.SetActive(false);
			Color c = this.sponsor.color;
			c.a = 0;
			this.sponsor.color = c;
			AsyncImageDownload.Instance.SetAsyncImage(GameConfig.tournamentInfo.sponsorimg, this.sponsor, delegate
			{
				this.sponsor.gameObject.SetActive(true);
				iTween.FadeTo(this.sponsor.gameObject, 1f, 1f);
			});
		}
	}

	public override void WillEnterScene(object obj)
	{
		// Room "5" always passes, so this call only refreshes each knight's combatPower and
		// GameConfig.combatPower.
		this.CheckCombatPower("5");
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

	public override void DestroyScene()
	{
	}

	public override void OverlayBegan(string overlaySceneName)
	{
	}

	public override void OverlayEnded(string overlaySceneName)
	{
		// StartsWith also matches overlay names that carry a suffix after PopBuyTickets, so the
		// ticket labels refresh when the purchase popup closes.
		if (overlaySceneName.StartsWith("PopBuyTickets"))
		{
			this.UpdateTickets();
		}
	}

	public override void UpdateLanguage()
	{
		base.transform.GetChild<Text>("Tab1/BtnRefresh/Text").text = MgrMultiLanguage.GetString("game.tab1.refresh");
		base.transform.GetChild<Text>("TabBottom/BtnTab1/Text").text = MgrMultiLanguage.GetString("game.bottom.tab1");
		base.transform.GetChild<Text>("TabBottom/BtnTab2/Text").text = MgrMultiLanguage.GetString("game.bottom.tab2");
		base.transform.GetChild<Text>("TabBottom/BtnTab3/Text").text = MgrMultiLanguage.GetString("game.bottom.tab3");
		base.transform.GetChild<Text>("TabBottom/BtnTab4/Text").text = MgrMultiLanguage.GetString("game.bottom.tab4");
		base.transform.GetChild<Text>("TabPK/PK/BtnEndTurn/Text").text = MgrMultiLanguage.GetString("game.pk.endturn");
		base.transform.GetChild<Text>("TabPK/Mask/NotYourTurn/Text").text = MgrMultiLanguage.GetString("game.pk.notyourturn");
		// Only the exact string "zh_cn" shows the Chinese text block; every other language shows
		// the English one.
		if (MgrMultiLanguage.GetCurrentLanguage().Equals("zh_cn"))
		{
			base.transform.GetChild("Tab4/ScrollView/Viewport/Content/TextCN").gameObject.SetActive(true);
			base.transform.GetChild("Tab4/ScrollView/Viewport/Content/TextEN").gameObject.SetActive(false);
		}
		else
		{
			base.transform.GetChild("Tab4/ScrollView/Viewport/Content/TextCN").gameObject.SetActive(false);
			base.transform.GetChild("Tab4/ScrollView/Viewport/Content/TextEN").gameObject.SetActive(true);
		}
		// The ticket labels and tournament list are rebuilt here as well, which is why UpdateTour
		// first removes the rows of an earlier call.
		this.UpdateTickets();
		this.UpdateTour();
	}

	public override void AndroidGoBack()
	{
	}

	/// <summary>
	/// Fills the first inactive of the five slots. In official style, code 24 loads
	/// "Images/OfficialStyle/skills/skill_24". When all five slots are active, the icon is not
	/// shown.
	/// </summary>
	private void AddSkillHistory(KnightSkillsInfo.Skill skill)
	{
		for (int i = 0; i < 5; i++)
		{
			GameObject slot = this.skillHistory.transform.GetChild(i).gameObject;
			if (!slot.activeSelf)
			{
				slot.GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/" + (StyleConfig.isOfficial ? "OfficialStyle" : "SpecialStyle") + "/skills/skill_" + skill.code.ToString());
				slot.SetActive(true);
				break;
			}
		}
	}

	private void ClearSkillHistory()
	{
		for (int i = 0; i < 5; i++)
		{
			this.skillHistory.transform.GetChild(i).gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Official style writes the room name and ticket count into each FOH Text; the other style
	/// writes only the count into TK. A "*" is added when stat equals 10 + room, so tk2 = 3 with
	/// stat 12 reads "(3*)".
	/// </summary>
	private void UpdateTickets()
	{
		if (StyleConfig.isOfficial)
		{
			base.transform.GetChild<Text>("Tab2/FOH1/Text").text = MgrMultiLanguage.GetString("foh.1") + "(" + GameConfig.ticketsInfo.tk1.ToString() + ((GameConfig.statusInfo.stat == 11) ? "*" : "") + ")";
			base.transform.GetChild<Text>("Tab2/FOH2/Text").text = MgrMultiLanguage.GetString("foh.2") + "(" + GameConfig.ticketsInfo.tk2.ToString() + ((GameConfig.statusInfo.stat == 12) ? "*" : "") + ")";
			base.transform.GetChild<Text>("Tab2/FOH3/Text").text = MgrMultiLanguage.GetString("foh.3") + "(" + GameConfig.ticketsInfo.tk3.ToString() + ((GameConfig.statusInfo.stat == 13) ? "*" : "") + ")";
			base.transform.GetChild<Text>("Tab2/FOH4/Text").text = MgrMultiLanguage.GetString("foh.4") + "(" + GameConfig.ticketsInfo.tk4.ToString() + ((GameConfig.statusInfo.stat == 14) ? "*" : "") + ")";
			base.transform.GetChild<Text>("Tab2/FOH5/Text").text = MgrMultiLanguage.GetString("foh.5") + "(" + GameConfig.ticketsInfo.tk5.ToString() + ((GameConfig.statusInfo.stat == 15) ? "*" : "") + ")";
		}
		else
		{
			base.transform.GetChild<Text>("Tab2/FOH1/TK").text = "(" + GameConfig.ticketsInfo.tk1.ToString() + ((GameConfig.statusInfo.stat == 11) ? "*" : "") + ")";
			base.transform.GetChild<Text>("Tab2/FOH2/TK").text = "(" + GameConfig.ticketsInfo.tk2.ToString() + ((GameConfig.statusInfo.stat == 12) ? "*" : "") + ")";
			base.transform.GetChild<Text>("Tab2/FOH3/TK").text = "(" + GameConfig.ticketsInfo.tk3.ToString() + ((GameConfig.statusInfo.stat == 13) ? "*" : "") + ")";
			base.transform.GetChild<Text>("Tab2/FOH4/TK").text = "(" + GameConfig.ticketsInfo.tk4.ToString() + ((GameConfig.statusInfo.stat == 14) ? "*" : "") + ")";
			base.transform.GetChild<Text>("Tab2/FOH5/TK").text = "(" + GameConfig.ticketsInfo.tk5.ToString() + ((GameConfig.statusInfo.stat == 15) ? "*" : "") + ")";
		}
		// The gift button appears only while gifts are valid and the player's gift counter is
		// below the current gift number; its label names the gift's room type and count.
		if(GameConfig.giftsInfo.isValid && GameConfig.statusInfo.gift < GameConfig.giftsInfo.no)
		{
			base.transform.GetChild("Tab1/BtnGetGift").gameObject.SetActive(true);
			string info = MgrMultiLanguage.GetString("foh." + GameConfig.giftsInfo.type.ToString());
			base.transform.GetChild<Text>("Tab1/BtnGetGift/Text").text = MgrMultiLanguage.GetString("game.tab1.gift", info, GameConfig.giftsInfo.count);
		}
		else
		{
			base.transform.GetChild("Tab1/BtnGetGift").gameObject.SetActive(false);
		}
	}

	private void UpdateTour()
	{
		GameObject tmprank = base.transform.GetChild("Tab3/ScrollView/Viewport/Content/TmpRank").gameObject;
		Transform content = base.transform.GetChild("Tab3/ScrollView/Viewport/Content");
		int rank = 1;
		int n = -1;
		bool joined = false;
		// Ranks follow list order, starting at 1. The rows of an earlier call are removed first,
		// so a language switch does not list every player again.
		for (int i = 0; i < content.childCount; i++)
		{
			// Object.Destroy is deferred until the end of the frame, so childCount and the child
			// indexes stay stable while this loop runs.
			if (content.GetChild(i).gameObject != tmprank)
			{
				UnityEngine.Object.Destroy(content.GetChild(i).gameObject);
			}
		}
		foreach (PlayerPKTournaments.Tourplayer tourplayer in GameConfig.tournamentInfo.players)
		{
			GameObject row = UnityEngine.Object.Instantiate<GameObject>(tmprank);
			row.transform.SetParent(content);
			row.SetActive(true);
			row.GetChild<Text>("Text").text = tourplayer.ToRecord(rank);
			if (tourplayer.acc == GameConfig.account)
			{
				base.transform.GetChild<Text>("Tab3/MyRank/Text").text = tourplayer.ToRecord(rank);
				row.GetChild<Text>("Text").color = Color.red;
				// Remaining attempts are 3 minus the recorded failures, so fail = 1 shows 2. n
				// stays -1 and shows "-" when the account is not in the list.
				n = 3 - tourplayer.fail;
				joined = true;
			}
			rank++;
		}
		if (!joined)
		{
			base.transform.GetChild<Text>("Tab3/MyRank/Text").text = MgrMultiLanguage.GetString("game.tour.notjoin");
		}
		base.transform.GetChild<Text>("Tab3/BtnJoinTour/TimesBg/Text").text = MgrMultiLanguage.GetString("game.pk.remain", (n == -1) ? "-" : n.ToString());
		base.transform.GetChild<Text>("Tab3/BtnJoinTour/Text").text = GameConfig.tournamentInfo.GetTourNameWithLanguage();
		base.transform.GetChild<Text>("Tab3/BtnJoinTour/ImgSponsor/Text").text = MgrMultiLanguage.GetString("game.pk.sponsor");
	}

	/// <summary>
	/// Called by name through InvokeRepeating. At 8 it plays the warning sound. At 0 it cancels
	/// itself, so the count never goes negative, and it sends EndTurn only when the mask is
	/// inactive.
	/// </summary>
	private void CountDown()
	{
		this.currTime--;
		this.timeTxt.text = this.currTime.ToString();
		if (this.currTime == 8)
		{
			MgrAudio.PlaySound("s_timeup.mp3", 0.5f);
		}
		if (this.currTime <= 0)
		{
			base.CancelInvoke();
			if (!this.mask.activeSelf)
			{
				Log.Debug("时间到，回合结束");
				this.serverConnection.EndTurn();
			}
		}
	}

	/// <summary>
	/// While the sponsor is active it bobs between local y 70 and 80. At Time.time − startTime =
	/// π/4 s, |sin(π/2)| = 1 gives y = 80.
	/// </summary>
	private void Update()
	{
		if (this.sponsor.gameObject.activeSelf)
		{
			float offset = Mathf.Abs(Mathf.Sin((Time.time - this.startTime) * this.duration));
			this.sponsor.transform.SetY(70f + offset * 10f, true);
		}
	}
}
