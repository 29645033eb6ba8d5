// Replacement for the BestHTTP plug-in: requests over one shared HttpClient, answered on the main thread in a later frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Plugins;
using UnityEngine;

namespace BestHTTP
{
    /// <summary>
    /// Only GET and POST exist here, while BestHTTP's HTTPMethods also has Head, Put, Delete, Patch
    /// and other verbs.
    /// </summary>
    public enum HTTPMethods
    {
        Get,
        Post
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPRequest : IDisposable
    {
        /// <summary>
        /// One 10 s limit covers every request and can't be set per request, while BestHTTP
        /// requests default to a 20 s connect timeout and a 60 s whole-request timeout.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private static readonly ConcurrentQueue<(HTTPRequest, HTTPResponse)> Finished = new ConcurrentQueue<(HTTPRequest, HTTPResponse)>();
        private static FrameDriver driver;
        private readonly Uri uri;
        private readonly HTTPMethods method;
        private readonly OnRequestFinishedDelegate callback;
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public HTTPRequest(Uri uri, HTTPMethods method) : this(uri, method, null)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            this.uri = uri;
            this.method = method;
            this.callback = callback;
        }

        public byte[] RawData { get; set; }

        public void SetHeader(string name, string value)
        {
            headers[name] = value;
        }

        // Each Send builds a new message, so a request can be sent again, also after Dispose.
        public HTTPRequest Send()
        {
            if (driver == null)
            {
                driver = FrameDriver.Create("[BestHTTP]", Deliver);
            }
            var message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
            if (RawData != null)
            {
                message.Content = new ByteArrayContent(RawData);
            }
            foreach (var header in headers)
            {
                // A header that the request message refuses is tried on the body's headers, so
                // with null RawData a Content-Type is dropped, while BestHTTP sends every header
                // it is given.
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            Task.Run(() => Fetch(message));
            return this;
        }

        public void Dispose()
        {
        }

        private async Task Fetch(HttpRequestMessage message)
        {
            HTTPResponse response = null;
            try
            {
                using (message)
                using (var reply = await Client.SendAsync(message))
                {
                    response = new HTTPResponse((int)reply.StatusCode, await reply.Content.ReadAsByteArrayAsync());
                }
            }
            catch (Exception)
            {
                // Refused, unreachable or timed out: the callback gets a null response, as with BestHTTP.
            }
            Finished.Enqueue((this, response));
        }

        private static void Deliver()
        {
            for (int n = Finished.Count; n > 0 && Finished.TryDequeue(out var done); n--)
            {
                var (request, response) = done;
                if (request.callback != null)
                {
                    FrameDriver.Run(() => request.callback(request, response));
                }
            }
        }
    }

    public class HTTPResponse
    {
        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        public int StatusCode { get; }

        public byte[] Data { get; }

        public string DataAsText
        {
            get { return Encoding.UTF8.GetString(Data); }
        }

        public Texture2D DataAsTexture2D
        {
            get
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(Data);
                return texture;
            }
        }
    }
}
