// Stand-in for the game's PK (duel) server, which cannot be had here. It speaks the Pomelo stand-in's
// protocol (one JSON object a line over TCP), keeps rooms by rid, answers the enter request with the
// room's users, pushes onAdd/onLeave to the others and prints every message a client sends. It runs
// no game rules: a line typed on its console, "ACCOUNT JSON", is pushed to that player as onChat
// {msg: JSON, from: "server", target: ACCOUNT}.
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PkServer
{
    public class Server
    {
        private class Session
        {
            public StreamWriter writer;
            public string user;
            public string rid;
        }

        private readonly TcpListener listener;
        private readonly List<Session> sessions = new List<Session>();

        /// <summary>Every message the clients sent, as printed; tests read it.</summary>
        public readonly List<string> Received = new List<string>();

        public Server(int port) { listener = new TcpListener(IPAddress.Loopback, port); }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (sessions)
            {
                foreach (var s in sessions) s.writer.BaseStream.Close();
                sessions.Clear();
            }
        }

        private static void Send(Session session, JObject packet)
        {
            try { session.writer.WriteLine(packet.ToString(Formatting.None)); }
            catch (Exception) { }
        }

        private void PushToRoom(Session from, string route)
        {
            lock (sessions)
                foreach (var other in sessions.Where(s => s != from && s.rid == from.rid))
                    Send(other, new JObject { ["route"] = route, ["body"] = new JObject { ["user"] = from.user } });
        }

        private void Serve(TcpClient client)
        {
            var session = new Session { writer = new StreamWriter(client.GetStream()) { AutoFlush = true } };
            try
            {
                var reader = new StreamReader(client.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var packet = JObject.Parse(line);
                    var body = packet["body"] as JObject ?? new JObject();
                    var text = (session.user ?? "?") + " " + packet["route"] + " " + body.ToString(Formatting.None);
                    Console.WriteLine(text);
                    lock (Received) Received.Add(text);
                    var reply = new JObject();
                    if ((string)packet["route"] == "connector.entryHandler.enter")
                    {
                        session.user = (string)body["username"];
                        session.rid = (string)body["rid"];
                        lock (sessions)
                        {
                            sessions.Add(session);
                            reply["users"] = new JArray(sessions.Where(s => s.rid == session.rid).Select(s => s.user));
                        }
                        PushToRoom(session, "onAdd");
                    }
                    Send(session, new JObject { ["id"] = packet["id"], ["body"] = reply });
                }
            }
            catch (Exception) { }
            bool left;
            lock (sessions) left = sessions.Remove(session);
            if (left)
            {
                Console.WriteLine(session.user + " left room " + session.rid);
                PushToRoom(session, "onLeave");
            }
        }

        /// <summary>Pushes a server message to the player as onChat; false when the player is not here.</summary>
        public bool Push(string account, string json)
        {
            JObject.Parse(json);
            List<Session> targets;
            lock (sessions) targets = sessions.Where(s => s.user == account).ToList();
            foreach (var s in targets)
                Send(s, new JObject { ["route"] = "onChat", ["body"] = new JObject { ["msg"] = json, ["from"] = "server", ["target"] = account } });
            return targets.Count > 0;
        }

        /// <summary>PkServer [--port N]: then type "ACCOUNT JSON" lines.</summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 3014;
            var server = new Server(port);
            server.Start();
            Console.WriteLine("PK server stand-in on 127.0.0.1:" + port + "; type: ACCOUNT JSON");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split(new[] { ' ' }, 2);
                if (parts.Length < 2) continue;
                try { Console.WriteLine(server.Push(parts[0], parts[1]) ? "pushed to " + parts[0] : parts[0] + " is not connected"); }
                catch (JsonException e) { Console.WriteLine("not JSON: " + e.Message); }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
