/*
 * Drives the duel feature end to end through the client's UI: refused arena entry, entering the
 * hall and asking for a match, failed or cancelled connections, then server messages told apart by
 * type number and their effect on panels, mana, skills, marks and hit points, up to the closing
 * confirm that reloads the game. Pk.Received keeps growing across tests, so checks search it whole
 * or only past a saved length.
 */
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game;

public class DuelTests
{
    /// <summary>
    /// Up is the opponent's panel and Down the local one: alice1, the account the tests log in
    /// with, is always read from Down.
    /// </summary>
    private const string Up = "MainGame_o/TabPK/PK/UserUp/";
    private const string Down = "MainGame_o/TabPK/PK/UserDown/";

    [Theory]
    [InlineData("FOH1", 0, true, "You need three knights and five skills for each of them to duel.")]
    [InlineData("FOH2", 0, false, "You have no ticket for this arena.")]
    [InlineData("FOH2", 12, false, "Your combat power does not fit this arena.")]
    public void ArenaEntryIsRefusedByRosterTicketOrCombatPower(string arena, int stat, bool fewSkills, string message)
    {
        Chain.Reset();
        Chain.Row("status", "alice1")["stat"] = stat;
        // Dropping the first entry of the first row's mage_skill list leaves a knight short of the
        // five skills the message asks for.
        if (fewSkills) ((JArray)Chain.Node.Data["eosknightsio"]["kntskills"][0]["mage_skill"]).RemoveAt(0);
        Login("alice1");
        WaitFor(() => Scene == "MainGame_o");
        Player.Click("MainGame_o/TabBottom/BtnTab2");
        Player.Click("MainGame_o/Tab2/" + arena);
        Assert.Equal(message, Text("Confirm_o/Content"));
        Assert.Null(Player.Find("MaskTip_o"));
    }

    [Fact]
    public void ArenaEntryEntersTheHallCountsPlayersAndAsksForAMatch()
    {
        // The length here marks where this test's traffic begins in Pk.Received.
        var before = Pk.Received.Length;
        Play("alice1");
        Player.Click("MainGame_o/TabBottom/BtnTab2");
        Player.Click("MainGame_o/Tab2/FOH1");
        Assert.Equal("Connecting...", Text("MaskTip_o/Tip"));
        WaitFor(() => Text("MaskTip_o/Tip") == "Matching... 1 players in the hall");
        WaitFor(() => Pk.Received.Substring(before).Contains("\"target\":\"*\""));
        Assert.Contains("connector.entryHandler.enter {\"username\":\"alice1\",\"rid\":\"1\"}", Pk.Received);
        // The last line splits into at most three space-separated parts; the third is a JSON body
        // whose content field holds JSON as text, so it is parsed twice.
        var match = JObject.Parse((string)JObject.Parse(Pk.Received.Split('\n').Last().Split(new[] { ' ' }, 3)[2])["content"]);
        Assert.Equal(0, (int)match["type"]);
        Assert.Equal(Application.version, (string)match["ver"]);
        Assert.Equal(3, ((JArray)match["knts"]).Count);
        Assert.Equal(5, ((JArray)match["skills"]["mage_skill"]).Count);

        // A raw socket on the duel port enters the hall as bob1 with a newline-ended JSON request;
        // the count is 2 while it is open and falls back to 1 once the using block disposes it.
        using (var bob = new TcpClient("127.0.0.1", GameConfig.pkServerPort))
        {
            var w = new StreamWriter(bob.GetStream()) { AutoFlush = true };
            w.WriteLine("{\"id\":1,\"route\":\"connector.entryHandler.enter\",\"body\":{\"username\":\"bob1\",\"rid\":\"1\"}}");
            WaitFor(() => Text("MaskTip_o/Tip") == "Matching... 2 players in the hall");
        }
        WaitFor(() => Text("MaskTip_o/Tip") == "Matching... 1 players in the hall");
    }

