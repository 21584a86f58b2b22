// Replacement for the BestHTTP client: HttpClient does the request, and the callback runs on the
// game's main thread with State Finished whenever a response came back.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Post }

    public enum HTTPRequestStates { Initial, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public bool IsSuccess { get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; } }
        public byte[] Data { get; internal set; }
        public string DataAsText { get { return System.Text.Encoding.UTF8.GetString(Data); } }
    }

    public class HTTPRequest
    {
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(20) })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        private readonly Uri uri;
        private readonly HTTPMethods method;
        private readonly OnRequestFinishedDelegate callback;
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            this.uri = uri;
            this.method = method;
            this.callback = callback;
        }

        public byte[] RawData { get; set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;

        public void AddHeader(string name, string value) { headers.Add(new KeyValuePair<string, string>(name, value)); }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            var generation = Player.Generation;
            Task.Run(async () =>
            {
                HTTPResponse response = null;
                using (var cts = new CancellationTokenSource(Timeout))
                {
                    try
                    {
                        var message = new HttpRequestMessage(method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, uri);
                        if (RawData != null) message.Content = new ByteArrayContent(RawData);
                        foreach (var h in headers)
                        {
                            if (h.Key.Equals("content-type", StringComparison.OrdinalIgnoreCase) && message.Content != null)
                                message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            else
                                message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        var reply = await client.SendAsync(message, cts.Token);
                        response = new HTTPResponse { StatusCode = (int)reply.StatusCode, Data = await reply.Content.ReadAsByteArrayAsync(cts.Token) };
                        State = HTTPRequestStates.Finished;
                    }
                    catch (OperationCanceledException)
                    {
                        State = HTTPRequestStates.TimedOut;
                    }
                    catch (Exception e)
                    {
                        State = e.InnerException is TimeoutException ? HTTPRequestStates.ConnectionTimedOut : HTTPRequestStates.Error;
                    }
                }
                Player.Post(() => callback(this, response), generation);
            });
            return this;
        }
    }
}
