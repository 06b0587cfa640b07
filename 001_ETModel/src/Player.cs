using System;
using System.Linq;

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

        public string Guid => this.Role.Guid;

        public long GetItemNum(int itemId)
        {
            return this.Role.GetItemNum(itemId);
        }

        public string Name => this.Role.Profile.Name;

        public Player(Role role)
        {
            this.Role = role;
            role.Player = this;
        }

        public RoleProfile Profile => this.Role.Profile;
        public EnsContainer<HeroEquipEns> HeroEquips => this.Role.HeroEquips;
        public EnsContainer<EquipEns> Equips => this.Role.Equips;
        public ThroneContainer Thrones => this.Role.Thrones;

        private ResonanceInfo resonanceInfo;

        public ResonanceInfo ResonanceInfo => this.resonanceInfo ??= new ResonanceInfo(this.Role);

        /// <summary>
        /// Actions in progress (BeginAction to EndAction); a player is not recycled during one.
        /// </summary>
        public int Actions { get; private set; }

        private bool recycle;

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
        /// Drops the player from memory when it has no session and no action runs: saved first
        /// unless the caller has just saved it.
        /// </summary>
        public void RecycleIfInactive(bool save = true)
        {
            PlayerComponent players = SingleComponent<PlayerComponent>.Instance;
            if (this.Actions > 0 || players?.Get(this.Role.Id) != this || SingleComponent<PlayerSessionComponent>.Instance?.GetAll().Any(s => s.Player == this) == true)
            {
                return;
            }
            if (save)
            {
                players.Unload(this.Role.Id).Coroutine();
            }
            else
            {
                players.Remove(this.Role.Id);
            }
        }

        /// <summary>
        /// Starts an action on the player; with recycle the player is recycled when the last
        /// action ends.
        /// </summary>
        public void BeginAction(bool recycle)
        {
            this.Actions++;
            this.recycle |= recycle;
        }

        /// <summary>
        /// Ends an action: the role is saved, and recycled when asked and no other action runs.
        /// </summary>
        public async ETTask EndAction(bool recycle)
        {
            this.Actions--;
            await SingleComponent<PlayerComponent>.Instance.Save(this.Role);
            if (this.Actions == 0 && (recycle || this.recycle))
            {
                this.recycle = false;
                this.RecycleIfInactive(false);
            }
        }

        /// <summary>
        /// Runs the action on the role now, as one action.
        /// </summary>
        public async ETTask ExecuteAction(Action<Role> action)
        {
            this.BeginAction(false);
            try
            {
                action(this.Role);
            }
            finally
            {
                await this.EndAction(false);
            }
        }

        public void LogError(string message)
        {
            this.Role.LogError(message);
        }
    }
}