    [Fact]
    public void FailedConnectionShowsTheFailureConfirm()
    {
        Play("alice1");
        // Set after Play and before the arena click, so only the duel connection goes to this
        // address, where the test expects connecting to fail.
        GameConfig.pkServerIp = "127.0.0.2";
        Player.Click("MainGame_o/TabBottom/BtnTab2");
        Player.Click("MainGame_o/Tab2/FOH1");
        WaitFor(() => Player.Find("Confirm_o") != null);
        Assert.Equal("Could not connect to the server.", Text("Confirm_o/Content"));
        WaitFor(() => Player.Find("MaskTip_o") == null);
    }

    [Fact]
    public void MaskTipCancelAppearsAfterFiveSecondsAndReloads()
    {
        Play("alice1");
        Player.Click("MainGame_o/TabBottom/BtnTab2");
        Player.Click("MainGame_o/Tab2/FOH1");
        // At 4.5 seconds the cancel button must still be hidden, and it must appear in the wait
        // that follows, bracketing the five-second mark.
        Player.Wait(4.5f);
        Assert.False(Shown("MaskTip_o/Button"));
        WaitFor(() => Shown("MaskTip_o/Button"), 1);
        Player.Click("MaskTip_o/Button");
        Assert.Equal("LoadingInfo_o", Scene);
        // Pushes to alice1 repeat until Push returns false, which the test takes as the cancel
        // having dropped that duel connection.
        WaitFor(() => !Pk.Server.Push("alice1", "{\"type\":0}"));
        WaitFor(() => Scene == "MainGame_o");
    }

    [Theory]
    [InlineData("alice1")]
    [InlineData("bob1")]
    public void MatchResultPutsTheLocalPlayerBelowAndPlaysTheStart(string first)
    {
        Pk.Matched(first);
        Assert.Equal("alice1", Text(Down + "Acc"));
        Assert.Equal("bob1", Text(Up + "Acc"));
        // As the asserts read, values follow listing order, not name: the first-listed side has K
        // 3000 and A 2600, the second K 2900 and A 2500, so with bob1 first alice1 shows K 2900
        // against his A 2600.
        Assert.Equal(first == "alice1" ? "3000" : "2900", Text(Down + "K/HP/Text"));
        Assert.Equal(first == "alice1" ? "2500" : "2600", Text(Up + "A/HP/Text"));
        Assert.True(Shown("MainGame_o/TabPK/Anim"));
        WaitFor(() => !Player.Find("MainGame_o/TabPK/Anim").activeSelf, 4);
    }

    [Fact]
    public void GameStartShowsTalentMarksAndRedrawsStatsAfterFourSeconds()
    {
        Pk.Matched();
        // Knights takes hit points and talents for K, A and M in that order, as the asserts read:
        // skill18 marks Down K, skill38 Down M and skill28 Up A.
        Pk.Push("{\"type\":4,\"user1\":" + Pk.Knights(3100, "{\"skill18\":1}", 2600, "{}", 2200, "{\"skill38\":1}") + ",\"user2\":" + Pk.Knights(2900, "{}", 2500, "{\"skill28\":1}", 2300, "{}") + "}");
        Player.Wait(3.5f);
        Assert.Equal("3000", Text(Down + "K/HP/Text"));
        WaitFor(() => Text(Down + "K/HP/Text") == "3100", 1);
        Assert.True(Player.Find(Down + "K/TA").activeSelf);
        Assert.True(Player.Find(Down + "M/TA").activeSelf);
        Assert.True(Player.Find(Up + "A/TA").activeSelf);
    }

