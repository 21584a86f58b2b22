// Replacement for the EOS chain node's HTTP API: POST /v1/chain/get_table_rows on 127.0.0.1,
// answered from a JSON data file {code: {table: [rows...]}}, read again when it changes. Rows are
// ordered by their primary key (the EOS name value of "acc" or "owner", else "no", else file
// order); a query returns the rows whose key is at least lower_bound, at most limit of them, and
// whether more follow.
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EosNode
{
    public class Node
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>The chain's tables; a test may change them while the node runs.</summary>
        public JObject Data;

        private readonly string file;
        private DateTime loaded;

        public Node(JObject data) { Data = data; }

        /// <summary>Serves a data file, read again whenever it changes, so an edit acts as a transaction.</summary>
        public Node(string file)
        {
            this.file = file;
            Reload();
        }

        private void Reload()
        {
            if (file == null || File.GetLastWriteTimeUtc(file) == loaded) return;
            loaded = File.GetLastWriteTimeUtc(file);
            Data = JObject.Parse(File.ReadAllText(file));
        }

        public static ulong NameValue(string name)
        {
            ulong value = 0;
            for (int i = 0; i < 13; i++)
            {
                ulong symbol = 0;
                if (i < name.Length)
                {
                    char c = name[i];
                    if (c >= 'a' && c <= 'z') symbol = (ulong)(c - 'a') + 6;
                    else if (c >= '1' && c <= '5') symbol = (ulong)(c - '1') + 1;
                }
                value |= i < 12 ? (symbol & 0x1f) << (64 - 5 * (i + 1)) : symbol & 0x0f;
            }
            return value;
        }

        private static ulong Key(JToken row, int index)
        {
            var name = row["acc"] ?? row["owner"];
            if (name != null) return NameValue((string)name);
            if (row["no"] != null) return (ulong)row["no"];
            return (ulong)index;
        }

        private static ulong Bound(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null || (string)token == "") return 0;
            var text = (string)token;
            return ulong.TryParse(text, out var number) ? number : NameValue(text);
        }

        /// <summary>The reply to one get_table_rows request.</summary>
        public JObject GetTableRows(JObject request)
        {
            lock (this)
            {
                Reload();
                var table = Data[(string)request["code"]]?[(string)request["table"]] as JArray ?? new JArray();
                var lower = Bound(request["lower_bound"]);
                var limit = request["limit"] == null ? 10 : (int)request["limit"];
                var rows = table.Select((row, i) => new { row, key = Key(row, i) })
                    .OrderBy(r => r.key).Where(r => r.key >= lower).Select(r => r.row).ToList();
                return new JObject { ["rows"] = new JArray(rows.Take(limit)), ["more"] = rows.Count > limit };
            }
        }

        public void Start(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Close(); }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                string reply;
                try
                {
                    if (ctx.Request.HttpMethod != "POST" || ctx.Request.Url.AbsolutePath != "/v1/chain/get_table_rows")
                        throw new InvalidOperationException("unknown endpoint " + ctx.Request.Url.AbsolutePath);
                    var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    reply = GetTableRows(JObject.Parse(body)).ToString(Newtonsoft.Json.Formatting.None);
                    Console.WriteLine("get_table_rows " + body.Replace("\n", " ") + " -> " + reply);
                }
                catch (Exception e)
                {
                    ctx.Response.StatusCode = 500;
                    reply = new JObject { ["code"] = 500, ["message"] = e.Message }.ToString();
                }
                var bytes = Encoding.UTF8.GetBytes(reply);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes);
                ctx.Response.Close();
            }
        }

        /// <summary>EosNode [--port N] [--data FILE]: serves the data file until the process ends.</summary>
        public static void Main(string[] args)
        {
            var port = 8888;
            var file = Path.Combine(AppContext.BaseDirectory, "chain.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--data") file = args[i + 1];
            }
            var node = new Node(file);
            node.Start(port);
            Console.WriteLine("EOS node replacement on http://127.0.0.1:" + port + " serving " + file);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
