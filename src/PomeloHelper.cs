using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Pomelo.DotNetClient;
using SimpleJson;
using XLAF.Public;

/// <summary>
/// The one connection to the chat (PK) server. Listeners are kept by push route and handed to every
/// new connection, so they can be added before the hall is entered.
/// </summary>
public class PomeloHelper
{
    private static PomeloClient client;
    private static Dictionary<string, Action<Message>> listeners = new Dictionary<string, Action<Message>>();

    private static void AddListener(string route, Action<Message> callback, bool replace)
    {
        Action<Message> old;
        listeners[route] = (!replace && listeners.TryGetValue(route, out old)) ? old + callback : callback;
        if (client != null)
        {
            client.on(route, listeners[route]);
        }
    }

    public static void AddChatListener(string name, Action<Message> callback, bool replace) { AddListener("onChat", callback, replace); }
    public static void AddUserAddListener(string name, Action<Message> callback, bool replace) { AddListener("onAdd", callback, replace); }
    public static void AddUserLeaveListener(string name, Action<Message> callback, bool replace) { AddListener("onLeave", callback, replace); }
    public static void AddErrorListener(string name, Action<Message> callback, bool replace) { AddListener("onError", callback, replace); }

    /// <summary>
    /// Connects and enters the room; the reply holds the room's users. A failed connection answers
    /// with an "error" and an empty user list.
    /// </summary>
    public static void EnterChatServer(string host, int port, string username, string rid, Action<Message> callback)
    {
        Disconnect();
        var c = new PomeloClient();
        client = c;
        foreach (var item in listeners)
        {
            c.on(item.Key, item.Value);
        }
        c.initClient(host, port, (bool ok) => {
            if (!ok)
            {
                callback(new Message("connector.entryHandler.enter", new JObject { ["error"] = "connect failed", ["users"] = new JArray() }));
                return;
            }
            Log.Debug("PomeloHelper enter", host, port, username, rid);
            c.request("connector.entryHandler.enter", new JsonObject() { ["username"] = username, ["rid"] = rid }, callback);
        });
    }

    public static void SendMessageToChatServer(JsonObject msg, Action<Message> callback)
    {
        if (client == null)
        {
            Log.Debug("PomeloHelper not connected");
            return;
        }
        client.request("chat.chatHandler.send", msg, callback);
    }

    public static void Disconnect()
    {
        if (client != null)
        {
            client.disconnect();
            client = null;
        }
    }
}
