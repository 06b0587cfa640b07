using System;
using System.Net.Http;
using System.Text;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The web admin backend of the cluster (App.Config.WebAdmin): each action is POST
    /// /api/&lt;action&gt; with its arguments as JSON, answered by an AdminResult as JSON.
    /// </summary>
    public static class WebAdminApi
    {
        private static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// The backend's reply, as it sent it.
        /// </summary>
        public static ETTask<string> Invoke(string action, DData args)
        {
            if (string.IsNullOrEmpty(App.Config.WebAdmin))
            {
                throw new InvalidOperationException("WebAdmin is not set");
            }
            string url = App.Config.WebAdmin.TrimEnd('/') + "/api/" + action;
            string body = Serializer.JsonText.Serialize(args);
            return Executor.I.Wait(() =>
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
                using HttpResponseMessage response = s_Client.Send(request);
                using var reader = new System.IO.StreamReader(response.Content.ReadAsStream(), Encoding.UTF8);
                return reader.ReadToEnd();
            }, action);
        }

        /// <summary>
        /// The backend's reply as data.
        /// </summary>
        public static async ETTask<DData> Call(string action, DData args)
        {
            return Serializer.JsonText.Deserialize<DData>(await Invoke(action, args));
        }

        /// <summary>
        /// A mail to the roles of the dists it is sent to.
        /// </summary>
        public static MailBuilder CreateMail(string title, string content)
        {
            return new MailBuilder(title, content, false);
        }

        /// <summary>
        /// A mail to everyone of the dists, roles made later included.
        /// </summary>
        public static MailBuilder CreateEveryoneMail(string title, string content)
        {
            return new MailBuilder(title, content, true);
        }

        /// <summary>
        /// A mail's arguments for the mail actions; each setter changes this builder and returns
        /// it.
        /// </summary>
        public class MailBuilder
        {
            private readonly DData data;

            public MailBuilder(string title, string content, bool everyone)
            {
                this.data = new DData("title", title, "content", content, "everyone", everyone);
            }

            /// <summary>
            /// Only roles made before the mail is sent get it.
            /// </summary>
            public MailBuilder SetRoleCreated()
            {
                this.data.Set("roleCreated", true);
                return this;
            }

            /// <summary>
            /// The mail shows its send time, not the time a role gets it.
            /// </summary>
            public MailBuilder SetKeepMailTime()
            {
                this.data.Set("keepTime", true);
                return this;
            }

            public MailBuilder SetAttach(DData[] attach)
            {
                this.data.Set("attach", attach);
                return this;
            }

            public MailBuilder SetSendTime(int time)
            {
                this.data.Set("time", time);
                return this;
            }

            public bool HasAttach()
            {
                return this.data.Query("attach") is DData[] attach && attach.Length > 0;
            }

            /// <summary>
            /// The mail's arguments, a copy.
            /// </summary>
            public DData Export()
            {
                var export = new DData(this.data.Count);
                export.Copy(this.data);
                return export;
            }
        }
    }
}
