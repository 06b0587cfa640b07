using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static partial class Api
    {
        /// <summary>
        /// The cross-server zone: requests go to the season or cup that a key (its start time)
        /// names, as this server's dist; the zone's messages come back through
        /// ZoneMessageSystem.
        /// </summary>
        public static class Zone
        {
            public static readonly Stubs.ZoneService Service = Connect();

            private static Stubs.ZoneService Connect()
            {
                var service = new Stubs.ZoneService { GuidOf = id => id.UID() };
                service.Register(App.DistId, (name, args) => ZoneMessageSystem.Run(name, ToData(args)).Coroutine());
                return service;
            }

            private static ChainTimer s_CupTimer;

            /// <summary>
            /// The zone's own moves on the cup's nodes, on the game clock (the start starts it):
            /// each round is settled once its result time has passed, and the cup is dropped, its
            /// servers told to reset, when it finishes.
            /// </summary>
            public static void StartCupTimer()
            {
                s_CupTimer?.Dispose();
                s_CupTimer = CupMatchSystem.CupTimer("Zone.ZoneCup").SetHandler(timer =>
                {
                    if (ZoneCupState.IsResult(timer.State))
                    {
                        Service.SettleCupRound(timer.StartTime, ZoneCupState.GetStateRound(timer.State));
                    }
                    else if (ZoneCupState.IsOver(timer.State))
                    {
                        Service.ResetCup(timer.StartTime);
                    }
                });
                s_CupTimer.Start();
            }

            public static ETTask<DData> SendZone(long key, ushort msg, DData args)
            {
                return Send(key, msg, App.DistId, args);
            }

            /// <summary>
            /// A request as the merged server, to the zone of the god season it was last in.
            /// </summary>
            public static ETTask<DData> SendZone(MergedServerConfig server, ushort msg, DData args)
            {
                return Send(server.GodVersion, msg, server.DistId, args);
            }

            /// <summary>
            /// A request whose reply nobody waits for.
            /// </summary>
            public static void PostZone(long key, ushort msg, DData args)
            {
                Send(key, msg, App.DistId, args);
            }

            private static ETTask<DData> Send(long key, ushort msg, int dist, DData args)
            {
                return ETTask<DData>.FromResult(ToData(Service.Handle(key, msg, dist, args)));
            }

            private static DData ToData(Dictionary<string, object> values)
            {
                var data = new DData(values.Count);
                foreach (KeyValuePair<string, object> pair in values)
                {
                    data[pair.Key] = pair.Value;
                }
                return data;
            }
        }
    }
}
