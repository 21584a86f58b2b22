/*
 * Sends a PocketImpl's wallet actions through a MeetSDK object on Android. Each public action
 * calls its base method, stores a tag in currActionUUID, then asks the SDK to authorize, transfer
 * or push a transaction. The SDK's reply arrives later as a JSON string in OnMeetOneCallback, or
 * in OnMeetOneCallbackIOS, which forwards to it. The stored tag picks which inherited callback
 * gets the result, so a reply is matched to whatever tag is current when it arrives. Init must run
 * before any Android action, because it creates the SDK object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using XLAF.Public;

public class MeetOne : PocketImpl
{
    MeetSDK meetoneAndroid;
    MEETONEIOS.MeetOneSDK meetoneIOS;

    public override void Init()
    {
        base.Init();
        meetoneAndroid = new MeetSDK(gameObject.name);
    }

    public override void AuthLogin(Action<PocketAuthData> callback)
    {
        base.AuthLogin(callback);
        // The tag must be set before the SDK call, since OnMeetOneCallback reads it to send the
        // reply to authCallback.
        currActionUUID = "m1_auth";
        if (isAndroid)
        {
            MeetOneAuthLoginAndroid();
        }
        else if (isIOS)
        {
            MeetOneAuthLoginIOS();
        }
    }

    public override void BuyTickets(string amount, string memo, string desc, Action<PocketBaseData> callback)
    {
        base.BuyTickets(amount, memo, desc, callback);
        currActionUUID = "m1_tran";
        if (isAndroid)
        {
            // The arguments are account, amount, desc, memo, so desc comes before memo here,
            // unlike in this method's own parameter list.
            meetoneAndroid.Transfer(GameConfig.account, amount, desc, memo);
        }
        else if (isIOS)
        {

        }
    }

    public override void SignUp(Action<PocketBaseData> callback)
    {
        base.SignUp(callback);
        currActionUUID = "m1_signup";
        if (isAndroid)
        {
            // Builds one contract action as JSON text: the signup action, authorized by
            // GameConfig.account with its active permission, with that account as the from field.
            // The account is inserted without escaping, so it has to be a plain account name.
            var eosABI = "{" +
                "\"account\":\"eosknightspk\"," +
                "\"name\":\"signup\"," +
                "\"authorization\":[{" +
                "\"actor\":\"" + GameConfig.account + "\", " +
                "\"permission\":\"active\"" +
                "}]," +
                "\"data\":{" +
                "\"from\":\"" + GameConfig.account + "\"" +
                "}" +
                "}";
            meetoneAndroid.pushTransaction(GameConfig.account, "Sign Up", eosABI, currActionUUID);
        }
        else if (isIOS)
        {

        }
    }

    public override void GetGift(Action<PocketBaseData> callback)
    {
        base.GetGift(callback);
        currActionUUID = "m1_getgift";
        if (isAndroid)
        {
            // Same shape as the signup action plus a no field written without quotes, so the
            // ToString of GameConfig.giftsInfo.no becomes a JSON number.
            var eosABI = "{" +
                "\"account\":\"eosknightspk\"," +
                "\"name\":\"getgift\"," +
                "\"authorization\":[{" +
                "\"actor\":\"" + GameConfig.account + "\", " +
                "\"permission\":\"active\"" +
                "}]," +
                "\"data\":{" +
                "\"from\":\"" + GameConfig.account + "\"," +
                "\"no\":" + GameConfig.giftsInfo.no + "" +
                "}" +
                "}";
            XLAF.Public.Log.Debug("GetGift=>", eosABI);
            meetoneAndroid.pushTransaction(GameConfig.account, "Get Gift", eosABI, currActionUUID);
        }
        else if (isIOS)
        {

        }
    }

    public override void JoinTour(string amount, string memo, string desc, Action<PocketBaseData> callback)
    {
        base.JoinTour(amount, memo, desc, callback);
        currActionUUID = "m1_jointour";
        if (isAndroid)
        {
            // Same transfer as BuyTickets. Only the tag differs, and that is what sends the reply
            // to joinTourCallback instead of buyTicketsCallback.
            meetoneAndroid.Transfer(GameConfig.account, amount, desc, memo);
        }
        else if (isIOS)
        {
            
        }
    }

    void OnMeetOneCallback(string data)
    {
        Log.Debug("OnMeetOneCallback==>", currActionUUID, data);
        var bd = new PocketBaseData();
        bd.rawData = data;
        try
        {
            // A missing key makes the indexer return null and the following ToString throw, and
            // bool.Parse throws on anything but true or false. All of these land in the catch
            // block, which reports failure for the same tag.
            var resp = JsonConvert.DeserializeObject<JContainer>(data);

            // A tag that matches none of the cases invokes no callback.
            switch (currActionUUID)
            {
                case "m1_auth":
                    var ad = new PocketAuthData();
                    // Success needs all three: message exactly "Success", a non-empty signature
                    // and code "0". Example: message "Success" with code "1" gives false, but the
                    // account fields are still filled if they parse.
                    ad.isSucceed = ("Success".Equals(resp["message"].ToString())
                                    && !string.IsNullOrEmpty(resp["data"]["signature"].ToString())
                                    && ("0".Equals(resp["code"].ToString())));
                    ad.rawData = data;
                    ad.isActiveKey = bool.Parse(resp["data"]["isActive"].ToString());
                    ad.account = resp["data"]["account"].ToString();
                    ad.sign = resp["data"]["signature"].ToString();
                    authCallback?.Invoke(ad);
                    break;
                case "m1_tran":
                    // For transactions the proof is the first entry of
                    // data.transaction.signatures. An empty array throws on [0] and is reported as
                    // failure.
                    bd.isSucceed = ("Success".Equals(resp["message"].ToString())
                                    && !string.IsNullOrEmpty(resp["data"]["transaction"]["signatures"][0].ToString())
                                    && ("0".Equals(resp["code"].ToString())));
                    buyTicketsCallback?.Invoke(bd);
                    break;
                case "m1_signup":
                    bd.isSucceed = ("Success".Equals(resp["message"].ToString())
                                    && !string.IsNullOrEmpty(resp["data"]["transaction"]["signatures"][0].ToString())
                                    && ("0".Equals(resp["code"].ToString())));
                    signupCallback?.Invoke(bd);
                    break;
                case "m1_getgift":
                    bd.isSucceed = ("Success".Equals(resp["message"].ToString())
                                    && !string.IsNullOrEmpty(resp["data"]["transaction"]["signatures"][0].ToString())
                                    && ("0".Equals(resp["code"].ToString())));
                    getGiftCallback?.Invoke(bd);
                    break;
                case "m1_jointour":
                    bd.isSucceed = ("Success".Equals(resp["message"].ToString())
                                    && !string.IsNullOrEmpty(resp["data"]["transaction"]["signatures"][0].ToString())
                                    && ("0".Equals(resp["code"].ToString())));
                    joinTourCallback?.Invoke(bd);
                    break;
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning(e);
            bd.isSucceed = false;

            switch (currActionUUID)
            {
                case "m1_auth":
                    // A new auth object is built because the one from the try block may be only
                    // partly filled. Only rawData and the false flag are set on it.
                    var ad = new PocketAuthData();
                    ad.isSucceed = false;
                    ad.rawData = data;
                    authCallback?.Invoke(ad);
                    break;
                case "m1_tran":
                    buyTicketsCallback?.Invoke(bd);
                    break;
                case "m1_signup":
                    signupCallback?.Invoke(bd);
                    break;
                case "m1_getgift":
                    getGiftCallback?.Invoke(bd);
                    break;
                case "m1_jointour":
                    joinTourCallback?.Invoke(bd);
                    break;
            }
        }
    }

    void MeetOneAuthLoginAndroid()
    {
        meetoneAndroid.Authorize();
    }

    void OnMeetOneCallbackIOS(string data)
    {
        UnityEngine.Debug.Log("OnMeetOneCallbackIOS==>" + data);
        OnMeetOneCallback(data);
    }

    void MeetOneAuthLoginIOS()
    {
        
    }
}
