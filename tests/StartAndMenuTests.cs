/*
 * Covers start-up, the update check and the menu. Boot starts the app with an optional data
 * directory and locale, and Serve supplies the update file the check downloads. Tests that boot
 * twice with the same directory show which choices persist: language, API endpoints and audio.
 * NewDataDir gives a fresh first run. Menu controls are driven through Player and then checked
 * against GameConfig, MgrAppData and the Output log.
 */
using UnityEngine;
using UnityEngine.UI;
using XLAF.Public;
using Xunit;
using static Game;

public class StartAndMenuTests
{
    [Fact]
    public void StartPicksLanguageOnFirstRunOnlyAndOpensCheckUpdate()
    {
        var dir = NewDataDir();
        // The first boot in an empty directory takes zh_cn from the locale; the second boot in the
        // same directory with an English locale keeps it, so the locale is read only once.
        Boot(dir, "zh_CN.UTF-8");
        Assert.Equal("zh_cn", MgrMultiLanguage.GetCurrentLanguage());
        Assert.Equal("CheckUpdate", Scene);
        Assert.False(Player.root.transform.GetChild("Mask").gameObject.activeSelf);
        Assert.Equal(StyleConfig.STYLE_OFFICIAL, MgrAppData.currStyle);

        Boot(dir, "en_US.UTF-8");
        Assert.Equal("zh_cn", MgrMultiLanguage.GetCurrentLanguage());
    }

    [Fact]
    public void UpdateCheckGoesToMenuOrOffersTheNewVersion()
    {
        ToMenu();

        // The msg value escapes its backslash once more, so after JSON parsing it holds a
        // backslash followed by n, which must show as a real line break.
        Serve("/ck.json", "{\"ver\": \"9.9.9\", \"mustupdate\": false, \"url\": \"http://127.0.0.1/new.apk\", \"msgs\": {\"en_us\": {\"title\": \"New\", \"msg\": \"a\\\\nb\"}}}");
        Boot();
        WaitFor(() => Player.Find("Confirm_o") != null);
        Assert.Equal("New", Text("Confirm_o/Title"));
        Assert.Equal("a" + System.Environment.NewLine + "b", Text("Confirm_o/Content"));
        // With mustupdate false, Btn2 is hidden, Btn1 opens the download URL and stays on
        // CheckUpdate with a notice, and Btn3 reads Skip and leads to the menu.
        Assert.False(Shown("Confirm_o/Btn2"));
        Player.Click("Confirm_o/Btn1");
        Assert.Contains("Application.OpenURL http://127.0.0.1/new.apk", Output.ToString());
        Assert.Equal("Downloading the new version...", Text("CheckUpdate/Text"));

        Boot();
        WaitFor(() => Player.Find("Confirm_o") != null);
        Assert.Equal("Skip", Text("Confirm_o/Btn3/Text"));
        Player.Click("Confirm_o/Btn3");
        Assert.Equal("Menu_o", Scene);

        // With mustupdate true, Btn3 reads Exit and quits the app, leaving the scene on
        // CheckUpdate.
        Serve("/ck.json", "{\"ver\": \"9.9.9\", \"mustupdate\": true}");
        Boot();
        WaitFor(() => Player.Find("Confirm_o") != null);
        Assert.Equal("Exit", Text("Confirm_o/Btn3/Text"));
        Player.Click("Confirm_o/Btn3");
        Assert.Contains("Application.Quit", Output.ToString());
        Assert.Equal("CheckUpdate", Scene);
    }

    [Fact]
    public void UnreachableOrBrokenUpdateServerShowsTheErrorThenMenu()
    {
        Boot();
        // The URL is changed after Boot, so the check is expected to read it only later; both the
        // free port and the HTML body must end in the same error text followed by the menu.
        GameConfig.checkUpdateUrl = "http://127.0.0.1:" + FreePort() + "/ck.json";
        WaitFor(() => Text("CheckUpdate/Text") == "Update check failed");
        WaitFor(() => Scene == "Menu_o");

        Serve("/ck.json", "<html>502 Bad Gateway</html>");
        Boot();
        WaitFor(() => Text("CheckUpdate/Text") == "Update check failed");
        WaitFor(() => Scene == "Menu_o");
    }

    [Fact]
    public void ApiEndpointsAreAddedSelectedDeletedAndKept()
    {
        var dir = NewDataDir();
        ToMenu(dir);
        var dropdown = Player.Find("Menu_o/Top2/Dropdown").GetComponent<Dropdown>();
        foreach (var name in new[] { "one", "", "two" })
        {
            // Each pass opens the add popup from the dropdown; an empty name still closes it but
            // adds nothing, and the server text is stored without its surrounding spaces and
            // trailing slashes.
            Player.Select("Menu_o/Top2/Dropdown", dropdown.options.Count);
            Player.Type("InputAPIEndpoint_o/Background/InputField", name);
            Player.Type("InputAPIEndpoint_o/Background/InputServer", " http://127.0.0.1:9/" + name + "// ");
            Player.Click("InputAPIEndpoint_o/Background/BtnOK");
            Assert.Null(Player.Find("InputAPIEndpoint_o"));
        }
        Assert.Equal(new[] { "one", "two", "Add API Endpoint" }, dropdown.options.Select(o => o.text));
        // The newest endpoint is selected after adding it; index 1 is two, because the empty name
        // was dropped.
        Assert.Equal(1, dropdown.value);
        Assert.Equal("http://127.0.0.1:9/two", GameConfig.currApiUrl);
        Assert.True(Shown("Menu_o/Top2/BtnDeleteDropDown"));

        Player.Select("Menu_o/Top2/Dropdown", 0);
        Assert.Equal("http://127.0.0.1:9/one", GameConfig.currApiUrl);
        Player.Click("Menu_o/Top2/BtnDeleteDropDown");
        Assert.Equal("Delete the API endpoint one?", Text("Confirm_o/Content"));
        Player.Click("Confirm_o/Btn1");
        Assert.Equal(new[] { "two" }, MgrAppData.apiEndpoints.Select(e => e.shortName));

        // The selection is left at an index that no longer names an endpoint and the URL is
        // cleared, yet a new boot in the same directory must restore the list and two's URL.
        MgrAppData.currSelectedApi = 1;
        GameConfig.currApiUrl = "";
        ToMenu(dir);
        Assert.Equal(new[] { "two", "Add API Endpoint" }, Player.Find("Menu_o/Top2/Dropdown").GetComponent<Dropdown>().options.Select(o => o.text));
        Assert.Equal("http://127.0.0.1:9/two", GameConfig.currApiUrl);
    }

