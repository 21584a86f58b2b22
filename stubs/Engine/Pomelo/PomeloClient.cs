// Stand-in for the Pomelo .NET client and its SimpleJson.JsonObject: one JSON object a line over
// TCP; request {"id","route","body"}, reply {"id","body"}, push {"route","body"}. Replies and pushes
// reach the game on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SimpleJson
{
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString() { return JsonConvert.SerializeObject(this); }
    }
}

namespace Pomelo.DotNetClient
{
    public class Message
    {
        public string route;
        public SimpleJson.JsonObject jsonObj;
        public string rawString;

        public Message(string route, JObject body)
        {
            this.route = route;
            rawString = body.ToString(Formatting.None);
            jsonObj = new SimpleJson.JsonObject();
            foreach (var p in body.Properties())
                jsonObj[p.Name] = p.Value is JValue v ? v.Value : p.Value;
        }
    }

    public class PomeloClient
    {
        private TcpClient tcp;
        private StreamWriter writer;
        private int nextId;
        private int generation;
        private readonly Dictionary<int, Action<Message>> pending = new Dictionary<int, Action<Message>>();
        private readonly Dictionary<string, Action<Message>> handlers = new Dictionary<string, Action<Message>>();

        /// <summary>Connects in the background; the callback gets whether it worked, on the main thread.</summary>
        public void initClient(string host, int port, Action<bool> callback)
        {
            generation = Player.Generation;
            new Thread(() =>
            {
                try
                {
                    tcp = new TcpClient();
                    tcp.Connect(host, port);
                    writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
                    Player.Post(() => callback(true), generation);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Pomelo: connect to " + host + ":" + port + " failed: " + e.Message);
                    Player.Post(() => callback(false), generation);
                    return;
                }
                Read(tcp);
            }) { IsBackground = true }.Start();
        }

        private void Read(TcpClient client)
        {
            try
            {
                var reader = new StreamReader(client.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var packet = JObject.Parse(line);
                    var body = packet["body"] as JObject ?? new JObject();
                    Action<Message> action = null;
                    var route = (string)packet["route"];
                    lock (pending)
                    {
                        if (packet["id"] != null) pending.Remove((int)packet["id"], out action);
                        else if (route != null) handlers.TryGetValue(route, out action);
                    }
                    if (action != null) Player.Post(() => action(new Message(route, body)), generation);
                }
            }
            catch (Exception) { }
        }

        public void request(string route, SimpleJson.JsonObject msg, Action<Message> action)
        {
            int id;
            lock (pending)
            {
                id = ++nextId;
                pending[id] = action;
            }
            var packet = new JObject { ["id"] = id, ["route"] = route, ["body"] = JObject.Parse(msg.ToString()) };
            try { writer.WriteLine(packet.ToString(Formatting.None)); }
            catch (Exception e) { Console.WriteLine("Pomelo: send failed: " + e.Message); }
        }

        public void on(string route, Action<Message> action)
        {
            lock (pending) handlers[route] = action;
        }

        public void disconnect()
        {
            tcp?.Close();
        }
    }
}
