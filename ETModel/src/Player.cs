using System;

namespace ETModel
{
    /// <summary>
    /// A role held in this server's memory.
    /// </summary>
    public class Player
    {
        public Role Role;

        /// <summary>
        /// The battles the player has been given and not fought yet, by battle type.
        /// </summary>
        public readonly System.Collections.Generic.Dictionary<int, DData> Battles = new System.Collections.Generic.Dictionary<int, DData>();

        /// <summary>
        /// The team that last fought a battle of each type.
        /// </summary>
        public readonly System.Collections.Generic.Dictionary<int, DData> BattleTeams = new System.Collections.Generic.Dictionary<int, DData>();

        /// <summary>
        /// What the player's current flows keep while it is online (not stored).
        /// </summary>
        public readonly DData Other = new DData();

        /// <summary>
        /// The client's session, while one is logged in.
        /// </summary>
        public PlayerSession Session;

        private int actions;

        public string Guid => this.Role.Guid;

        public long ActorId => this.Role.ActorId;

        public bool IsConnected => this.Session != null;

        /// <summary>
        /// Whether a client is logged in as this player (it has a session).
        /// </summary>
        public bool IsLoggedIn => this.IsConnected;

        /// <summary>
        /// An action on the player is running: it is not recycled meanwhile.
        /// </summary>
        public bool IsBusy => this.actions > 0;

        public long GetItemNum(int itemId)
        {
            return this.Role.GetItemNum(itemId);
        }

        public string Name => this.Role.Profile.Name;

        public Player(Role role)
        {
            this.Role = role;
            role.Player = this;
            role.BindParts();
        }

        /// <summary>
        /// Queues an action on the player's role: it runs on the main thread after the current
        /// work, in the order queued.
        /// </summary>
        public void SendAction(System.Action<Role> action)
        {
            this.Run(action, "action").Coroutine();
        }

        /// <summary>
        /// Queues an action on the player's role and resumes when it has run.
        /// </summary>
        public ETTask Run(System.Action<Role> action, string name)
        {
            var task = ETTask.Create();
            MainThreadSynchronizationContext.Instance.Post(() =>
            {
                try
                {
                    action(this.Role);
                }
                catch (System.Exception e)
                {
                    Log.Error($"{name} on {this.Guid}: {e}");
                }
                task.SetResult();
            });
            return task;
        }

        public RoleProfile Profile => this.Role.Profile;
        public EnsContainer<HeroEquipEns> HeroEquips => this.Role.HeroEquips;
        public EnsContainer<EquipEns> Equips => this.Role.Equips;
        public ThroneContainer Thrones => this.Role.Thrones;

        private ResonanceInfo resonanceInfo;

        public ResonanceInfo ResonanceInfo => this.resonanceInfo ??= new ResonanceInfo(this.Role);

        public UnitEns GetUnit(long iid)
        {
            return this.Role.GetUnit(iid);
        }

        public EquipEns GetBagEquip(long iid)
        {
            return this.Role.Equips.Get(iid);
        }

        public void AddExtraMessage(int type, long id)
        {
            this.Role.AddExtraMessage(type, id);
        }

        /// <summary>
        /// Takes num of the bag equip in the slot; the last one leaves the bag.
        /// </summary>
        public void CostEquip(int index, int num, string src)
        {
            if (!this.Role.Equips.Items.TryGetValue(index, out EquipEns equip))
            {
                return;
            }
            equip.Amount -= num;
            if (equip.Amount <= 0)
            {
                this.Role.Equips.Remove(index);
            }
        }

        public void RemoveUnit(long iid, string src, bool notify)
        {
            if (this.Role.UnitContainer.Remove(iid) && notify)
            {
                this.AddExtraMessage((int)ExtraMessageType.RemoveUnit, iid);
            }
        }

        /// <summary>
        /// Takes the emblem off the unit: out of the unit's slots and off the emblem's wearers.
        /// </summary>
        public void TakeOffEmblem(long emblemIid, long unitIid)
        {
            UnitEns unit = this.GetUnit(unitIid);
            for (int slot = 0; unit != null && slot < unit.Emblems.Length; slot++)
            {
                if (unit.GetEmblem(slot) == emblemIid)
                {
                    unit.SetEmblem(slot, 0);
                }
            }
            this.Role.Emblems.Get(emblemIid)?.Wearers.Remove(unitIid);
        }

        /// <summary>
        /// Takes the unit off the throne; with refresh the unit's power drops the throne's share.
        /// </summary>
        public void TakeOffThrone(int throneId, long unitIid, bool refresh)
        {
            ThroneEns throne = this.Thrones.Get(throneId);
            int pos = throne?.GetUnitPos(unitIid) ?? -1;
            if (pos >= 0)
            {
                throne.Units[pos] = 0;
            }
            UnitEns unit = this.GetUnit(unitIid);
            if (unit != null && unit.Throne == throneId)
            {
                unit.Throne = 0;
                if (refresh)
                {
                    unit.RefreshThrone();
                }
            }
        }

        /// <summary>
        /// Runs the action in the player's queue, after the actions queued before it.
        /// </summary>
        public async ETTask ExecuteAction(Func<Role, ETTask> action, string name = "ExecuteAction")
        {
            using (await CoroutineLockComponent.Instance.Wait(CoroutineLockType.Player, this.Role.Id, name))
            {
                this.actions++;
                try
                {
                    await action(this.Role);
                }
                finally
                {
                    this.actions--;
                }
            }
        }

        public ETTask ExecuteAction(Action<Role> action, string name = "ExecuteAction")
        {
            return this.ExecuteAction(role =>
            {
                action(role);
                return ETTask.CompletedTask;
            }, name);
        }

        /// <summary>
        /// Marks an action on the player as begun; with online, the player must be logged in.
        /// </summary>
        public void BeginAction(bool online)
        {
            if (online && !this.IsConnected)
            {
                throw new InvalidOperationException($"{this.Guid} is not online");
            }
            this.actions++;
        }

        /// <summary>
        /// Ends an action begun with BeginAction and saves the role; an action not only for an
        /// online player then recycles it if it is inactive.
        /// </summary>
        public async ETTask EndAction(bool online)
        {
            this.actions--;
            await PlayerComponent.Instance.Save(this.Role);
            if (!online)
            {
                this.RecycleIfInactive(false);
            }
        }

        /// <summary>
        /// Drops the player from memory (saving it first with save) when no client is logged in
        /// and no action runs.
        /// </summary>
        public void RecycleIfInactive(bool save = true)
        {
            if (!this.IsConnected && !this.IsBusy)
            {
                PlayerComponent.Instance.Recycle(this, save).Coroutine();
            }
        }

        public void LogError(string message)
        {
            this.Role.LogError(message);
        }
    }
}