    [Fact]
    public void ServerDropdownSetsThePkServerFromTheSettings()
    {
        ToMenu();
        GameConfig.pkServerIp = "";
        Player.Select("Menu_o/Top3/Dropdown", 1);
        // Server index 1 takes its address from the server.US-Atlanta entry of the app config.
        Assert.Equal(MgrAppConfig.GetString("server.US-Atlanta", ""), GameConfig.pkServerIp);
        Assert.Equal(1, MgrAppData.currSelectedServer);
    }

    [Fact]
    public void TestAccountStoresTheTrimmedAccountAndStartsLoading()
    {
        ToMenu();
        Player.Click("Menu_o/TempLogin");
        // The typed account has surrounding spaces, which must be trimmed before it is stored and
        // loading starts.
        Player.Type("InputAccount_o/Background/InputField", "  alice1  ");
        Player.Click("InputAccount_o/Background/BtnOK");
        Assert.Equal("alice1", GameConfig.account);
        Assert.Equal("LoadingInfo_o", Scene);
        Assert.Null(Player.Find("InputAccount_o"));
    }

    [Fact]
    public void SettingsPopupSlidesInThenSwitchesLanguageAudioAndStyle()
    {
        var dir = NewDataDir();
        ToMenu(dir);
        Player.Click("Menu_o/BtnSettings");
        Assert.False(Shown("PopSettings_o/Bg/BtnLogout"));
        // In a fresh directory the first music click turns systemMusic on; the second turns it off
        // again and the sound click turns sound off.
        Player.Click("PopSettings_o/Bg/BtnMusic");
        Assert.True(XLAFDataManagerImpl.systemMusic);

        Player.Wait(1.1f);
        Player.Click("PopSettings_o/Bg/BtnMusic");
        Player.Wait(1.1f);
        Player.Click("PopSettings_o/Bg/BtnSound");
        Player.Wait(0.3f);
        // The switch knobs at x -20 mark the off position for both toggles.
        Assert.Equal(-20f, Player.Find("PopSettings_o/Bg/BtnMusic/Image").transform.localPosition.x);
        Assert.Equal(-20f, Player.Find("PopSettings_o/Bg/BtnSound/Image").transform.localPosition.x);
        Assert.Contains("MgrAudio: music stopped", Output.ToString());
        // With the log cleared, playing a sound and music must write nothing from MgrAudio while
        // both are off.
        Output.GetStringBuilder().Clear();
        MgrAudio.PlaySound("s_click.mp3");
        MgrAudio.PlayMusic("m_bgm.mp3", 1, 1, true);
        Assert.DoesNotContain("MgrAudio", Output.ToString());

        // Option 0 of DPLanguage is Chinese, and both the menu behind the popup and the popup
        // itself relabel at once.
        Player.Select("PopSettings_o/Bg/DPLanguage", 0);
        Assert.Equal("EOS API 节点", Text("Menu_o/Top2/Text"));
        Assert.Equal("语言", Text("PopSettings_o/Bg/TextLanguage"));

        Player.Wait(1.1f);
        Player.Click("PopSettings_o/Bg/BtnExit");
        WaitFor(() => Player.Find("PopSettings_o") == null);

        // The audio settings persist in the data directory, and the sound knob reopens in the off
        // position.
        ToMenu(dir);
        Assert.False(XLAFDataManagerImpl.systemMusic);
        Assert.False(XLAFDataManagerImpl.systemSound);
        Player.Click("Menu_o/BtnSettings");
        Assert.Equal(-20f, Player.Find("PopSettings_o/Bg/BtnSound/Image").transform.localPosition.x);
        Player.Wait(0.5f);
        // Confirming the style change passes through ChangeStyle into Menu_s and leaves the
        // special style active.
        Player.Click("PopSettings_o/Bg/BtnStyle");
        Player.Click("Confirm_o/Btn1");
        WaitFor(() => Scene == "ChangeStyle");
        WaitFor(() => Scene == "Menu_s");
        Assert.False(StyleConfig.isOfficial);
    }

    [Fact]
    public void LoadingMaskCyclesItsDotsWhileShown()
    {
        ToMenu();
        var mask = Player.root.transform.GetChild("Mask").gameObject;
        GameConfig.mgrPockets.ShowMask();
        Player.Wait(0.1f);
        var text = mask.transform.GetChild<Text>("Text");
        // The dots are checked at set times: six dots 0.1 s after ShowMask, one dot 1.1 s later,
        // two dots after one more second.
        Assert.Equal("......", text.text);
        Player.Wait(1.1f);
        Assert.Equal(".", text.text);
        Player.Wait(1f);
        Assert.Equal("..", text.text);
    }
}
