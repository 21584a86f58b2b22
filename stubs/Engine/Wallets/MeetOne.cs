// Stand-in for the MeetOne wallet app and its SDK (a sign-in and payment service, not rebuilt):
// each call is printed and answered on the next frame with OnMeetOneCallback on the GameObject
// named at construction. Approved as WALLET_ACCOUNT like TokenPocket; a transfer is answered unpaid
// unless a test sets paid.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class MeetSDK
{
    /// <summary>Only a test's own call sets this.</summary>
    public static bool paid;

    private readonly string gameObjectName;

    public MeetSDK(string gameObjectName) { this.gameObjectName = gameObjectName; }

    private void Answer(string call, bool ok, JObject data)
    {
        Console.WriteLine("MeetOne: " + call);
        var reply = (ok
            ? new JObject { ["code"] = 0, ["message"] = "Success", ["data"] = data }
            : new JObject { ["code"] = 1, ["message"] = "Cancel", ["data"] = new JObject() }).ToString(Formatting.None);
        Console.WriteLine("MeetOne: answers " + reply);
        Player.Post(() => GameObject.Find(gameObjectName).SendMessage("OnMeetOneCallback", reply));
    }

    private static JObject Signed(string actionId)
    {
        return new JObject
        {
            ["actionId"] = actionId,
            ["transaction"] = new JObject { ["signatures"] = new JArray("SIG_K1_" + Guid.NewGuid().ToString("N")) }
        };
    }

    public void Authorize()
    {
        var signer = TP.TPSDK.Signer();
        Answer("Authorize", signer != null, signer == null ? null : new JObject
        {
            ["account"] = signer[0],
            ["isActive"] = signer[1] == "active",
            ["signature"] = "SIG_K1_" + Guid.NewGuid().ToString("N")
        });
    }

    public void Transfer(string from, string amount, string desc, string memo)
    {
        Answer(string.Format("Transfer {0} {1} EOS \"{2}\" {3}", from, amount, desc, memo), paid && TP.TPSDK.Signer() != null, Signed(""));
    }

    public void pushTransaction(string account, string desc, string action, string actionId)
    {
        Answer(string.Format("pushTransaction {0} \"{1}\" {2} {3}", account, desc, action, actionId), TP.TPSDK.Signer() != null, Signed(actionId));
    }
}

namespace MEETONEIOS
{
    /// <summary>The iOS SDK; the phone build here is Android, so nothing calls it.</summary>
    public class MeetOneSDK { }
}
