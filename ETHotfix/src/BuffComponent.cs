/*
 * Tracks a unit's buffs keyed by buff id. AddBuff creates a buff or tops up an existing one, then
 * sets its end frame from the battlefield's frame timer. Update, run each frame, drops every buff
 * whose end frame has been reached.
 */
using System.Collections.Generic;

namespace ETHotfix
{
    /// <summary>
    /// The buffs on a unit by their unique id, each with its stacks, until it runs out.
    /// </summary>
    public class BuffComponent
    {
        private readonly SubUnit unit;
        /// <summary>
        /// The sorted dictionary keeps buffs ordered by id, so Update visits them in id order.
        /// </summary>
        private readonly SortedDictionary<long, Buff> buffs = new SortedDictionary<long, Buff>();

        public BuffComponent(SubUnit unit)
        {
            this.unit = unit;
        }

        public Buff GetBuff(long uid)
        {
            return this.buffs.TryGetValue(uid, out Buff buff) ? buff : null;
        }

        /// <summary>
        /// Adds the buff's stacks and starts its time again.
        /// </summary>
        public void AddBuff(SingleBuffData data, SubUnit from)
        {
            if (!this.buffs.TryGetValue(data.Id, out Buff buff))
            {
                buff = new Buff { Id = data.Id, FromId = from?.Id ?? 0 };
                this.buffs.Add(data.Id, buff);
            }
            // At least one stack is added, even when Layer is zero or negative.
            buff.RefCounter.RefCount += System.Math.Max(1, data.Layer);
            int frame = this.unit.BattleField.FrameTimer.Frame;
            // The buff's Time in seconds becomes a frame count that is rounded up; with Time 2 and
            // a FrameMs of 50 the buff ends 40 frames from now. A Time of 0 or less sets
            // int.MaxValue, so the buff never expires.
            buff.EndFrame = data.Time > 0 ? frame + (int)System.Math.Ceiling(data.Time * 1000 / FrameTimer.FrameMs) : int.MaxValue;
            this.unit.BattleField.BattleInfo.AddLog($"[{this.unit.GetName()}]获得增益{data.Id}x{buff.RefCounter.RefCount}", this.unit.IsEnemy);
        }

        public void Update()
        {
            int frame = this.unit.BattleField.FrameTimer.Frame;
            // This loops over a copy, because removing from the dictionary while enumerating it
            // would throw.
            foreach (Buff buff in new List<Buff>(this.buffs.Values))
            {
                // The test is less-or-equal, so a buff is removed on the very frame it reaches its
                // end frame.
                if (buff.EndFrame <= frame)
                {
                    this.buffs.Remove(buff.Id);
                }
            }
        }
    }
}
