/*
 * Drives the TokenPocket wallet SDK for login, EOS transfers (tickets, tournament entry) and
 * contract pushes (sign-up, gift). Each request method first stores its callback through the base
 * class and sets currActionUUID. It then either builds the request as JSON text for the SDK on
 * Android, or fills the matching TP request object on iOS. Replies arrive in the private on…
 * handlers. These parse the reply with Newtonsoft.Json, judge success, and wrap the raw text in
 * PocketAuthData or PocketBaseData. They then invoke the stored callback, chosen by currActionUUID
 * or, for Android pushes, by the returned actionId.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using System;
using TP;
using TPSDKSpace.TPObject;
using UnityEngine;
using XLAF.Public;

public class TokenPocket : PocketImpl {
    /// <summary>
    /// Created in Init; every Android request below goes through it.
    /// </summary>
    private TPSDK tokenPocketAndroid;
    private TPSDKSpace.TPSDKMain.TPSDK tokenPocketIOS;

    public override void Init()
    {
        // Sets currPlatform, which the isAndroid and isIOS checks in every request depend on.
        base.Init();

        //android    
        tokenPocketAndroid = new TPSDK(gameObject.name);
    }

    /// <summary>
    /// The reply is handled by onTpAuthLogin on Android or by OnTPCallbackIOS on iOS.
    /// </summary>
    public override void AuthLogin(Action<PocketAuthData> callback)
    {
        base.AuthLogin(callback);
        // Set before sending so that OnTPCallbackIOS, which routes on this tag, treats the reply
        // as a login.
        currActionUUID = "tp_auth";
        if (isAndroid) {
            // The login request is built as a literal JSON text, with the expiredTimestamp that
            // every other request carries.
            String loginJsonString = "{\n" +
                                     " \"protocol\": \"TokenPocket\",\n" +
                                     " \"version\": \"1.0\",\n" +
                                     " \"dappName\": \"EOSKnights PK\",\n" +
                                     " \"dappIcon\": \"https://dapp.example/pk/icon.png\",\n" +
                                     " \"action\": \"login\",\n" +
                                     " \"actionId\": \"tp_auth\",\n" +
                                     " \"callbackUrl\": \"\",\n" +
                                     " \"expired\": " + expiredTimestamp + ",\n" +
                                     " \"memo\": \"EOSKnights PK\"\n" +
                                     "}";
            tokenPocketAndroid.authLogin(loginJsonString);
        } else if (isIOS) {
            // Carries the same dapp name, icon and action id as the Android text; no expiry is set
            // on this object.
            TPLoginObj loginObj = new TPLoginObj();
            loginObj.dappName = "EOSKnights PK";
            loginObj.dappIcon = "https://dapp.example/pk/icon.png";
            loginObj.actionId = "tp_auth";
        }
    }

    public override void BuyTickets(string amount, string memo, string desc, Action<PocketBaseData> callback)
    {
        base.BuyTickets(amount, memo, desc, callback);
        // On Android both transfer kinds share onTpTransfer, so this tag is what tells a ticket
        // reply from a tournament reply.
        currActionUUID = "tp_buytk";
        if (isAndroid) {
            // amount is written as a bare JSON number, such as 0.0200, and precision 4 declares
            // its four decimals. memo goes in as dappData, and the sender is GameConfig.account.
            String transferJsonString = "{\n" +
                                        "\t\"protocol\": \"TokenPocket\",\n" +
                                        "\t\"version\": \"1.0\",\n" +
                                        "\t\"dappName\": \"EOSKnights PK\",\n" +
                                        "\t\"dappIcon\": \"https://dapp.example/pk/icon.png\",\n" +
                                        "\t\"action\": \"transfer\",\n" +
                                        "\t\"from\": \"" + GameConfig.account + "\",\n" +
                                        "\t\"to\": \"eosknightspk\",\n" +
                                        "\t\"amount\": " + amount + ",\n" +
                                        "\t\"contract\": \"eosio.token\",\n" +
                                        "\t\"symbol\": \"EOS\",\n" +
                                        "\t\"precision\": 4,\n" +
                                        "\t\"dappData\": \"" + memo + "\",\n" +
                                        "\t\"desc\": \"" + desc + "\",\n" +
                                        "\t\"expired\": " + expiredTimestamp + "\n" +
                                        "}";
            // The reply is handled by onTpTransfer.
            tokenPocketAndroid.transfer(transferJsonString);
        } else if (isIOS) {
            // Takes the same values as the Android text, but memo goes under its own field name
            // and precision is the string "4".
            TPTransferObj transferObj = new TPTransferObj();
            transferObj.dappName = "EOSKnights PK";
            transferObj.dappIcon = "https://dapp.example/pk/icon.png";
            transferObj.from = GameConfig.account;
            transferObj.to = "eosknightspk";
            transferObj.memo = memo;
            transferObj.expired = expiredTimestamp;
            transferObj.amount = amount;
            transferObj.symbol = "EOS";
            transferObj.contract = "eosio.token";
            transferObj.precision = "4";
            transferObj.actionId = "tp_buytk";
        }
    }

    public override void SignUp(Action<PocketBaseData> callback)
    {
        base.SignUp(callback);
        // Still needed even though the Android reply routes by actionId, because the iOS handler
        // routes on this tag.
        currActionUUID = "tp_signup";
        if (isAndroid) {
            // Pushes the game contract's signup action, authorized by the player's active
            // permission. Its data is only the sender's account. The actionId in this text comes
            // back in the reply.
            String pushTransactionJsonString = "{\n" +
                                               "\t\"dappName\": \"EOSKnights PK\",\n" +
                                               "\t\"actionId\": \"tp_signup\",\n" +
                                               "\t\"dappIcon\": \"https://dapp.example/pk/icon.png\",\n" +
                                               "\t\"action\": \"pushTransaction\",\n" +
                                               "\t\"actions\": [{\n" +
                                               "\t\t\"account\": \"eosknightspk\",\n" +
                                               "\t\t\"name\": \"signup\",\n" +
                                               "\t\t\"authorization\": [{\n" +
                                               "\t\t\t\"actor\": \"" + GameConfig.account + "\",\n" +
                                               "\t\t\t\"permission\": \"active\"\n" +
                                               "\t\t}],\n" +
                                               "\t\t\"data\": {\n" +
                                               "\t\t\t\"from\": \"" + GameConfig.account + "\"\n" +
                                               "\t\t}\n" +
                                               "\t}],\n" +
                                               "\t\"expired\": \"" + expiredTimestamp + "\"\n" +
                                               "}";
            // The reply is handled by onTpPushTransaction.
            tokenPocketAndroid.pushTransaction(pushTransactionJsonString);
        } else if (isIOS) {
            TPPushTransactionObj pushTransactionObj = new TPPushTransactionObj();
            pushTransactionObj.dappName = "EOSKnights PK";
            pushTransactionObj.dappIcon = "https://dapp.example/pk/icon.png";
            pushTransactionObj.actionId = "tp_signup";
            pushTransactionObj.expired = expiredTimestamp;
            // Holds the same actions array as the Android text, as a single JSON string.
            pushTransactionObj.actions = "[{\"account\": \"eosknightspk\",\"name\": \"signup\",\"authorization\": [{\"actor\": \"" + GameConfig.account + "\",\"permission\": \"active\"}],\"data\": {\"from\": \"" + GameConfig.account + "\"}}]";
        }
    }

    public override void GetGift(Action<PocketBaseData> callback)
    {
        base.GetGift(callback);
        // Same request shape as SignUp, but it calls getgift and adds GameConfig.giftsInfo.no as a
        // bare JSON number in the action data.
        currActionUUID = "tp_getgift";
        if (isAndroid) {
            String pushTransactionJsonString = "{\n" +
                                               "\t\"dappName\": \"EOSKnights PK\",\n" +
                                               "\t\"actionId\": \"tp_getgift\",\n" +
                                               "\t\"dappIcon\": \"https://dapp.example/pk/icon.png\",\n" +
                                               "\t\"action\": \"pushTransaction\",\n" +
                                               "\t\"actions\": [{\n" +
                                               "\t\t\"account\": \"eosknightspk\",\n" +
                                               "\t\t\"name\": \"getgift\",\n" +
                                               "\t\t\"authorization\": [{\n" +
                                               "\t\t\t\"actor\": \"" + GameConfig.account + "\",\n" +
                                               "\t\t\t\"permission\": \"active\"\n" +
                                               "\t\t}],\n" +
                                               "\t\t\"data\": {\n" +
                                               "\t\t\t\"from\": \"" + GameConfig.account + "\",\n" +
                                               "\t\t\t\"no\": " + GameConfig.giftsInfo.no + "\n" +
                                               "\t\t}\n" +
                                               "\t}],\n" +
                                               "\t\"expired\": \"" + expiredTimestamp + "\"\n" +
                                               "}";
            tokenPocketAndroid.pushTransaction(pushTransactionJsonString);
        } else if (isIOS) {
            TPPushTransactionObj pushTransactionObj = new TPPushTransactionObj();
            pushTransactionObj.dappName = "EOSKnights PK";
            pushTransactionObj.dappIcon = "https://dapp.example/pk/icon.png";
            pushTransactionObj.actionId = "tp_getgift";
            pushTransactionObj.expired = expiredTimestamp;
            pushTransactionObj.actions = "[{\"account\": \"eosknightspk\",\"name\": \"getgift\",\"authorization\": [{\"actor\": \"" + GameConfig.account + "\",\"permission\": \"active\"}],\"data\": {\"from\": \"" + GameConfig.account + "\",\"no\": " + GameConfig.giftsInfo.no + "}}]";
        }
    }

    public override void JoinTour(string amount, string memo, string desc, System.Action<PocketBaseData> callback)
    {
        // Sends the same transfer as BuyTickets. Only the tag differs, and it routes the reply to
        // joinTourCallback instead.
        base.JoinTour(amount, memo, desc, callback);
        currActionUUID = "tp_jointour";
        if (isAndroid) {
            String transferJsonString = "{\n" +
                                        "\t\"protocol\": \"TokenPocket\",\n" +
                                        "\t\"version\": \"1.0\",\n" +
                                        "\t\"dappName\": \"EOSKnights PK\",\n" +
                                        "\t\"dappIcon\": \"https://dapp.example/pk/icon.png\",\n" +
                                        "\t\"action\": \"transfer\",\n" +
                                        "\t\"from\": \"" + GameConfig.account + "\",\n" +
                                        "\t\"to\": \"eosknightspk\",\n" +
                                        "\t\"amount\": " + amount + ",\n" +
                                        "\t\"contract\": \"eosio.token\",\n" +
                                        "\t\"symbol\": \"EOS\",\n" +
                                        "\t\"precision\": 4,\n" +
                                        "\t\"dappData\": \"" + memo + "\",\n" +
                                        "\t\"desc\": \"" + desc + "\",\n" +
                                        "\t\"expired\": " + expiredTimestamp + "\n" +
                                        "}";
            tokenPocketAndroid.transfer(transferJsonString);
        } else if (isIOS) {
            TPTransferObj transferObj = new TPTransferObj();
            transferObj.dappName = "EOSKnights PK";
            transferObj.dappIcon = "https://dapp.example/pk/icon.png";
            transferObj.from = GameConfig.account;
            transferObj.to = "eosknightspk";
            transferObj.memo = memo;
            transferObj.expired = expiredTimestamp;
            transferObj.amount = amount;
            transferObj.symbol = "EOS";
            transferObj.contract = "eosio.token";
            transferObj.precision = "4";
            transferObj.actionId = "tp_jointour";
        }
    }

    /// <summary>
    /// Android login reply. The outer JSON's "data" entry is turned back into text and parsed
    /// again, so it works whether it arrives as a nested object or as an embedded JSON string.
    /// </summary>
    private void onTpAuthLogin(String data)
    {
        Log.Debug("TP onTpAuthLogin", data);
        PocketAuthData respData;
        bool isSucceed;

        try {
            JContainer respJO = JsonConvert.DeserializeObject<JContainer>(data);
            JContainer dataJO = JsonConvert.DeserializeObject<JContainer>(respJO["data"].ToString());
            // Success needs both a non-empty wallet and a non-empty sign. A missing key yields
            // null, and the ToString call then throws into the catch below.
            isSucceed = !String.IsNullOrEmpty(dataJO["wallet"].ToString()) && !String.IsNullOrEmpty(dataJO["sign"].ToString());
            respData = new PocketAuthData();
            respData.isSucceed = isSucceed;
            respData.rawData = data;
            // True only when the first listed permission is "active". An absent or empty
            // permissions list throws, so even a reply with wallet and sign is then reported as
            // failed.
            respData.isActiveKey = dataJO["permissions"][0].ToString().Equals("active");
            respData.account = dataJO["wallet"].ToString();
            respData.sign = dataJO["sign"].ToString();

            // This call sits inside the try, so an exception thrown by the callback is caught and
            // the callback runs again with a failed result.
            if (authCallback != null) {
                authCallback(respData);
            }

        } catch {
            // Any failure gives a result with isSucceed false and empty account, sign and rawData.
            respData = new PocketAuthData();
            respData.isSucceed = false;

            if (authCallback != null) {
                authCallback(respData);
            }
        }
    }

    /// <summary>
    /// Android transfer reply, shared by ticket purchase and tournament entry. Unlike the login
    /// handler it has no try, so malformed JSON or a missing key throws out of this method and no
    /// callback runs.
    /// </summary>
    private void onTpTransfer(String data)
    {

        JContainer respJO = JsonConvert.DeserializeObject<JContainer>(data);
        JContainer dataJO = JsonConvert.DeserializeObject<JContainer>(respJO["data"].ToString());
        PocketBaseData respData;
        bool isSucceed;

        Log.Debug("TP onTpTransfer", dataJO["result"].ToString(), respJO["ret"].ToString());
        Log.Debug("TP onTpTransfer2:", dataJO["result"].ToString().Equals("1"), respJO["ret"].ToString().Equals("1"));

        // Success needs both the inner result and the outer ret to read "1".
        isSucceed = dataJO["result"].ToString().Equals("1") && respJO["ret"].ToString().Equals("1");
        respData = new PocketBaseData();
        respData.isSucceed = isSucceed;
        respData.rawData = data;

        // Routed by the last tag set, not by anything in the reply. If JoinTour is called before a
        // BuyTickets reply arrives, that reply goes to joinTourCallback. Any other tag drops the
        // result.
        switch (currActionUUID) {
            case "tp_buytk":
                if (buyTicketsCallback != null) {
                    buyTicketsCallback(respData);
                }
                break;
            case "tp_jointour":
                if (joinTourCallback != null) {
                    joinTourCallback(respData);
                }
                break;
        }
    }

    /// <summary>
    /// Handles the Android push-transaction reply. It routes by the actionId returned in the
    /// response, the id that the request sent ("tp_signup" or "tp_getgift"), not by currActionUUID.
    /// </summary>
    private void onTpPushTransaction(String data)
    {
        Log.Debug("TP onTpPushTransaction", data);
        JContainer respJO = JsonConvert.DeserializeObject<JContainer>(data);
        JContainer dataJO = JsonConvert.DeserializeObject<JContainer>(respJO["data"].ToString());
        PocketBaseData respData;
        bool isSucceed;

        // Same success rule as onTpTransfer: the inner result and the outer ret must both be "1".
        isSucceed = dataJO["result"].ToString().Equals("1") && respJO["ret"].ToString().Equals("1");
        respData = new PocketBaseData();
        respData.isSucceed = isSucceed;
        respData.rawData = data;

        // An actionId other than the two below drops the result, and a missing one throws before
        // any callback runs.
        switch (dataJO["actionId"].ToString()) {
            case "tp_signup":
                if (signupCallback != null) {
                    signupCallback(respData);
                }
                break;
            case "tp_getgift":
                if (getGiftCallback != null) {
                    getGiftCallback(respData);
                }
                break;
        }
    }

    /// <summary>
    /// iOS reply for every request kind. The typed TPResponse supplies result and sign. The raw
    /// JSON is parsed only for the wallet field, and routing uses currActionUUID.
    /// </summary>
    private void OnTPCallbackIOS(TPResponse resp, String srcJSONString)
    {

        Debug.LogFormat("TPIOS_TPResponse=\n---------\nresult={0}, \naction={1}, \nsign={2}, \ntxId={3}, \nref={4}, \nwallet={5}\n---------", resp.result, resp.action, resp.sign, resp.txId, resp.Ref, resp.wallet);
        Debug.Log(srcJSONString);


        // Shared by all non-login cases; its rawData is set once here.
        PocketBaseData respData = new PocketBaseData();
        respData.rawData = srcJSONString;

        try {
            JContainer respJO = JsonConvert.DeserializeObject<JContainer>(srcJSONString);
            switch (currActionUUID) {
                case "tp_auth":
                    PocketAuthData resAuthData = new PocketAuthData();
                    // Success reads wallet from the raw JSON but sign from resp. isActiveKey is
                    // never set on this path, so it stays false.
                    resAuthData.isSucceed = !String.IsNullOrEmpty(respJO["wallet"].ToString()) && !String.IsNullOrEmpty(resp.sign);
                    resAuthData.rawData = srcJSONString;
                    resAuthData.account = respJO["wallet"].ToString();
                    resAuthData.sign = resp.sign;

                    if (authCallback != null) {
                        authCallback(resAuthData);
                    }
                    break;
                case "tp_buytk":
                    // Every non-login case uses the same rule: TPRespResultSuccess and a non-empty
                    // sign.
                    respData.isSucceed = (resp.result == TPRespResult.TPRespResultSuccess) && !String.IsNullOrEmpty(resp.sign);
                    if (buyTicketsCallback != null) {
                        buyTicketsCallback(respData);
                    }
                    break;
                case "tp_signup":
                    respData.isSucceed = (resp.result == TPRespResult.TPRespResultSuccess) && !String.IsNullOrEmpty(resp.sign);
                    if (signupCallback != null) {
                        signupCallback(respData);
                    }
                    break;
                case "tp_getgift":
                    respData.isSucceed = (resp.result == TPRespResult.TPRespResultSuccess) && !String.IsNullOrEmpty(resp.sign);
                    if (getGiftCallback != null) {
                        getGiftCallback(respData);
                    }
                    break;
                case "tp_jointour":
                    respData.isSucceed = (resp.result == TPRespResult.TPRespResultSuccess) && !String.IsNullOrEmpty(resp.sign);
                    if (joinTourCallback != null) {
                        joinTourCallback(respData);
                    }
                    break;
            }
        } catch {
            // Any exception, including a missing wallet key or malformed JSON, is reported as a
            // failed login through authCallback, whatever request was pending.
            Debug.Log("TP Login Error");
            PocketAuthData respAuthData = new PocketAuthData();
            respAuthData.rawData = srcJSONString;

            respAuthData.isSucceed = false;
            authCallback(respAuthData);
        }
    }
}
