// Stand-in for two outside analytics collectors (the DataAcquisition batch endpoint and the Hive server-recv endpoint): a local HTTP server that checks and records what it is sent.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
    public sealed class DABatch
    {
        public bool Gzipped;
        public string Json;
        public int Count;
    }

    public sealed class HiveBatch
    {
        public string AppId;
        public string Json;
        public int Count;
    }

    public sealed class CollectorReceiver : IDisposable
    {
        private const string DAPath = "/api/push/data/batch";
        private const string HivePath = "/v1/server-recv";

        private readonly object sync = new object();
        private readonly List<DABatch> daBatches = new List<DABatch>();
        private readonly List<HiveBatch> hiveBatches = new List<HiveBatch>();
        private readonly HttpListener listener = new HttpListener();
        private Task acceptLoop;
        private volatile bool running;
        private volatile int failWithStatus;

        public CollectorReceiver(int port)
        {
            if (port <= 0 || port > 65535)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }

            this.Port = port;
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public int Port { get; }

        // When non-zero, both endpoints answer with this HTTP status and an empty body.
        public int FailWithStatus
        {
            get { return this.failWithStatus; }
            set { this.failWithStatus = value; }
        }

        public List<DABatch> DABatches
        {
            get
            {
                lock (this.sync)
                {
                    return new List<DABatch>(this.daBatches);
                }
            }
        }

        public List<HiveBatch> HiveBatches
        {
            get
            {
                lock (this.sync)
                {
                    return new List<HiveBatch>(this.hiveBatches);
                }
            }
        }

        public void Start()
        {
            if (this.running)
            {
                return;
            }

            this.listener.Start();
            this.running = true;
            this.acceptLoop = Task.Run(this.AcceptLoopAsync);
        }

        public void Stop()
        {
            if (!this.running)
            {
                return;
            }

            this.running = false;
            try
            {
                this.listener.Stop();
                this.listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }

            try
            {
                this.acceptLoop?.Wait(2000);
            }
            catch (AggregateException)
            {
            }
        }

        public void Dispose()
        {
            this.Stop();
        }

        public bool WaitFor(Func<CollectorReceiver, bool> condition, int timeoutMs)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                if (condition(this))
                {
                    return true;
                }

                if (watch.ElapsedMilliseconds >= timeoutMs)
                {
                    return false;
                }

                Thread.Sleep(20);
            }
        }

        private async Task AcceptLoopAsync()
        {
            while (this.running)
            {
                HttpListenerContext context;
                try
                {
                    context = await this.listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!this.running)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                _ = Task.Run(() => this.Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                string path = request.Url.AbsolutePath;
                bool isPost = string.Equals(request.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase);
                if (isPost && path == DAPath)
                {
                    this.HandleDA(context);
                }
                else if (isPost && path == HivePath)
                {
                    this.HandleHive(context);
                }
                else
                {
                    Reply(context, 404, null);
                }
            }
            catch (Exception e)
            {
                try
                {
                    Reply(context, 500, e.Message);
                }
                catch (Exception)
                {
                }
            }
        }

        private void HandleDA(HttpListenerContext context)
        {
            byte[] raw = ReadAll(context.Request.InputStream);
            int status = this.failWithStatus;
            if (status != 0)
            {
                Reply(context, status, null);
                return;
            }

            bool gzipped = string.Equals(context.Request.Headers["compress"], "gzip", StringComparison.OrdinalIgnoreCase);
            string text;
            try
            {
                text = Encoding.UTF8.GetString(gzipped ? Gunzip(raw) : raw);
            }
            catch (InvalidDataException)
            {
                Reply(context, 200, "{\"code\":-1,\"msg\":\"invalid data format\"}");
                return;
            }

            int count = CountDAEvents(text);
            if (count < 0)
            {
                Reply(context, 200, "{\"code\":-1,\"msg\":\"invalid data format\"}");
                return;
            }

            lock (this.sync)
            {
                this.daBatches.Add(new DABatch { Gzipped = gzipped, Json = text, Count = count });
            }

            Reply(context, 200, "{\"code\":0}");
        }

        private void HandleHive(HttpListenerContext context)
        {
            byte[] raw = ReadAll(context.Request.InputStream);
            int status = this.failWithStatus;
            if (status != 0)
            {
                Reply(context, status, null);
                return;
            }

            bool gzipped = string.Equals(context.Request.Headers["compress"], "gzip", StringComparison.OrdinalIgnoreCase);
            string text = null;
            string appId = null;
            int count = -1;
            try
            {
                text = Encoding.UTF8.GetString(gzipped ? Gunzip(raw) : raw);
                using (JsonDocument doc = JsonDocument.Parse(text))
                {
                    JsonElement root = doc.RootElement;
                    if (root.ValueKind == JsonValueKind.Object
                        && root.TryGetProperty("appId", out JsonElement appIdElement)
                        && appIdElement.ValueKind == JsonValueKind.String
                        && root.TryGetProperty("logBody", out JsonElement logBody)
                        && logBody.ValueKind == JsonValueKind.Array)
                    {
                        appId = appIdElement.GetString();
                        count = logBody.GetArrayLength();
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidDataException)
            {
                count = -1;
            }

            if (count < 0 || string.IsNullOrEmpty(appId))
            {
                Reply(context, 200, "{\"success\":false,\"message\":\"invalid data format\"}");
                return;
            }

            lock (this.sync)
            {
                this.hiveBatches.Add(new HiveBatch { AppId = appId, Json = text, Count = count });
            }

            Reply(context, 200, "{\"success\":true}");
        }

        // Returns the number of events, or -1 when the text is not a JSON array of well-formed events.
        private static int CountDAEvents(string text)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(text))
                {
                    JsonElement root = doc.RootElement;
                    if (root.ValueKind != JsonValueKind.Array)
                    {
                        return -1;
                    }

                    int count = 0;
                    foreach (JsonElement item in root.EnumerateArray())
                    {
                        if (item.ValueKind != JsonValueKind.Object
                            || !HasKind(item, "event_type", JsonValueKind.String)
                            || !HasKind(item, "event_id", JsonValueKind.String)
                            || !HasKind(item, "event_time", JsonValueKind.String)
                            || !HasKind(item, "properties", JsonValueKind.Object))
                        {
                            return -1;
                        }

                        count++;
                    }

                    return count;
                }
            }
            catch (JsonException)
            {
                return -1;
            }
        }

        private static bool HasKind(JsonElement obj, string name, JsonValueKind kind)
        {
            return obj.TryGetProperty(name, out JsonElement value) && value.ValueKind == kind;
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        private static byte[] Gunzip(byte[] data)
        {
            using (MemoryStream input = new MemoryStream(data))
            using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }

        private static void Reply(HttpListenerContext context, int status, string body)
        {
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            byte[] bytes = body == null ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(body);
            if (body != null)
            {
                response.ContentType = "application/json; charset=utf-8";
            }

            response.ContentLength64 = bytes.Length;
            if (bytes.Length > 0)
            {
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }

            response.Close();
        }
    }
}
