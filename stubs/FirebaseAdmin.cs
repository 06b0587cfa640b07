// Stand-in for the Firebase Admin SDK: an app registry and a messaging client whose messages land in an in-memory outbox instead of Google's servers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;

namespace FirebaseAdmin
{
    public enum ErrorCode
    {
        InvalidArgument,
        NotFound,
    }

    public class FirebaseException : Exception
    {
        public FirebaseException(ErrorCode code, string message) : base(message)
        {
            this.ErrorCode = code;
        }

        public ErrorCode ErrorCode { get; }
    }

    public sealed class AppOptions
    {
        public GoogleCredential Credential { get; set; }
    }

    public sealed class FirebaseApp
    {
        private static readonly object Sync = new object();
        private static FirebaseApp defaultInstance;

        private FirebaseApp(AppOptions options)
        {
            this.Options = options;
        }

        public static FirebaseApp DefaultInstance
        {
            get
            {
                lock (Sync)
                {
                    return defaultInstance;
                }
            }
        }

        public AppOptions Options { get; }

        public static FirebaseApp Create(AppOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (options.Credential == null)
            {
                throw new ArgumentNullException(nameof(options), "Credential must be set in the AppOptions.");
            }

            lock (Sync)
            {
                if (defaultInstance != null)
                {
                    throw new InvalidOperationException("The default FirebaseApp already exists.");
                }

                AppOptions copy = new AppOptions { Credential = options.Credential };
                defaultInstance = new FirebaseApp(copy);
                return defaultInstance;
            }
        }

        // The project id of a service-account credential.
        internal string GetProjectId()
        {
            return (this.Options.Credential?.UnderlyingCredential as ServiceAccountCredential)?.ProjectId;
        }
    }
}

namespace FirebaseAdmin.Messaging
{
    public sealed class Notification
    {
        public string Title { get; set; }

        public string Body { get; set; }
    }

    public sealed class Aps
    {
        public string Sound { get; set; }
    }

    public sealed class ApnsConfig
    {
        public IReadOnlyDictionary<string, string> Headers { get; set; }

        public Aps Aps { get; set; }
    }

    public sealed class Message
    {
        public string Token { get; set; }

        public Notification Notification { get; set; }

        public ApnsConfig Apns { get; set; }
    }

    public sealed class MulticastMessage
    {
        public IReadOnlyList<string> Tokens { get; set; }

        public Notification Notification { get; set; }

        public ApnsConfig Apns { get; set; }
    }

    public enum MessagingErrorCode
    {
        InvalidArgument,
        Unregistered,
    }

    public sealed class FirebaseMessagingException : FirebaseException
    {
        public FirebaseMessagingException(ErrorCode code, string message, MessagingErrorCode? messagingCode) : base(code, message)
        {
            this.MessagingErrorCode = messagingCode;
        }

        public MessagingErrorCode? MessagingErrorCode { get; }
    }

    public sealed class SendResponse
    {
        internal SendResponse(FirebaseMessagingException exception)
        {
            this.Exception = exception;
        }

        public bool IsSuccess => this.Exception == null;

        public FirebaseMessagingException Exception { get; }
    }

    public sealed class BatchResponse
    {
        internal BatchResponse(IReadOnlyList<SendResponse> responses)
        {
            this.Responses = responses;
            foreach (SendResponse response in responses)
            {
                if (!response.IsSuccess)
                {
                    this.FailureCount++;
                }
            }
        }

        public IReadOnlyList<SendResponse> Responses { get; }

        public int FailureCount { get; }
    }

    public sealed class FirebaseMessaging
    {
        private const int MaxMulticastTokens = 500;
        private const int MinTokenLength = 8;

        private static readonly object StaticSync = new object();
        private static FirebaseMessaging defaultInstance;

        private readonly object sync = new object();
        private readonly FirebaseApp app;
        private readonly string projectId;
        private readonly List<Message> outbox = new List<Message>();
        private readonly HashSet<string> unregistered = new HashSet<string>(StringComparer.Ordinal);
        private long counter;

        private FirebaseMessaging(FirebaseApp app)
        {
            this.app = app;
            string id = app.GetProjectId();
            // When the credential gives no project id, this stub falls back to a fixed name and
            // keeps working. The real SDK instead refuses to build its messaging client without a
            // project id.
            this.projectId = string.IsNullOrEmpty(id) ? "placeholder" : id;
        }