    [Fact]
    public void YourTurnShowsManaSkillsAndCountsDownToEndTurnOnMyTurnOnly()
    {
        Pk.Matched();
        Pk.MyTurn(3, "[{\"code\":11,\"level\":3},{\"code\":37,\"level\":1}]");
        Assert.Equal("3", Text(Down + "MageFront/Text"));
        Assert.Equal("2", Text(Down + "Skills/0/Text"));
        Assert.Equal("2", Text(Down + "Skills/1/Text"));
        Assert.False(Player.Find(Down + "Skills/2").activeSelf);
        Assert.Equal("60", Text("MainGame_o/TabPK/PK/VS"));

        var game = Player.Find("MainGame_o").GetComponent<MainGame>();
        // currTime is private, so reflection sets it to jump the countdown: 9 must bring the
        // time-up sound and 1 an automatic end of turn.
        var currTime = typeof(MainGame).GetField("currTime", BindingFlags.NonPublic | BindingFlags.Instance);
        currTime.SetValue(game, 9);
        WaitFor(() => Output.ToString().Contains("s_timeup.mp3"), 2);
        currTime.SetValue(game, 1);
        // The content field holds JSON as text, hence the escaped quotes: type 2 sent to bob1 is
        // the end of turn.
        WaitFor(() => Pk.Received.EndsWith("\"content\":\"{\\\"type\\\":2}\",\"target\":\"bob1\"}"), 2);

        Pk.Push("{\"type\":5,\"turnuser\":\"bob1\",\"mage\":3,\"skills\":[]}");
        WaitFor(() => Player.Find("MainGame_o/TabPK/Mask").activeSelf);
        var sent = Pk.Received.Length;
        currTime.SetValue(game, 1);
        // On the opponent's turn the countdown still reaches 0, but the unchanged length shows
        // nothing was sent.
        Player.Wait(1.5f);
        Assert.Equal("0", Text("MainGame_o/TabPK/PK/VS"));
        Assert.Equal(sent, Pk.Received.Length);
    }

    [Fact]
    public void ChosenSkillIsSentAtTheTappedKnightOnce()
    {
        Pk.Matched("bob1");
        Pk.MyTurn(2, "[{\"code\":17,\"level\":1},{\"code\":11,\"level\":3},{\"code\":15,\"level\":2}]");
        Pk.Down.OnClick(Player.Find(Down + "Skills/0"), new PointerEventData());
        Assert.Equal("Not enough mana.", Text("Confirm_o/Content"));
        Player.Click("Confirm_o/Btn2");

        Pk.Down.OnClick(Player.Find(Down + "Skills/1"), new PointerEventData());
        Assert.Equal("【Knight】【3/3】对敌人造成280%的攻击伤害。", Text(Down + "SkillInfo/Text"));
        Assert.True(Player.Find(Down + "Skills/1/Selected").activeSelf);
        Pk.Down.OnClick(Player.Find(Down + "Skills/1"), new PointerEventData());
        Assert.Equal("", Text(Down + "SkillInfo/Text"));
        Assert.Null(Pk.Down.GetSelectedSkill());

        Pk.Down.OnClick(Player.Find(Down + "Skills/2"), new PointerEventData());
        Player.Click(Up + "K");
        Player.Click(Down + "A");
        Player.Wait(0.2f);
        // From the next test, 21 and 22 are the second-listed side's K and A; bob1 is listed first
        // here, so 22 is alice1's own A, the tapped Down A.
        Assert.Contains("\\\"skill\\\":{\\\"level\\\":2,\\\"code\\\":15},\\\"isdouble\\\":false,\\\"toknt\\\":22,\\\"mage\\\":2", Pk.Received);
        var sent = Pk.Received.Length;
        Player.Click(Down + "K");
        Player.Wait(0.2f);
        Assert.Equal(sent, Pk.Received.Length);
    }

