/*
 * Drives the main game screen end to end through the static Game helpers. Each test brings an
 * account in against the simulated chain node in Chain, waits for scene names, and reads UI text
 * and visibility by hierarchy path. Tests that edit chain data call Chain.Reset, make the edit,
 * then Login, so the loading sequence reads the edited rows. Play alone is used where the default
 * data suffices. Later assertions rely on the tables that loading leaves in GameConfig and on the
 * debug log collected in Output.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLAF.Public;
using Xunit;
using static Game;

public class MainScreenTests
{
    [Fact]
    public void LoadingReadsEveryTableInOrderThenOpensMainGame()
    {
        Play("alice1");
        var log = Output.ToString();
        // Sorting the step names by where each "[D] name {" entry first appears in the log must
        // give back the same array, so the log has to show the steps in exactly this order.
        var steps = new[] { "LoadBlacklist", "LoadKnightsInfo", "LoadSkillInfo", "LoadStatusInfo", "LoadTicketsInfo", "LoadRecordsInfo", "LoadGifts", "LoadTournament" };
        Assert.Equal(steps, steps.OrderBy(s => log.IndexOf("[D] " + s + " {")));
        // GameConfig.knightsInfo must hold the three knights in this type order, and the default
        // data gives the first one 3000 max HP.
        Assert.Equal(new[] { KnightsInfo.KnightType.Knight, KnightsInfo.KnightType.Archer, KnightsInfo.KnightType.Mage }, GameConfig.knightsInfo.Select(k => k.type));
        Assert.Equal(3000, GameConfig.knightsInfo[0].maxhp);
        Assert.Equal(2, GameConfig.recordsInfo.GetRecordCount());
        Assert.Equal(4, GameConfig.tournamentInfo.no);
    }

    [Fact]
    public void BannedAccountGetsTheBanEndInLocalTimeThenMenu()
    {
        Chain.Reset();
        Login("banned1");
        WaitFor(() => Player.Find("Confirm_o") != null);
        // The expected text formats the ban end in the machine's local time zone, so the assertion
        // holds in any zone the tests run in.
        var end = DateTimeOffset.FromUnixTimeSeconds(1598675200).LocalDateTime.ToString("yyyy/MM/dd HH:mm:ss");
        Assert.Equal("Your account is banned until " + end, Text("Confirm_o/Content"));
        Player.Click("Confirm_o/Btn2");
        Assert.Equal("Menu_o", Scene);
    }

    [Theory]
    [InlineData("alice1", "down", "Failed to check the blacklist")]
    [InlineData("alice1", "page", "Failed to check the blacklist")]
    [InlineData("zzzz", "", "Failed to load knights (three knights are needed)")]
    [InlineData("carol1", "", "Failed to load knights (three knights are needed)")]
    [InlineData("solo1", "", "Failed to load knights (three knights are needed)")]
    [InlineData("zed1", "", "Failed to load status")]
    public void FailedStepShowsItsErrorThenMenuAfterTwoSeconds(string account, string node, string error)
    {
        Chain.Reset();
        ToMenu();
        // Only "down" (a free port with nothing listening) and "page" (WebPort) move the endpoint;
        // the account rows keep the simulated node at Chain.Url and fail later steps with their
        // own data.
        GameConfig.currApiUrl = node == "down" ? "http://127.0.0.1:" + FreePort() : node == "page" ? "http://127.0.0.1:" + WebPort : Chain.Url;
        Player.Click("Menu_o/TempLogin");
        Player.Type("InputAccount_o/Background/InputField", account);
        Player.Click("InputAccount_o/Background/BtnOK");
        WaitFor(() => Text("LoadingInfo_o/Progress") == error);
        // The loading screen must still show 1.5 s after the error, and the menu must then appear
        // within WaitFor's limit of 2; together these bracket the two-second return.
        Player.Wait(1.5f);
        Assert.Equal("LoadingInfo_o", Scene);
        WaitFor(() => Scene == "Menu_o", 2);
    }

    [Fact]
    public void RosterTabShowsStatsAndSkillSlotsAndTabsSwitch()
    {
        Play("alice1");
        Assert.Equal("3000", Text("MainGame_o/Tab1/0/HP/Text"));
        Assert.Equal("700", Text("MainGame_o/Tab1/1/AT/Text"));
        Assert.Equal("200", Text("MainGame_o/Tab1/2/DE/Text"));
        Assert.Equal("60", Text("MainGame_o/Tab1/2/LU/Text"));
        Assert.Equal("3", Text("MainGame_o/Tab1/0/SK/Skill1/Level/Text"));
        // Knight 0 shows Skill6 locked with no level, while knight 2 shows a level on Skill7, so
        // slot locking differs per knight.
        Assert.False(Shown("MainGame_o/Tab1/0/SK/Skill6/Level"));
        Assert.True(Shown("MainGame_o/Tab1/0/SK/Skill6/Lock"));
        Assert.True(Shown("MainGame_o/Tab1/2/SK/Skill7/Level"));
        // BtnBuyTickets is expected only while Tab2 is open; the clicks below check that it
        // appears with Tab2 and hides again with Tab4.
        Assert.False(Shown("MainGame_o/TabTop/BtnBuyTickets"));

        Player.Click("MainGame_o/TabBottom/BtnTab2");
        Assert.True(Shown("MainGame_o/Tab2"));
        Assert.False(Shown("MainGame_o/Tab1"));
        Assert.True(Shown("MainGame_o/TabTop/BtnBuyTickets"));
        Player.Click("MainGame_o/TabBottom/BtnTab4");
        Assert.True(Shown("MainGame_o/Tab4"));
        Assert.False(Shown("MainGame_o/TabTop/BtnBuyTickets"));

        ((JArray)Chain.Node.Data["eosknightsio"]["knight"][0]["rows"])[1]["hp"] = 3333;
        // The knight row edited just above is expected in slot 0 after the refresh, which must
        // pass back through LoadingInfo_o instead of only redrawing the tab.
        Player.Click("MainGame_o/TabBottom/BtnTab1");
        Player.Click("MainGame_o/Tab1/BtnRefresh");
        Assert.Equal("LoadingInfo_o", Scene);
        WaitFor(() => Scene == "MainGame_o");
        Assert.Equal("3333", Text("MainGame_o/Tab1/0/HP/Text"));
    }

    [Fact]
    public void ArenasTabShowsTicketsWithTheActiveArenaInBothStyles()
    {
        Chain.Reset();
        // The stat value is set before Login so loading reads it; the test expects it to mark Gold
        // Arena, shown with an asterisk after its ticket count.
        Chain.Row("status", "alice1")["stat"] = 13;
        Login("alice1");
        WaitFor(() => Scene == "MainGame_o");
        Assert.Equal("Bronze Arena(2)", Text("MainGame_o/Tab2/FOH1/Text"));
        Assert.Equal("Gold Arena(1*)", Text("MainGame_o/Tab2/FOH3/Text"));
        Assert.Equal("Free Arena(5)", Text("MainGame_o/Tab2/FOH5/Text"));

        // A second login in the special style must reach MainGame_s, where the TK fields hold only
        // the bracketed count and its asterisk.
        var dir = UseDataDir();
        MgrAppData.currStyle = StyleConfig.STYLE_SPECIAL;
        Login("alice1", dir);
        WaitFor(() => Scene == "MainGame_s");
        Assert.Equal("(2)", Text("MainGame_s/Tab2/FOH1/TK"));
        Assert.Equal("(1*)", Text("MainGame_s/Tab2/FOH3/TK"));
    }

    [Fact]
    public void GiftButtonShowsOnlyWhileValidAndUnclaimed()
    {
        Play("alice1");
        Assert.True(Shown("MainGame_o/Tab1/BtnGetGift"));
        Assert.Equal("Gift: 2 tickets for Silver Arena", Text("MainGame_o/Tab1/BtnGetGift/Text"));

        Play("bob1");
        Assert.False(Shown("MainGame_o/Tab1/BtnGetGift"));

        Chain.Reset();
        // With the first gift's to field set to 100000000, the button must stay hidden even for
        // alice1, who had it with the default data.
        Chain.Node.Data["eosknightspk"]["gifts"][0]["to"] = 100000000;
        Login("alice1");
        WaitFor(() => Scene == "MainGame_o");
        Assert.False(Shown("MainGame_o/Tab1/BtnGetGift"));
    }

    [Fact]
    public void TournamentTabRanksPlayersAndFadesInTheSponsor()
    {
        Play("alice1");
        var content = Player.Find("MainGame_o/Tab3/ScrollView/Viewport/Content").transform;
        // Only children named TmpRank(Clone) count as rank rows; anything else under Content is
        // skipped.
        var rows = Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).gameObject).Where(g => g.name == "TmpRank(Clone)").ToList();
        Assert.Equal(new[] { "1. bob1 - 150", "2. alice1 - 120", "3. dave1 - 60" }, rows.Select(r => r.transform.GetChild<Text>("Text").text));
        // The logged-in player's own row, second here, is drawn in red.
        Assert.Equal(Color.red, rows[1].transform.GetChild<Text>("Text").color);
        Assert.Equal("2. alice1 - 120", Text("MainGame_o/Tab3/MyRank/Text"));
        Assert.Equal("Tries left: 2", Text("MainGame_o/Tab3/BtnJoinTour/TimesBg/Text"));
        Assert.Equal("Spring Cup", Text("MainGame_o/Tab3/BtnJoinTour/Text"));

        var sponsor = Player.Find("MainGame_o/Tab3/BtnJoinTour/ImgSponsor").GetComponent<Image>();
        // The sponsor image is activated once its texture has arrived; opening Tab3 and waiting
        // 1.1 s must leave it fully opaque.
        WaitFor(() => sponsor.gameObject.activeSelf);
        Assert.NotNull(sponsor.sprite.texture);
        Player.Click("MainGame_o/TabBottom/BtnTab3");
        Player.Wait(1.1f);
        Assert.Equal(1f, sponsor.color.a);

        // A language switch must redraw the list with still exactly three rows and show the
        // tournament name in the new language.
        MgrMultiLanguage.SwitchLanguage("zh_cn");
        Player.Wait(0.05f);
        Assert.Equal(3, Enumerable.Range(0, content.childCount).Count(i => content.GetChild(i).name == "TmpRank(Clone)"));
        Assert.Equal("春季杯", Text("MainGame_o/Tab3/BtnJoinTour/Text"));

        // With alice1 removed from the players list, MyRank shows "Not joined" and the tries count
        // shows "-".
        Chain.Reset();
        ((JArray)Chain.Tour["players"]).RemoveAt(1);
        Login("alice1");
        WaitFor(() => Scene == "MainGame_o");
        Assert.Equal("Not joined", Text("MainGame_o/Tab3/MyRank/Text"));
        Assert.Equal("Tries left: -", Text("MainGame_o/Tab3/BtnJoinTour/TimesBg/Text"));
    }

    [Fact]
    public void InfoTabShowsTheTextOfTheLanguage()
    {
        Play("alice1");
        Assert.True(Player.Find("MainGame_o/Tab4/ScrollView/Viewport/Content/TextEN").activeSelf);
        Assert.False(Player.Find("MainGame_o/Tab4/ScrollView/Viewport/Content/TextCN").activeSelf);
        MgrMultiLanguage.SwitchLanguage("zh_cn");
        Assert.True(Player.Find("MainGame_o/Tab4/ScrollView/Viewport/Content/TextCN").activeSelf);
        Assert.False(Player.Find("MainGame_o/Tab4/ScrollView/Viewport/Content/TextEN").activeSelf);
    }

    [Fact]
    public void SettingsOverMainGameShowAccountPowerRecordsAndLogOut()
    {
        Play("alice1");
        Player.Click("MainGame_o/BtnSettings");
        Assert.Equal("alice1", Text("PopSettings_o/Bg/Acc"));
        Assert.Equal(GameConfig.knightsInfo.Sum(k => k.CalculateCombatPower()).ToString(), Text("PopSettings_o/Bg/CombatPower"));
        Assert.Equal("alice1 VS bob1 win", Text("PopSettings_o/Bg/TxtRecords/1"));
        Assert.Equal("alice1 VS bob1 lose", Text("PopSettings_o/Bg/TxtRecords/2"));
        Assert.True(Shown("PopSettings_o/Bg/BtnLogout"));
        // The popup slides in, so the test waits before pressing logout; logging out must clear
        // GameConfig.account and return to Menu_o.
        Player.Wait(0.5f);
        Player.Click("PopSettings_o/Bg/BtnLogout");
        WaitFor(() => Scene == "Menu_o");
        Assert.Equal("", GameConfig.account);
    }
}
