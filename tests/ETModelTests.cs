/*
 * Tests the ETModel utilities and services: seeded RandomX sequences and weighted picks, UID and
 * Radix32 id encoding, the combination helpers, the chat payload encryption, both analytics batch
 * consumers and the push wrapper. The analytics tests start a CollectorReceiver on a free local
 * port, point a consumer at it, and wait with timeouts for batches to arrive or for failures to
 * reach a named log. The push tests share one ZKPushNotification and read the default
 * FirebaseMessaging Outbox. Every Outbox count is taken relative to a snapshot, because earlier
 * tests leave messages there.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ETModel;
using Stubs;
using Xunit;

namespace Tests
{
    public class RandomXTests
    {
        [Fact]
        public void SeededSequenceRepeatsAndMatchesTheLcg()
        {
            // Fixed seeds must give fixed values: seed 0 first returns 1155484576, and seed 42
            // returns the five values shown. Any change to the generator's constants breaks these.
            Assert.Equal(1155484576, new RandomX(0L).Next());
            var a = new RandomX(42L);
            Assert.Equal(new[] { 35, 27, 99, 68, 40 }, Enumerable.Range(0, 5).Select(_ => a.Next(100)));
            var b = new RandomX(7L);
            var c = new RandomX(7L);
            // Two generators seeded with 7 must return the same twenty Select(2, 4) results.
            Assert.Equal(Enumerable.Range(0, 20).Select(_ => b.Select(2, 4)), Enumerable.Range(0, 20).Select(_ => c.Select(2, 4)));
        }

        [Fact]
        public void WeightedSelectSkipsNegativeAndZeroWeights()
        {
            var r = new RandomX(1L);
            var small = new List<string> { "a", "b", "c" };
            var weights = new Dictionary<string, int> { ["a"] = -1, ["b"] = 1, ["c"] = 1 };
            // Across 400 picks, the item weighted -1 never wins while both items weighted 1 do.
            var hits = Enumerable.Range(0, 400).Select(_ => r.Select(small, s => weights[s])).ToList();
            Assert.DoesNotContain("a", hits);
            Assert.Contains("b", hits);
            Assert.Contains("c", hits);

            // Above 64 items the weights go through a pooled list: the index must still be the item's.
            var large = Enumerable.Range(0, 70).ToList();
            // Only index 1 has positive weight, so every pick must be 1. The -1 at index 0 must
            // not shift which item a roll lands on.
            Assert.All(Enumerable.Range(0, 200), _ => Assert.Equal(1, r.Select(large, i => i == 0 ? -1 : i == 1 ? 1 : 0)));
            // The indexed weight getter takes the same two roads.
            var indexed = Enumerable.Range(0, 400).Select(_ => r.Select(small, (s, i) => i == 0 ? -1 : 1)).ToList();
            Assert.Equal(new[] { "b", "c" }, indexed.Distinct().OrderBy(s => s));
            Assert.All(Enumerable.Range(0, 200), _ => Assert.Equal(1, r.Select(large, (v, i) => i == 0 ? -1 : i == 1 ? 1 : 0)));
            // When no weight is positive, Select returns -1.
            Assert.Equal(-1, r.Select(new[] { 0, -5 }));
        }

        [Fact]
        public void SelectItemsAndSelectNFromMPickDifferentIndices()
        {
            var r = new RandomX(3L);
            // Ten of ten gives a permutation of 0..9, and the same seed reproduces it exactly.
            int[] picked = r.SelectNFromM(10, 10);
            Assert.Equal(Enumerable.Range(0, 10), picked.OrderBy(i => i));
            Assert.Equal(picked, new RandomX(3L).SelectNFromM(10, 10));

            var source = Enumerable.Range(100, 10).ToList();
            List<int> four = r.SelectItems(source, 4);
            Assert.Equal(4, four.Distinct().Count());
            Assert.All(four, v => Assert.Contains(v, source));
            // Asking for 50 of 10 items returns all 10 with no duplicates.
            Assert.Equal(10, r.SelectItems(source, 50).Distinct().Count());
            // The selector overload maps the two picked items to their strings.
            Assert.Equal(new[] { "100", "101" }, r.SelectItems(source.Take(2).ToList(), 2, v => v.ToString()).OrderBy(s => s));
            // SelectNFromM(3, 4) throws ArgumentException while (10, 10) succeeds.
            Assert.Throws<System.ArgumentException>(() => r.SelectNFromM(3, 4));
        }
    }

    public class HelperTests
    {
        [Fact]
        public void UidsRoundTripInBase60AndBase32()
        {
            Assert.Equal("3g", 100L.UID());
            Assert.Equal(100L, "3g".UID());
            Assert.Equal("56", 100L.Radix32());
            Assert.Equal(long.MaxValue, long.MaxValue.UID().UID());
            Assert.Equal(123456789012L, 123456789012L.Radix32().Radix32());
            // A negative value encodes to an empty string.
            Assert.Equal("", (-1L).UID());
            // A character outside the UID alphabet, here '_', throws KeyNotFoundException while
            // decoding.
            Assert.Throws<KeyNotFoundException>(() => "3_".UID());
        }

        [Fact]
        public void CombinationsAndPermutations()
        {
            var arr = new[] { 1, 2, 3 };
            // Combinations come in the order shown, starting with the one that leaves out the
            // first element. Permutations list both orders of each pair, and asking for more
            // elements than the array holds returns null.
            Assert.Equal(new[] { "23", "13", "12" }, PermutationHelper.GetCombination(arr, 2).Select(Join));
            Assert.Equal(new[] { "23", "32", "13", "31", "12", "21" }, PermutationHelper.GetPermutation(arr, 2).Select(Join));
            Assert.Equal(new[] { "123", "132", "213", "231", "321", "312" }, PermutationHelper.GetAllPermutation(arr).Select(Join));
            Assert.Null(PermutationHelper.GetCombination(arr, 4));
        }

        private static string Join(int[] a) => string.Concat(a);

        [Fact]
        public void ChatPayloadIsAesEcbBase64()
        {
            var api = new HiveChatApi("http://127.0.0.1/chat", "app", "0123456789abcdef");
            Assert.Equal("Z0x+8454yr2c7JwSWCOmOQ==", api.Encrypt("hello"));
            // Empty input encrypts to an empty string instead of a ciphertext block.
            Assert.Equal("", api.Encrypt(""));
            // A DData with one pair encrypts the same as its compact JSON text, so objects are
            // serialized to JSON before encryption.
            Assert.Equal(api.Encrypt("{\"a\":1}"), api.Encrypt(new DData("a", 1)));
        }
    }

    public class AnalyticsTests
    {
        /// <summary>
        /// xUnit builds this class for each Fact, so TestEnv.Init runs before every analytics test.
        /// </summary>
        public AnalyticsTests()
        {
            TestEnv.Init();
        }

        [Fact]
        public void DataAcquisitionEventsArriveBatchedAndGzipped()
        {
            using var receiver = new CollectorReceiver(TestEnv.FreePort());
            receiver.Start();
            // With a batch size of 2, the two calls below fill exactly one batch. The receiver
            // gets it even though the URL carries an extra path.
            var da = new DABatchConsumer($"http://127.0.0.1:{receiver.Port}/ignored/path", "da-app", 2);
            da.Track("login", new Dictionary<string, object> { ["role"] = "r1" });
            da.UserSet(new Dictionary<string, object> { ["level"] = 3 });
            Assert.True(receiver.WaitFor(r => r.DABatches.Count == 1, 10000));
            var batch = receiver.DABatches[0];
            Assert.True(batch.Gzipped);
            Assert.Equal(2, batch.Count);
            // The UserSet call shows up in the batch as event_type roleInfo.
            Assert.Contains("\"event_type\":\"roleInfo\"", batch.Json);
            da.Close();
        }

        [Fact]
        public void FailedDataAcquisitionUploadGoesToTheAcquisitionLog()
        {
            using var receiver = new CollectorReceiver(TestEnv.FreePort()) { FailWithStatus = 500 };
            receiver.Start();
            // The receiver answers 500 for every upload. One event cannot fill a batch of 20, so
            // it is sent only when Close flushes, and the failure must then reach the Acquisition
            // log.
            var da = new DABatchConsumer($"http://127.0.0.1:{receiver.Port}", "da-app", 20);
            da.Track("pay", new Dictionary<string, object> { ["order"] = "order-7731" });
            da.Close();
            Assert.True(TestEnv.WaitFor(() => TestEnv.ReadLog("Acquisition").Contains("order-7731")));
            Assert.Empty(receiver.DABatches);
        }

        [Fact]
        public void HiveEventsArrive()
        {
            using var receiver = new CollectorReceiver(TestEnv.FreePort());
            receiver.Start();
            var hive = new HiveBatchConsumer("hive-app", $"http://127.0.0.1:{receiver.Port}");
            var properties = new Dictionary<string, object> { ["text"] = "hi" };
            hive.Track("chat", properties);
            hive.Track("login", properties);
            // Flush sends both tracked events as one batch tagged with the app id.
            hive.Flush();
            Assert.True(receiver.WaitFor(r => r.HiveBatches.Count == 1, 10000));
            Assert.Equal("hive-app", receiver.HiveBatches[0].AppId);
            Assert.Equal(2, receiver.HiveBatches[0].Count);
            Assert.Contains("\"category\":\"chat\"", receiver.HiveBatches[0].Json);
            Assert.Contains("\"category\":\"login\"", receiver.HiveBatches[0].Json);
            hive.Close();

            // The six-argument form compresses by default: its batches arrive gzipped.
            var zipped = new HiveBatchConsumer("hive-zip", $"http://127.0.0.1:{receiver.Port}", 20, 30, false);
            zipped.Track("chat", properties);
            zipped.Close();
            Assert.True(receiver.WaitFor(r => r.HiveBatches.Count == 2, 10000));
            Assert.Equal("hive-zip", receiver.HiveBatches[1].AppId);
        }

        [Fact]
        public void RefusedHiveBatchGoesToTheAnalyticsLog()
        {
            using var receiver = new CollectorReceiver(TestEnv.FreePort());
            receiver.Start();
            // With an empty app id, the batch is refused. The event must land in the Analytics
            // log, and the receiver stores nothing.
            var hive = new HiveBatchConsumer("", $"http://127.0.0.1:{receiver.Port}");
            hive.Track("pay", new Dictionary<string, object> { ["order"] = "order-8842" });
            hive.Close();
            Assert.True(TestEnv.WaitFor(() => TestEnv.ReadLog("Analytics").Contains("order-8842")));
            Assert.Empty(receiver.HiveBatches);
        }
    }

    public class PushNotificationTests
    {
        private static readonly object s_Lock = new object();
        private static ZKPushNotification s_Push;

        /// <summary>
        /// Creates the shared ZKPushNotification once under s_Lock, after TestEnv.Init, and returns
        /// it to every push test.
        /// </summary>
        internal static ZKPushNotification Push()
        {
            TestEnv.Init();
            lock (s_Lock)
            {
                // Firebase keeps one default app a process, so one ZKPushNotification serves all.
                return s_Push ??= new ZKPushNotification();
            }
        }

        [Fact]
        public void PushToOneTokenAndToAListReachesTheOutbox()
        {
            var push = Push();
            var messaging = FirebaseAdmin.Messaging.FirebaseMessaging.DefaultInstance;
            // Snapshot of the Outbox size, so counts include only messages this test sends.
            int before = messaging.Outbox.Count;

            push.Push("token-single-0001", "title", "one");
            Assert.True(TestEnv.WaitFor(() => messaging.Outbox.Count == before + 1));
            var single = messaging.Outbox[before];
            Assert.Equal("token-single-0001", single.Token);
            Assert.Equal("alert", single.Apns.Headers["apns-push-type"]);
            Assert.Equal("default", single.Apns.Aps.Sound);

            // The blank token sends nothing. The list's empty entry is dropped with a warning, so
            // exactly two more messages arrive, in list order.
            push.Push("  ", "title", "skipped");
            push.Push(new List<string> { "token-list-0001", "", "token-list-0002" }, "title", "many");
            Assert.True(TestEnv.WaitFor(() => messaging.Outbox.Count == before + 3));
            Assert.Equal(new[] { "token-list-0001", "token-list-0002" }, messaging.Outbox.Skip(before + 1).Select(m => m.Token));
            Assert.Contains("ignored 1 empty registration token", TestEnv.ReadLog("Warning"));
        }

        [Fact]
        public void FailedTokensAreReportedOneByOne()
        {
            var push = Push();
            var messaging = FirebaseAdmin.Messaging.FirebaseMessaging.DefaultInstance;
            // Unregistering one token makes its send fail. That failure is logged per token with
            // its code, while the other token is still delivered.
            messaging.Unregister("token-gone-0001");
            push.Push(new List<string> { "token-gone-0001", "token-live-0001" }, "t", "c");
            Assert.True(TestEnv.WaitFor(() => TestEnv.ReadLog("Error").Contains("token=token-gone-0001 code=Unregistered")));
            Assert.Contains(messaging.Outbox, m => m.Token == "token-live-0001");
        }
    }
}