        public static FirebaseMessaging DefaultInstance
        {
            get
            {
                FirebaseApp app = FirebaseApp.DefaultInstance;
                if (app == null)
                {
                    throw new InvalidOperationException("No default FirebaseApp exists; call FirebaseApp.Create first.");
                }

                lock (StaticSync)
                {
                    if (defaultInstance == null || defaultInstance.app != app)
                    {
                        defaultInstance = new FirebaseMessaging(app);
                    }

                    return defaultInstance;
                }
            }
        }

        public IReadOnlyList<Message> Outbox
        {
            get
            {
                lock (this.sync)
                {
                    return this.outbox.ToArray();
                }
            }
        }

        /// <summary>
        /// Unregister and Outbox exist only in this stub, since the real FirebaseMessaging has
        /// neither. In the real SDK the Unregistered error comes from the service, not from a local
        /// set.
        /// </summary>
        public void Unregister(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return;
            }

            lock (this.sync)
            {
                this.unregistered.Add(token);
            }
        }

        public Task<string> SendAsync(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // An empty token is thrown here as a FirebaseMessagingException, whereas the real SDK
            // rejects such a message with an ArgumentException before sending. The length and
            // whitespace test in IsWellFormed is also local to the stub, because the real client
            // leaves a token's form to the service.
            FirebaseMessagingException error = this.Validate(message.Token);
            if (error != null)
            {
                throw error;
            }

            // Nothing leaves the process. Accept copies the message into Outbox and builds the
            // returned name from a counter, so the first send answers "projects/<id>/messages/1".
            // The real client posts the message to the service and returns the name the service
            // gives, and the task here is already complete when returned.
            return Task.FromResult(this.Accept(message.Token, message.Notification, message.Apns));
        }

        public Task<BatchResponse> SendEachForMulticastAsync(MulticastMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (message.Tokens == null || message.Tokens.Count == 0)
            {
                throw new ArgumentException("Tokens must not be null or empty.");
            }

            if (message.Tokens.Count > MaxMulticastTokens)
            {
                throw new ArgumentException("Tokens must not contain more than 500 tokens");
            }

            List<SendResponse> responses = new List<SendResponse>(message.Tokens.Count);
            foreach (string token in message.Tokens)
            {
                FirebaseMessagingException error = this.Validate(token);
                if (error != null)
                {
                    responses.Add(new SendResponse(error));
                }
                else
                {
                    this.Accept(token, message.Notification, message.Apns);
                    responses.Add(new SendResponse(null));
                }
            }

            return Task.FromResult(new BatchResponse(responses));
        }

        private static bool IsWellFormed(string token)
        {
            if (token.Length < MinTokenLength)
            {
                return false;
            }

            foreach (char c in token)
            {
                if (char.IsWhiteSpace(c))
                {
                    return false;
                }
            }

            return true;
        }

        private FirebaseMessagingException Validate(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return new FirebaseMessagingException(
                    ErrorCode.InvalidArgument, "Exactly one of token, topic or condition is required.", MessagingErrorCode.InvalidArgument);
            }

            if (!IsWellFormed(token))
            {
                return new FirebaseMessagingException(
                    ErrorCode.InvalidArgument, "The registration token is not a valid FCM registration token", MessagingErrorCode.InvalidArgument);
            }

            lock (this.sync)
            {
                if (this.unregistered.Contains(token))
                {
                    return new FirebaseMessagingException(ErrorCode.NotFound, "Requested entity was not found.", MessagingErrorCode.Unregistered);
                }
            }

            return null;
        }

        private string Accept(string token, Notification notification, ApnsConfig apns)
        {
            Message copy = new Message
            {
                Token = token,
                Notification = notification == null ? null : new Notification { Title = notification.Title, Body = notification.Body },
                Apns = apns == null ? null : new ApnsConfig
                {
                    Headers = apns.Headers == null ? null : new Dictionary<string, string>(apns.Headers),
                    Aps = apns.Aps == null ? null : new Aps { Sound = apns.Aps.Sound },
                },
            };

            lock (this.sync)
            {
                this.counter++;
                this.outbox.Add(copy);
                return "projects/" + this.projectId + "/messages/" + this.counter;
            }
        }
    }
}
