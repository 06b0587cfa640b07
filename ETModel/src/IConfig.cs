/*
 * Wraps one loaded DData row and gives subclasses typed readers over its columns. Load stores the
 * row and reads Id from it. Initialize runs once per row: it builds the bonus list from the Bonus
 * column and then calls OnInitialized. GetBonusInfos calls Initialize first, so the list is ready
 * however the row is reached. Fix64 columns are converted from their numeric value by scaling by
 * 2^32 and rounding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace ETModel
{
    /// <summary>
    /// A config row: the columns it was loaded with, read by name. A row parses itself on first use
    /// (Initialize); its reward column "Bonus" holds (item, count) pairs.
    /// </summary>
    public abstract class IConfig
    {
        public int Id { get; set; }

        /// <summary>
        /// Starts true. A subclass can set it false to skip BuildBonus, and BuildBonus sets it
        /// false when the column gives no entries. When BuildBonus is skipped, m_BonusList stays
        /// null and GetBonusInfos returns null.
        /// </summary>
        protected bool m_HasBonus = true;
        protected bool m_Initialized;
        protected List<BonusInfo> m_BonusList;

        /// <summary>
        /// Starts as DData.Empty, so a reader called before Load reads an empty row rather than a
        /// null reference.
        /// </summary>
        private DData m_Row = DData.Empty;

        internal void Load(DData row)
        {
            this.m_Row = row;
            this.Id = row.QueryInt("Id");
        }

        /// <summary>
        /// Returns true only on the first call; later calls do nothing and return false. The flag
        /// is set before BuildBonus runs, so if BuildBonus throws it is not retried on a later
        /// call.
        /// </summary>
        public virtual bool Initialize()
        {
            if (this.m_Initialized)
            {
                return false;
            }
            this.m_Initialized = true;
            this.BuildBonus();
            this.OnInitialized();
            return true;
        }

        protected virtual void BuildBonus()
        {
            if (!this.m_HasBonus)
            {
                return;
            }
            // BonusInfo.Export turns the flat Bonus int array into entries. An empty or missing
            // column leaves an empty list and clears m_HasBonus.
            this.m_BonusList = new List<BonusInfo>(BonusInfo.Export(this.QueryIntArrayS("Bonus")));
            this.m_HasBonus = this.m_BonusList.Count > 0;
        }

        protected virtual void OnInitialized()
        {
        }

        public List<BonusInfo> GetBonusInfos()
        {
            this.Initialize();
            return this.m_BonusList;
        }

        protected int QueryInt(string key) => this.m_Row.QueryInt(key);

        protected string QueryString(string key) => this.m_Row.QueryString(key);

        protected bool QueryBoolean(string key) => this.m_Row.QueryBoolean(key);

        protected Fix64 QueryFix64(string key)
        {
            object value = this.m_Row.Query(key);
            return value == null ? Fix64.zero : ToFix64(value);
        }

        internal static Fix64 ToFix64(object value)
        {
            // 4294967296.0 is 2^32, the Fix64 scale, so a cell of 0.25 becomes raw 1073741824. A
            // string cell is parsed in invariant culture.
            return Fix64.FromRaw((long)Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture) * 4294967296.0));
        }

        /// <summary>
        /// An int array column; a missing column gives an empty array.
        /// </summary>
        protected int[] QueryIntArrayS(string key)
        {
            // Anything that is not an IList, a missing column included, gives an empty array. Each
            // element goes through Convert.ToInt32, so a non-numeric element throws.
            if (!(this.m_Row.Query(key) is IList list))
            {
                return Array.Empty<int>();
            }
            var result = new int[list.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Convert.ToInt32(list[i], CultureInfo.InvariantCulture);
            }
            return result;
        }

        /// <summary>
        /// An enum column, by name or by number.
        /// </summary>
        protected TEnum QueryEnum<TEnum>(string key) where TEnum : struct, Enum
        {
            object value = this.m_Row.Query(key);
            // A name is parsed case-sensitively, and an unknown name throws ArgumentException. A
            // number is converted with Enum.ToObject, which does not check that the value is
            // defined.
            if (value is string name)
            {
                return Enum.Parse<TEnum>(name);
            }
            return value == null ? default : (TEnum)Enum.ToObject(typeof(TEnum), value);
        }
    }
}
