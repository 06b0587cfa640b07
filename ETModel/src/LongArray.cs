using System;
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// A pooled, growing list of ids. Whoever holds one disposes it; Array is null once it is back
    /// in the pool.
    /// </summary>
    public class LongArray : IDisposable
    {
        private static readonly Stack<LongArray> s_Pool = new Stack<LongArray>();

        public long[] Array { get; private set; }

        public int Length { get; private set; }

        public int Count => this.Length;

        /// <summary>
        /// An empty array with room for capacity ids; exact keeps the storage to that size until it
        /// must grow.
        /// </summary>
        public static LongArray Create(int capacity, bool exact = false)
        {
            LongArray array = s_Pool.Count > 0 ? s_Pool.Pop() : new LongArray();
            int size = exact ? Math.Max(1, capacity) : Math.Max(4, capacity);
            array.Array = new long[size];
            array.Length = 0;
            return array;
        }

        public long this[int index]
        {
            get => this.Array[this.Check(index)];
            set => this.Array[this.Check(index)] = value;
        }

        private int Check(int index)
        {
            if ((uint)index >= (uint)this.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return index;
        }

        public void Add(long id)
        {
            if (this.Length == this.Array.Length)
            {
                long[] bigger = new long[this.Array.Length * 2];
                System.Array.Copy(this.Array, bigger, this.Length);
                this.Array = bigger;
            }
            this.Array[this.Length++] = id;
        }

        /// <summary>
        /// Appends the ids of other; with distinct only those not held yet.
        /// </summary>
        public void AddRange(LongArray other, bool distinct = false)
        {
            for (int i = 0; i < other.Length; i++)
            {
                if (!distinct || !this.Contains(other[i]))
                {
                    this.Add(other[i]);
                }
            }
        }

        public bool Contains(long id)
        {
            return System.Array.IndexOf(this.Array, id, 0, this.Length) >= 0;
        }

        public LongArray Copy()
        {
            LongArray copy = Create(this.Length);
            copy.AddRange(this);
            return copy;
        }

        /// <summary>
        /// Removes the zeroed entries, keeping the order of the others.
        /// </summary>
        public void Refresh()
        {
            int n = 0;
            for (int i = 0; i < this.Length; i++)
            {
                if (this.Array[i] != 0)
                {
                    this.Array[n++] = this.Array[i];
                }
            }
            this.Length = n;
        }

        public void Dispose()
        {
            if (this.Array == null)
            {
                return;
            }
            this.Array = null;
            this.Length = 0;
            s_Pool.Push(this);
        }

        public override string ToString()
        {
            return this.Array == null ? "[]" : $"[{string.Join(",", new ArraySegment<long>(this.Array, 0, this.Length))}]";
        }
    }
}
