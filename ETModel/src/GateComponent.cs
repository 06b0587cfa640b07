/*
 * Serves HTTP requests on the loopback address and hands each one to Handler on the main thread.
 * Listen starts the listener and the first asynchronous accept. OnContext runs on a listener
 * callback: it queues the next accept, reads the whole body as UTF-8, and posts Reply to
 * MainThreadSynchronizationContext. Reply awaits Handler with the path, body and remote address,
 * writes the returned string as the JSON response, and closes it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ETModel
{
    /// <summary>
    /// The clients' gate: plain HTTP with JSON bodies on 127.0.0.1. Each request is handled on the
    /// main thread by Handler (path, body, the client's address → reply body).
    /// </summary>
    public class GateComponent : SingleComponent<GateComponent>
    {
        /// <summary>
        /// While Handler is null, calling it throws inside Reply's try, so every request gets the
        /// Server_Error reply.
        /// </summary>
        public Func<string, string, string, ETTask<string>> Handler;

        private HttpListener listener;

        public void Listen(int port)
        {
            this.listener = new HttpListener();
            this.listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            this.listener.Start();
            this.listener.BeginGetContext(this.OnContext, null);
            Log.Info($"gate listening on 127.0.0.1:{port}");
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = this.listener.EndGetContext(result);
                // The next accept is queued at once, so further requests are taken while this one
                // is read and answered. If either call throws, for example after the listener is
                // closed, OnContext returns and no further accepts are queued.
                this.listener.BeginGetContext(this.OnContext, null);
            }
            catch (Exception)
            {
                return;
            }
            // The body is read here on the callback thread, before posting, so the main thread
            // only runs Handler and writes the reply.
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            MainThreadSynchronizationContext.Instance.Post(() => this.Reply(context, body).Coroutine());
        }

        private async ETVoid Reply(HttpListenerContext context, string body)
        {
            string reply;
            try
            {
                reply = await this.Handler(context.Request.Url.AbsolutePath, body, context.Request.RemoteEndPoint?.ToString());
            }
            catch (Exception e)
            {
                Log.Error(e);
                // Any failure in Handler still produces a reply body, so the client always gets a
                // response.
                reply = "{\"err\":\"Server_Error\"}";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        protected override void OnDisposed()
        {
            // Closing the listener makes the pending EndGetContext throw, and OnContext's catch
            // then ends quietly.
            this.listener?.Close();
            base.OnDisposed();
        }
    }
}
