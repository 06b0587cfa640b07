/*
 * Sends push notifications through the Firebase Admin SDK. The constructor creates the default
 * FirebaseApp from a service-account file, and both Push overloads then send through
 * FirebaseMessaging.DefaultInstance. Their messages come from GetMessage or GetMulticastMessage,
 * which share the same APNs alert settings. The list overload drops blank tokens and sends the
 * rest in multicast batches of at most 500, logging each failed token with its error code. Both
 * Push methods are async void, so callers get control back at the first await and errors only
 * reach the log.
 */
using System.Collections.Generic;
using FirebaseAdmin;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Json;
using System;
using System.IO;

namespace ETModel
{
    public class ZKPushNotification : IPushNotification
    {
        /// <summary>
        /// The path is relative to the process working directory, so it resolves against the
        /// directory the server is started in.
        /// </summary>
        private const string FBJSONPATH = "../Config/Cluster/firebase-adminsdk-placeholder.json";
        /// <summary>
        /// Upper limit of tokens per multicast request; the Firebase Admin SDK rejects multicast
        /// messages with more than 500 tokens.
        /// </summary>
        private const int MAXONCEPUSHCOUNT = 500;
        
        public List<Message> m_Messages = new List<Message>();

        public ZKPushNotification()
        {
            // Creates the default app that FirebaseMessaging.DefaultInstance uses; the SDK throws
            // if a default app already exists, so only one instance can be constructed per
            // process.
            FirebaseApp.Create(new AppOptions
            {
                Credential = GoogleCredential.FromFile(FBJSONPATH)
            });
        }

        /// <summary>
        /// Builds a message for one device token. The APNs headers mark it as a visible alert with
        /// priority 10 for immediate delivery, and the default sound plays on iOS.
        /// </summary>
        private Message GetMessage(string target, string title, string content)
        {
            return new Message()
            {
                Notification = new Notification
                {
                    Title = title,
                    Body = content
                },
                Token = target,
                Apns = new ApnsConfig
                {
                    Headers = new Dictionary<string, string>
                    {
                        { "apns-push-type", "alert" },
                        { "apns-priority", "10" }
                    },
                    Aps = new Aps()
                    {
                        Sound = "default",
                    }
                }
            };
        }

        /// <summary>
        /// Uses the same notification and APNs settings as GetMessage, addressed to a list of
        /// tokens.
        /// </summary>
        private MulticastMessage GetMulticastMessage(List<string> targets, string title, string content)
        {
            return new MulticastMessage()
            {
                Tokens = targets,
                Notification = new Notification
                {
                    Title = title,
                    Body = content
                },
                Apns = new ApnsConfig
                {
                    Headers = new Dictionary<string, string>
                    {
                        { "apns-push-type", "alert" },
                        { "apns-priority", "10" }
                    },
                    Aps = new Aps()
                    {
                        Sound = "default",
                    }
                }
            };
        }

        public async void Push(List<string> targets, string title, string content)
        {
            if (targets == null || targets.Count == 0)
            {
                return;
            }

            // Null, empty and whitespace-only tokens are removed and counted for a single warning.
            var validTargets = targets.FindAll(target => !string.IsNullOrWhiteSpace(target));
            var invalidCount = targets.Count - validTargets.Count;
            if (invalidCount > 0)
            {
                Log.Warning($"Push notification ignored {invalidCount} empty registration token(s).");
            }

            int tokenSum = validTargets.Count;
            if (tokenSum == 0)
            {
                return;
            }

            // Ceiling division: 1201 tokens give 1201 / 500 = 2, plus 1 for the remainder of 201,
            // so 3 batches.
            int batchCount = tokenSum / MAXONCEPUSHCOUNT + (tokenSum % MAXONCEPUSHCOUNT > 0 ? 1 : 0);

            for (int i = 0; i < batchCount; i++)
            {
                // Full batches take 500 tokens and the last takes what remains: 1201 - 2 × 500 =
                // 201 tokens, starting at index 1000.
                int tokenCount = (i + 1) * MAXONCEPUSHCOUNT >= tokenSum ? tokenSum - i * MAXONCEPUSHCOUNT : MAXONCEPUSHCOUNT;
                List<string> batchTargets = validTargets.GetRange(i * MAXONCEPUSHCOUNT, tokenCount);
                MulticastMessage message = GetMulticastMessage(batchTargets, title, content);
                try
                {
                    var response = await FirebaseMessaging.DefaultInstance.SendEachForMulticastAsync(message);
                    if (response.FailureCount > 0)
                    {
                        var failureReport = new System.Text.StringBuilder();
                        failureReport.Append($"Push notification multicast failed {response.FailureCount}/{batchTargets.Count} token(s):");
                        // Responses come back in the same order as the batch's tokens, so
                        // responseIndex also indexes batchTargets.
                        for (int responseIndex = 0; responseIndex < response.Responses.Count; responseIndex++)
                        {
                            var sendResponse = response.Responses[responseIndex];
                            if (sendResponse.IsSuccess)
                            {
                                continue;
                            }

                            FirebaseMessagingException exception = sendResponse.Exception;
                            // Prefers the messaging-specific error code, falls back to the general
                            // one, and prints Unknown only when there is no exception.
                            string errorCode = exception?.MessagingErrorCode?.ToString() ?? exception?.ErrorCode.ToString() ?? "Unknown";
                            failureReport.Append($"\n  token={batchTargets[responseIndex]} code={errorCode} reason={exception?.Message}");
                        }
                        Log.Error(failureReport.ToString());
                    }
                }
                catch (Exception e)
                {
                    // A failure of the whole request is logged, and the loop goes on with the next
                    // batch.
                    Log.Error("Push notification MulticastMessage failed: " + e.Message);
                }
            }
        }

        public async void Push(string target, string title, string content)
        {
            if (string.IsNullOrWhiteSpace(target))
            {
                Log.Warning("Push notification ignored an empty registration token.");
                return;
            }

            Message message = GetMessage(target, title, content);

            try
            {
                // A failure here is only logged; because the method is async void, the caller
                // cannot observe it.
                await FirebaseMessaging.DefaultInstance.SendAsync(message);
            }
            catch (Exception e)
            {
                Log.Error("Push notification failed: " + e.Message);
            }
        }
    }
}
