/*
 * Covers flows signed through the two wallet SDKs. WalletLogin picks a wallet and an account, and
 * tests read the requests the game sends from the Output log. While a request is pending, tests
 * edit chain rows or clear the WALLET_ACCOUNT environment variable to steer what the game reads
 * back. A failed read is expected to end in the generic error popup. The paid flags on the SDK
 * classes decide whether a simulated payment goes through.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using XLAF.Public;
using Xunit;
using static Game;

public class WalletTests
{
    [Theory]
    [InlineData("TokenPocket")]
    [InlineData("MeetOne")]
    public void WalletLoginNeedsAnApprovedActiveKey(string wallet)
    {
        WalletLogin(wallet, "alice1");
        WaitFor(() => Scene == "MainGame_o");
        Assert.Equal("alice1", GameConfig.account);
        if (wallet == "TokenPocket")
        {
            // The login request logged for this wallet carries an expired value that must lie
            // after the current Unix time.
            var expired = System.Text.RegularExpressions.Regex.Match(Output.ToString(), "\"action\": \"login\",[^}]*\"expired\": (\\d+)");
            Assert.True(long.Parse(expired.Groups[1].Value) > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        // An owner-permission login must be refused with a prompt and leave the player on the
        // menu.
        WalletLogin(wallet, "alice1@owner");
        WaitFor(() => Player.Find("Confirm_o") != null);
        Assert.Equal("Please log in with the active key.", Text("Confirm_o/Content"));
        Assert.Equal("Menu_o", Scene);

        // A null account must leave the menu as it is, with no popup.
        WalletLogin(wallet, null);
        Player.Wait(0.5f);
        Assert.Equal("Menu_o", Scene);
        Assert.Null(Player.Find("Confirm_o"));
    }

    [Theory]
    [InlineData("TokenPocket")]
    [InlineData("MeetOne")]
    public void SignUpIsSignedThroughTheChosenWallet(string wallet)
    {
        // An unknown account triggers a signup request; 2.5 s later loading has reached the status
        // step, and the new account's stat must be 0.
        WalletLogin(wallet, "newbie1");
        WaitFor(() => Output.ToString().Contains("signup"));
        Player.Wait(2.5f);
        Assert.Equal("Loading status...", Text("LoadingInfo_o/Progress"));
        WaitFor(() => Scene == "MainGame_o", 2);
        Assert.Equal(0, GameConfig.statusInfo.stat);

        WalletLogin(wallet, "newbie1");
        WaitFor(() => Scene == "LoadingInfo_o");
        // Clearing WALLET_ACCOUNT while loading is under way makes the status step fail, and the
        // game falls back to the menu.
        Environment.SetEnvironmentVariable("WALLET_ACCOUNT", null);
        WaitFor(() => Text("LoadingInfo_o/Progress") == "Failed to load status");
        WaitFor(() => Scene == "Menu_o");
    }

    [Fact]
    public void GiftIsSignedThenTicketsAndStatusAreReadAgain()
    {
        WalletLogin("TokenPocket", "alice1");
        WaitFor(() => Scene == "MainGame_o");
        Player.Click("MainGame_o/Tab1/BtnGetGift");
        WaitFor(() => MaskShown);
        Assert.Contains("\"name\": \"getgift\"", Output.ToString());
        Assert.Contains("\"no\": 3", Output.ToString());
        // Tickets and gift are changed only after the getgift request is logged, so the popup and
        // the labels check what the game reads back once the request is done.
        Chain.Row("tickets", "alice1")["tk2"] = 2;
        Chain.Row("status", "alice1")["gift"] = 3;
        WaitFor(() => Player.Find("Confirm_o") != null, 7);
        Assert.Equal("Gift received.", Text("Confirm_o/Content"));
        Assert.False(MaskShown);
        Assert.Equal("Silver Arena(2)", Text("MainGame_o/Tab2/FOH2/Text"));
        Assert.False(Player.Find("MainGame_o/Tab1/BtnGetGift").activeSelf);

        WalletLogin("TokenPocket", "alice1");
        WaitFor(() => Scene == "MainGame_o");
        Player.Click("MainGame_o/Tab1/BtnGetGift");
        WaitFor(() => Player.Find("Confirm_o") != null, 7);
        // A second claim must end in the generic error popup.
        Assert.Equal("Something went wrong, please try again later.", Text("Confirm_o/Content"));
    }

    [Fact]
    public void BuyTicketsPaysThePriceOfTheArena()
    {
        WalletLogin("MeetOne", "alice1");
        WaitFor(() => Scene == "MainGame_o");
        Player.Click("MainGame_o/TabBottom/BtnTab2");
        Player.Click("MainGame_o/TabTop/BtnBuyTickets");
        Player.Click("PopBuyTickets_o/FOH2/3");
        Assert.True(MaskShown);
        // Three Silver Arena tickets must transfer 0.3000 with this memo; while MeetSDK.paid is
        // unset the transfer fails, which clears the mask and shows an error.
        Assert.Contains("Transfer alice1 0.3000 EOS \"Buy 3 tickets for duel:2\" kntpk:buyticket:2:3", Output.ToString());
        WaitFor(() => Player.Find("Confirm_o") != null);
        Assert.False(MaskShown);
        Assert.Equal("Error", Text("Confirm_o/Title"));
        Player.Click("Confirm_o/Btn2");

        MeetSDK.paid = true;
        // Once payment succeeds, one Free Arena ticket costs 0.0001; the tickets row set
        // afterwards must be read back after the popup closes.
        Player.Click("PopBuyTickets_o/FOH5/1");
        Assert.Contains("Transfer alice1 0.0001 EOS \"Buy 1 ticket for duel:5\"", Output.ToString());
        Chain.Row("tickets", "alice1")["tk5"] = 6;
        WaitFor(() => Player.Find("Confirm_o") != null, 7);
        Assert.Equal("Tickets bought.", Text("Confirm_o/Content"));
        Assert.Null(Player.Find("PopBuyTickets_o"));
        Assert.Equal("Free Arena(6)", Text("MainGame_o/Tab2/FOH5/Text"));
    }

    [Theory]
    [InlineData(300000000, 400000000, 0, "The tournament has not begun yet.")]
    [InlineData(100000000, 200000000, 0, "The tournament is over.")]
    [InlineData(200000000, 400000000, 42, "You have no tries left in this tournament.")]
    public void TournamentEntryIsRefusedOutsideItsTimeOrWhenBlocked(int from, int to, int tourstat, string message)
    {
        // Each row sets the tournament window and the player's tourstat, and expects the matching
        // refusal text in the confirm popup.
        Chain.Reset();
        Chain.Tour["from"] = from;
        Chain.Tour["to"] = to;
        Chain.Row("status", "alice1")["tourstat"] = tourstat;
        Login("alice1");
        WaitFor(() => Scene == "MainGame_o");
        Player.Click("MainGame_o/TabBottom/BtnTab3");
        Player.Click("MainGame_o/Tab3/BtnJoinTour");
        Assert.Equal(message, Text("Confirm_o/Content"));
    }

    [Fact]
    public void TournamentEntryPaysTheFeeUnlessRegisteredThenEntersArenaSix()
    {
        WalletLogin("TokenPocket", "bob1");
        WaitFor(() => Scene == "MainGame_o");
        Player.Click("MainGame_o/TabBottom/BtnTab3");
        Player.Click("MainGame_o/Tab3/BtnJoinTour");
        // bob1 is not charged here; room 6 is chosen and the connecting tip shows at once.
        Assert.Equal("Connecting...", Text("MaskTip_o/Tip"));
        Assert.Equal("6", GameConfig.roomid);
        WaitFor(() => Player.Find("Confirm_o") != null || Text("MaskTip_o/Tip") != "Connecting...");

        WalletLogin("TokenPocket", "alice1");
        WaitFor(() => Scene == "MainGame_o");
        Player.Click("MainGame_o/TabBottom/BtnTab3");
        Player.Click("MainGame_o/Tab3/BtnJoinTour");
        // alice1 must pay the 0.5000 fee; without TP.TPSDK.paid the request ends quietly with
        // neither the tip nor a popup showing.
        Assert.Contains("\"amount\": 0.5000", Output.ToString());
        Player.Wait(0.5f);
        Assert.Null(Player.Find("MaskTip_o"));
        Assert.Null(Player.Find("Confirm_o"));

        TP.TPSDK.paid = true;
        Player.Click("MainGame_o/Tab3/BtnJoinTour");
        WaitFor(() => MaskShown);
        var status = Chain.Row("status", "alice1");
        // Removing the status row and clearing WALLET_ACCOUNT while the mask shows makes the read
        // after payment fail with the generic error.
        status.Remove();
        Environment.SetEnvironmentVariable("WALLET_ACCOUNT", null);
        WaitFor(() => Player.Find("Confirm_o") != null, 7);
        Assert.Equal("Something went wrong, please try again later.", Text("Confirm_o/Content"));
        Assert.False(MaskShown);
        Player.Click("Confirm_o/Btn2");

        ((JArray)Chain.Node.Data["eosknightspk"]["status"]).Add(status);
        // The removed row and the variable are restored, and the current log length is recorded so
        // only output written after this point is searched.
        Environment.SetEnvironmentVariable("WALLET_ACCOUNT", "alice1");
        var before = Output.ToString().Length;
        Player.Click("MainGame_o/Tab3/BtnJoinTour");
        WaitFor(() => MaskShown);
        // The tourstat set while the request is pending must be read back before the connecting
        // tip opens.
        Chain.Row("status", "alice1")["tourstat"] = 41;
        WaitFor(() => Output.ToString().Substring(before).Contains("ShowPopup MaskTip_o"), 7);
        Assert.Equal(41, GameConfig.statusInfo.tourstat);
        Assert.False(MaskShown);
    }
}