    [Fact]
    public void SkillResultsUpdateManaSkillsMarksAndHitPoints()
    {
        Pk.Matched();
        Pk.MyTurn(3, "[{\"code\":11,\"level\":3},{\"code\":37,\"level\":1}]");
        Pk.Push("{\"type\":6,\"mage\":1,\"toknt\":[13],\"miss\":[0],\"skill\":{\"code\":37,\"level\":1},\"user1\":" + Pk.Knights(3000, "{\"skill35\":1}", 2600, "{}", 2200, "{}") + ",\"user2\":" + Pk.Knights(2900, "{}", 2500, "{\"skill25\":2}", 2300, "{}") + "}");
        WaitFor(() => Text(Down + "MageFront/Text") == "1");
        Assert.True(Pk.Down.isdouble);
        Assert.True(Player.Find(Down + "Skills/0/Double").activeSelf);
        Assert.False(Player.Find(Down + "Skills/1").activeSelf);
        Assert.Contains("s_buff.mp3", Output.ToString());
        Assert.Equal("Images/OfficialStyle/skills/skill_37", Player.Find("MainGame_o/TabPK/PK/SkillHistory/0").GetComponent<Image>().sprite.name);
        // The number beside a skill in the talents object is how many marks of that name appear:
        // skill35:1 gives one 35 under Down K, skill25:2 two 25s under Up A.
        Assert.Single(Enumerable.Range(0, Player.Find(Down + "K/BN").transform.childCount), i => Player.Find(Down + "K/BN").transform.GetChild(i).name == "35");
        Assert.Equal(2, Enumerable.Range(0, Player.Find(Up + "A/BN").transform.childCount).Count(i => Player.Find(Up + "A/BN").transform.GetChild(i).name == "25"));

        // miss pairs with toknt by position: 21 with 0 is hit, 22 with 1 misses, so Up K drops
        // from 2900 to 0 and dies while Up A shows Miss.
        Pk.Push("{\"type\":6,\"mage\":0,\"toknt\":[21,22],\"miss\":[0,1],\"skill\":{\"code\":12,\"level\":2},\"user1\":" + Pk.Fresh + ",\"user2\":" + Pk.Knights(0, "{}", 2500, "{}", 2300, "{}") + "}");
        WaitFor(() => Text(Up + "K/HP/Text") == "0");
        Assert.True(Player.Find(Up + "K/AN").activeSelf);
        Assert.False(Player.Find(Up + "A/DIE").activeSelf);
        Assert.Equal("Pia", Text(Up + "K/AN/Text"));
        Assert.Equal("-2900", Text(Up + "K/AN/hp"));
        Assert.True(Player.Find(Up + "K/DIE").activeSelf);
        Assert.Equal("Miss", Text(Up + "A/AN/hp"));
        Assert.Equal(0f, Player.Find(Up + "K/HP/HPp").GetComponent<Image>().fillAmount);

        // Type 8 shows each change from the previous values: Down K 3000 to 2800 gives -200, Up A
        // 2500 to 2400 gives -100.
        Pk.Push("{\"type\":8,\"user1\":" + Pk.Knights(2800, "{}", 2600, "{}", 2200, "{}") + ",\"user2\":" + Pk.Knights(0, "{}", 2400, "{}", 2300, "{}") + "}");
        WaitFor(() => Text(Down + "K/HP/Text") == "2800");
        Assert.Equal("-200", Text(Down + "K/AN/hp"));
        Assert.Equal("-100", Text(Up + "A/AN/hp"));

        var sent = Pk.Received.Length;
        Player.Click("MainGame_o/TabPK/PK/BtnEndTurn");
        WaitFor(() => Pk.Received.Length > sent && Pk.Received.EndsWith("\"content\":\"{\\\"type\\\":2}\",\"target\":\"bob1\"}"), 2);
    }

    [Theory]
    [InlineData("{\"type\":7,\"winner\":\"alice1\"}", "Victory", true)]
    [InlineData("{\"type\":7,\"winner\":\"bob1\"}", "Defeat", true)]
    [InlineData("{\"type\":23,\"winner\":\"alice1\"}", "Opponent left", true)]
    [InlineData("{\"type\":122}", "Version", false)]
    [InlineData("{\"type\":123}", "Combat power", false)]
    [InlineData("{\"type\":124,\"msg\":\"room closed\"}", "error", false)]
    public void EndOfTheDuelDisconnectsConfirmsAndReloads(string message, string title, bool matched)
    {
        // Types 7 and 23 arrive during a duel, so a match is set up first; 122 to 124 are tested
        // while still matching.
        if (matched) Pk.Matched(); else Pk.Matching();
        Pk.Push(message);
        WaitFor(() => Player.Find("Confirm_o") != null);
        Assert.Equal(title, Text("Confirm_o/Title"));
        WaitFor(() => !Pk.Server.Push("alice1", "{\"type\":0}"));
        Player.Click("Confirm_o/Btn2");
        Assert.Equal("LoadingInfo_o", Scene);
        Assert.Null(Player.Find("MaskTip_o"));
    }
}
