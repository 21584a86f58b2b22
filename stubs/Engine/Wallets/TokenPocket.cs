// Stand-in for the TokenPocket wallet app and its SDK (a sign-in and payment service, not rebuilt):
// each call is printed and answered on the next frame by SendMessage to the GameObject named at
// construction. Login and signing are approved as WALLET_ACCOUNT ("account" or "account@permission",
// declined when unset); a transfer is a payment and is answered unpaid unless a test sets paid.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace TP
{
    public class TPSDK
    {
        /// <summary>Only a test's own call sets this.</summary>
        public static bool paid;

        private readonly string gameObjectName;

        public TPSDK(string gameObjectName) { this.gameObjectName = gameObjectName; }

        internal static string[] Signer()
        {
            var setting = Environment.GetEnvironmentVariable("WALLET_ACCOUNT");
            if (string.IsNullOrEmpty(setting)) return null;
            var parts = setting.Split('@');
            return new[] { parts[0], parts.Length > 1 ? parts[1] : "active" };
        }

        private void Answer(string method, string request, JObject data, bool ok)
        {
            Console.WriteLine("TokenPocket: " + method + " " + request);
            data["result"] = ok ? 1 : 0;
            data["actionId"] = JObject.Parse(request)["actionId"];
            var reply = new JObject { ["ret"] = 1, ["data"] = data.ToString(Formatting.None) }.ToString(Formatting.None);
            Console.WriteLine("TokenPocket: answers " + reply);
            Player.Post(() => GameObject.Find(gameObjectName).SendMessage(method, reply));
        }

        public void authLogin(string json)
        {
            var signer = Signer();
            var data = signer == null
                ? new JObject { ["wallet"] = "", ["sign"] = "", ["permissions"] = new JArray() }
                : new JObject { ["wallet"] = signer[0], ["sign"] = "SIG_K1_" + Guid.NewGuid().ToString("N"), ["permissions"] = new JArray(signer[1]) };
            Answer("onTpAuthLogin", json, data, signer != null);
        }

        public void transfer(string json)
        {
            Answer("onTpTransfer", json, new JObject { ["txId"] = paid ? Guid.NewGuid().ToString("N") : "" }, paid && Signer() != null);
        }

        public void pushTransaction(string json)
        {
            Answer("onTpPushTransaction", json, new JObject { ["txId"] = Guid.NewGuid().ToString("N") }, Signer() != null);
        }
    }
}

namespace TPSDKSpace.TPObject
{
    public enum TPRespResult { TPRespResultSuccess, TPRespResultFailure, TPRespResultCancel }

    public class TPLoginObj
    {
        public string dappName, dappIcon, actionId;
    }

    public class TPTransferObj
    {
        public string dappName, dappIcon, from, to, memo, expired, amount, symbol, contract, precision, actionId;
    }

    public class TPPushTransactionObj
    {
        public string dappName, dappIcon, actionId, expired, actions;
    }

    public class TPResponse
    {
        public TPRespResult result;
        public string action, sign, txId, Ref, wallet;
    }
}

namespace TPSDKSpace.TPSDKMain
{
    /// <summary>The iOS SDK; the phone build here is Android, so nothing calls it.</summary>
    public class TPSDK { }
}
