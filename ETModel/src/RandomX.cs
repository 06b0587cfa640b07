/*
 * Provides a pseudo-random source that repeats for a given seed. Its state is a 48-bit linear
 * congruential value advanced under a per-instance lock, and every integer, float, Fix64, weighted
 * and shuffling helper draws from it through Next. Instances are built with a seed or taken from
 * the ConcurrentPool base through Get, which reseeds them, so the same seed and call sequence
 * replay the same values. Weighted picks ignore non-positive weights and scan cumulative sums
 * against a pivot below the total. RandUInt64 and RandInt64 alone use a shared System.Random
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace ETModel
{
	/// <summary>
	/// 可重复的随机数 (线性同余生成器)
	/// </summary>
	public partial class RandomX : ConcurrentPool<RandomX>
	{
		/////////////////////////////////////////////
		/// BASIC RANDOM 

		private static readonly System.Random s_Random   = new System.Random();
		/// <summary>
		/// A shared instance, seeded once when the type initializes, from DateMgr.Local.Now.
		/// </summary>
		public static readonly  RandomX       I          = new RandomX(DateMgr.Local.Now);

		/// <summary>
		/// In the weighted Select, weight lists up to this length use a stackalloc buffer and
		/// longer ones use a pooled List. Raising this value increases stack use per call.
		/// </summary>
		public static int SmartArrayAllocThreshold = 64;

		/// <summary>
		/// Holds the 48-bit generator state, not the seed as it was passed in.
		/// </summary>
		private long m_Seed;

	    private const long MULTIPLIER = 0x5DEECE66DL;
	    private const long ADDEND     = 0xBL;
	    /// <summary>
	    /// Keeps the state to its low 48 bits after every update.
	    /// </summary>
	    private const long MASK       = (1L << 48) - 1;

		public static RandomX Get(long seed = 0)
		{
			// Calling SetSeed after Take makes the sequence depend only on seed, whatever state a
			// reused instance had.
			var ret = RandomX.Take();
			ret.SetSeed(seed);
			return ret;
		}

	    public RandomX()
	    {
		    
	    }
	    
	    public RandomX(long seed)
	    {
		    SetSeed(seed);
	    }
	    
	    public RandomX(int seed)
	    {
		    SetSeed(seed);
	    }
	    
	    public void SetSeed(long seed)
	    {
		    lock (this)
		    {
			    // The XOR scrambles small seeds. It is applied again on each call, so passing
			    // GetSeed() back here does not restore the same state.
			    m_Seed = (seed ^ MULTIPLIER) & MASK;
		    }
	    }

	    public long GetSeed()
	    {
		    return m_Seed;
	    }

	    internal int BitsNext(int numBits)
	    {
		    lock (this)
		    {
			    // Advances state = (state·MULTIPLIER + ADDEND) mod 2^48 and returns its top
			    // numBits bits. With 32 bits the cast gives a signed int.
			    m_Seed = (m_Seed * MULTIPLIER + ADDEND) & MASK;
			    return (int)((m_Seed >> (48 - numBits)) & 0xFFFFFFFFL);
		    }
	    }

	    /// <summary>
	    /// 返回[0, int.MaxValue]
	    /// </summary>
	    /// <returns></returns>
	    public int Next()
	    {
		    int v = BitsNext(32);
		    // Math.Abs(int.MinValue) would throw OverflowException, so that one value is turned
		    // into 0 first. Results then span [0, int.MaxValue].
		    if (v == int.MinValue)
		    {
			    v = 0;
		    }

		    return Math.Abs(v);
	    }

	    public float Next(float n, int precise = 10000)
	    {
		    if (n == 0f)
		    {
			    return 0f;
		    }

		    // Scales n into integer steps of 1/precise. n = 2.5 gives div 25000 and a result in
		    // [0, 2.4999].
		    int div = (int)(n * precise);
		    return (1f * Next(div)) / precise;
	    }

	    public float Next(float start, float end, int precise = 10000)
	    {
		    if (start > end)
		    {
			    (start, end) = (end, start);
		    }

		    return start + Next(end - start, precise);
	    }

	    public bool True(float f, int precise = 10000)
	    {
		    if (f <= 0f)
		    {
			    return false;
		    }

		    // The chance of true is f's share of precise. f = 0.3 passes when Next(10000) < 3000,
		    // and any f ≥ 1 always passes.
		    return Next(precise) < ((int)(f * precise));
	    }

	    public bool True(Fix64 f, int precise = 10000)
	    {
		    if (f <= Fix64.zero)
		    {
			    return false;
		    }

		    return Next(precise) < ((int)(f.flt_value * precise));
	    }

	    public Fix64 Next(Fix64 n, int precise = 10000)
	    {
		    if (n == Fix64.zero)
		    {
			    return Fix64.zero;
		    }
		    
		    // Fix64 version of the float overload: it scales by precise, draws below the scaled
		    // value's int_value, then divides back.
		    Fix64 div = n * precise;
		    div = Fix64.New(Next(div.int_value));
		    return div / precise;
	    }

	    public Fix64 Next(Fix64 start, Fix64 end, int precise = 10000)
	    {
		    if (start > end)
		    {
			    (start, end) = (end, start);
		    }

		    return start + Next(end - start, precise);
	    }

	    public int Next(int n)
	    {
		    if (n == 0)
		    {
			    return 0;
		    }

		    // The result lies in [0, n) for positive n. An n of 0 returns 0 instead of dividing by
		    // zero.
		    return Next() % n;
	    }

	    /// <summary>
	    /// 采用左闭右开区间算法
	    /// </summary>
	    /// <param name="start"></param>
	    /// <param name="end"></param>
	    /// <returns></returns>
	    public int Next(int start, int end)
	    {
		    if (start > end)
		    {
			    (start, end) = (end, start);
		    }

		    // Equal bounds give Next(0) = 0, so start is returned.
		    return start + Next(end - start);
	    }
	    
	    /// <summary>
	    /// 采用左右闭区间算法
	    /// </summary>
	    /// <param name="start"></param>
	    /// <param name="end"></param>
	    /// <returns></returns>
	    public int Select(int start, int end)
	    {
		    if (start == end)
		    {
			    return start;
		    }

		    if (start > end)
		    {
			    (start, end) = (end, start);
		    }

		    // The +1 makes end reachable: Select(1, 3) returns 1 + Next(3), which is 1, 2 or 3.
		    return start + Next(end - start + 1);
	    }
	    
	    /// <summary>
	    /// 随机选择列表中元素
	    /// </summary>
	    /// <param name="source"></param>
	    /// <typeparam name="T"></typeparam>
	    /// <returns></returns>
	    public T SelectItem<T>(IList<T> source)
	    {
		    if (source == null || source.Count == 0)
		    {
			    return default(T);
		    }

		    return source[Next(source.Count)];
	    }

	    public TResult SelectItem<T, TResult>(IList<T> source, Func<T, TResult> converter)
	    {
		    if (source == null || source.Count == 0)
		    {
			    return default(TResult);
		    }

		    return converter(source[Next(source.Count)]);
	    }

	    /// <summary>
	    /// 随机选择多个
	    /// </summary>
	    /// <param name="source">数据源</param>
	    /// <param name="count">次数</param>
	    /// <typeparam name="T"></typeparam>
	    /// <returns></returns>
	    public List<T> SelectItems<T>(IList<T> source, int count)
	    {
		    if (source == null || source.Count == 0)
		    {
			    return null;
		    }

		    // Capacity is preset to count; the overload that takes the output list does the
		    // filling.
		    List<T> ret = new List<T>(count);
		    SelectItems(source, count, ret);
		    return ret;
	    }

	    public List<TResult> SelectItems<T, TResult>(IList<T> source, int count, Func<T, TResult> converter)
	    {
		    if (source == null || source.Count == 0)
		    {
			    return null;
		    }

		    List<TResult> ret = new List<TResult>(count);
		    SelectItems(source, count, ret, converter);
		    return ret;
	    }

	    public Dictionary<T, int> SelectItemsAsDict<T>(IList<T> datas, int count)
	    {
		    if (datas == null || datas.Count == 0)
		    {
			    return null;     
		    }

		    var datasCount = datas.Count;
		    var dict       = new Dictionary<T, int>(count);
		    // Draws count times with replacement and counts the hits for each element. The counts
		    // sum to count, and only drawn elements get keys.
		    for (var i = 0; i < count; i++)  
		    {
			    var data = datas[Next(datasCount)];
			    if (!dict.ContainsKey(data))
			    {
				    dict[data] = 1;
			    }
			    else
			    {
				    dict[data] += 1;
			    }
		    }

		    return dict;
	    }

	    public Dictionary<TResult, int> SelectItemsAsDict<T, TResult>(IList<T>   datas, int count,
	                                                              Func<T, TResult> converter)
	    {
		    if (datas == null || datas.Count == 0)
		    {
			    return null;
		    }

		    var datasCount = datas.Count;
		    var dict       = new Dictionary<TResult, int>(count);
		    for (var i = 0; i < count; i++)
		    {
			    var data = converter(datas[Next(datasCount)]);
			    if (!dict.ContainsKey(data))
			    {
				    dict[data] = 1;
			    }
			    else
			    {
				    dict[data] += 1;
			    }
		    }

		    return dict;
	    }

	    public Dictionary<int, int> SelectMulti(List<DData> list, int count)
	    {
		    if (list == null || list.Count == 0)
		    {
			    return null;
		    }

		    var rates = Pools.GetList<int>();
		    foreach (var data in list)
		    {
			    // Each entry's weight is read from its "rate" key with 0 as the default. List
			    // positions become the keys of the result.
			    rates.Add(data.QueryInt("rate", 0));
		    }

		    var ret = SelectMultiInner(rates, count);
		    Pools.Release(rates);
		    return ret;
	    }

	    public Dictionary<int, int> SelectMulti(DData[] list, int count)
	    {
		    if (list == null || list.Length == 0)
		    {
			    return null;
		    }

		    var rates = Pools.GetList<int>();
		    foreach (var data in list)
		    {
			    rates.Add(data.QueryInt("rate", 0));
		    }

		    var ret = SelectMultiInner(rates, count);
		    Pools.Release(rates);
		    return ret;
	    }
	    
	    public Dictionary<int, int> SelectMulti(List<int> weights, int count)
	    {
		    return SelectMultiInner(weights, count);
	    }

	    public Dictionary<int, int> SelectMulti(int[] weights, int count)
	    {
		    return SelectMultiInner(weights, count);
	    }

	    private Dictionary<int, int> SelectMultiInner(IList<int> weights, int count)
	    {
		    if (weights == null || weights.Count <= 0)
		    {
			    return null;
		    }

		    var totalWeight = 0;
		    foreach (int w in weights)
		    {
			    // Negative weights count as zero here and are skipped in the sweep below, so they
			    // are never picked.
			    totalWeight += Math.Max(w, 0);
		    }

		    if (totalWeight <= 0)
		    {
			    return null;
		    }

		    var len = weights.Count;
		    var ret = new Dictionary<int, int>(Math.Min(len, count));

		    var pivots = Pools.GetList<int>();
		    for (var i = 0; i < count; i++)
		    {
			    // Each draw gets its own pivot in [0, totalWeight), which is sampling with
			    // replacement.
			    pivots.Add(Next(totalWeight));
		    }

		    // The single sweep below needs the pivots in ascending order.
		    SortHelper.SortQ(pivots, (lhs, rhs) => lhs - rhs, true);

		    var pivotAt       = 0;
		    var cumulativeSum = 0;
		    for (var i = 0; i < len; i++)
		    {
			    var weight = weights[i];
			    if (weight > 0)
			    {
				    cumulativeSum += weight;
				    // Every pivot below the running sum falls in element i's band. Example:
				    // weights [1,0,3], count 2, pivots 0 and 2. i=0 claims pivot 0 (0<1), and i=2
				    // claims pivot 2 (2<4), giving {0:1, 2:1}.
				    while (pivotAt < count)
				    {
					    if (cumulativeSum <= pivots[pivotAt])
					    {
						    break;
					    }

					    ++pivotAt;

					    if (!ret.ContainsKey(i))
					    {
						    ret[i] = 1;
					    }
					    else
					    {
						    ret[i] += 1;
					    }
				    }

				    // Once all pivots are assigned, later elements cannot receive any.
				    if (pivotAt >= count)
				    {
					    break;
				    }
			    }
		    }

		    Pools.Release(pivots);
		    return ret;
	    }

	    /// <summary>
	    /// NOTE:
	    ///   result结果会极大可能与source顺序相反
	    /// </summary>
	    /// <param name="source"></param>
	    /// <param name="count"></param>
	    /// <param name="disarrange"></param>
	    /// <typeparam name="T"></typeparam>
	    /// <returns></returns>
	    public List<T> SelectN<T>(List<T> source, int count, bool disarrange = false)
	    {
		    var ret = new List<T>();
		    SelectN(source, ret, count, disarrange);
		    return ret;
	    }

	    /// <summary>
	    /// NOTE:
	    ///   result结果极大可能与source顺序相反
	    /// </summary>
	    /// <param name="source"></param>
	    /// <param name="result"></param>
	    /// <param name="count"></param>
	    /// <param name="disarrange"></param>
	    /// <typeparam name="T"></typeparam>
	    public void SelectN<T>(List<T> source, List<T> result, int count, bool disarrange = false)
	    {
		    var sourceLen = source.Count;
		    if (sourceLen == 0)
		    {
			    return;
		    }

		    var resultStartAt = result.Count;
		    // Starts the no-repeat check from the last element already in result, found by its
		    // first match in source, so new items carry on an existing sequence.
		    var lastIdx       = resultStartAt > 0 ? source.IndexOf(result[resultStartAt - 1]) : -1;

		    if (sourceLen == 1)
		    {
			    // With one source item and disarrange, at most one copy is appended, and only when
			    // no previous element was found in source.
			    if (disarrange)
			    {
				    if (lastIdx < 0)
				    {
					    result.Add(source[0]);
				    }
				    else
				    {
					    return;
				    }
			    }
			    else
			    {
				    var v = source[0];
				    for (var i = resultStartAt; i < count; i++)
				    {
					    result.Add(v);
				    }
			    }
		    }
		    else
		    {
			    // Loops until result holds count items in total, so count is a target size, not
			    // the number to append.
			    for (var i = resultStartAt; i < count; i++)
			    {
				    var selectIdx = Next(sourceLen);
				    if (disarrange)
				    {
					    if (selectIdx == lastIdx)
					    {
						    // A repeat of the previous index is moved to the next index, wrapping
						    // at the end, so no two adjacent picks are equal.
						    selectIdx = (selectIdx + 1) % sourceLen;
					    }
				    }

				    result.Add(source[selectIdx]);
				    lastIdx = selectIdx;
			    }
		    }
	    }



	    /// /////////////////////
	    /// Select with weights
	    /// /////////////////////

	    /// <param name="weights"></param>
	    /// <param name="length"></param>
	    /// <param name="totalWeight">预设为-1, 不传或n<0时将会重新计算</param>
	    /// <returns></returns>
	    private int Select(List<int> weights, int length, int totalWeight)
	    {
		    if (length <= 0)
		    {
			    return -1;
		    }

		    // A non-positive totalWeight means none was supplied, so it is recomputed from the
		    // positive weights. A supplied total must equal that sum.
		    if (totalWeight <= 0)
		    {
			    totalWeight = 0;
			    for (var i = 0; i < length; i++)
			    {
				    var weight = weights[i];
				    if (weight > 0)
				    {
					    totalWeight += weights[i];
				    }
			    }
		    }

		    if (totalWeight <= 0)
		    {
			    return -1;
		    }

		    // Example: weights [2,0,5], total 7. Pivot 0 or 1 selects index 0, pivots 2 through 6
		    // select index 2, and the zero weight is skipped.
		    var pivot         = Next(totalWeight);
		    var cumulativeSum = 0;
		    for (int i = 0; i < length; i++)
		    {
			    var weight = weights[i];
			    if (weight > 0)
			    {
				    cumulativeSum += weight;
				    if (pivot < cumulativeSum)
				    {
					    return i;
				    }
			    }
		    }

		    return -1;
	    }

	    /// <inheritdoc cref="Select(List{int},int,int)"/>
	    private int Select(ReadOnlySpan<int> weights, int length, int totalWeight)
	    {
		    // Same scan over a span, so the generic Select can pass its stackalloc buffer without
		    // copying.
		    if (length <= 0)
		    {
			    return -1;
		    }

		    if (totalWeight <= 0)
		    {
			    totalWeight = 0;
			    for (var i = 0; i < length; i++)
			    {
				    var weight = weights[i];
				    if (weight > 0)
				    {
					    totalWeight += weights[i];
				    }
			    }
		    }

		    if (totalWeight <= 0)
		    {
			    return -1;
		    }

		    var pivot         = Next(totalWeight);
		    var cumulativeSum = 0;
		    for (int i = 0; i < length; i++)
		    {
			    var weight = weights[i];
			    if (weight > 0)
			    {
				    cumulativeSum += weight;
				    if (pivot < cumulativeSum)
				    {
					    return i;
				    }
			    }
		    }
		    return -1;
    }

	    public int Select(List<int> weights, int totalWeight = -1)
	    {
		    if (weights == null)
		    {
			    return -1;
		    }

		    return Select(weights, weights.Count, totalWeight);
	    }

	    public int Select(int[] weights, int totalWeight = -1)
	    {
		    if (weights == null)
		    {
			    return -1;
		    }

		    return Select((ReadOnlySpan<int>)weights, weights.Length, totalWeight);
	    }

	    private T Select<T>(IList<T> source, int length, Func<T, int> weightGetter)
	    {
		    if (length <= 0)
		    {
			    return default(T);
		    }

		    var totalWeight = 0;
		    var selectIdx   = -1;

		    // weightGetter is called exactly once per element. The weights are cached so the scan
		    // sees the same values.
		    if (length <= SmartArrayAllocThreshold)
		    {
			    Span<int> weights = stackalloc int[length];
			    for (var i = 0; i < length; i++)
			    {
				    var weight = weightGetter(source[i]);
				    weights[i] =  weight;
				    totalWeight      += Math.Max(weight, 0);
			    }
			    if (totalWeight > 0)
			    {
				    // The total is already known, so the span Select skips its recount. A zero
				    // total skips this call, leaving selectIdx at -1 and returning default(T).
				    selectIdx = Select(weights, length, totalWeight);
			    }
		    }
		    else
		    {
			    var weights = Pools.GetList<int>();
			    for (var i = 0; i < length; i++)
			    {
				    var weight = weightGetter(source[i]);
				    weights.Add(weight);
				    totalWeight += Math.Max(weight, 0);
			    }

			    // Here a zero total makes Select recount and then return -1, the same outcome as
			    // the stack path.
			    selectIdx = Select(weights, totalWeight);
			    Pools.Release(weights);
		    }
		    
		    if (selectIdx >= 0)
		    {
			    return source[selectIdx];
		    }

		    return default(T);
	    }

		/// <param name="source"></param>
		/// <param name="weightGetter">元素到权重的转换器, 如返回-1, 则该项元素在output中不导出</param>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
	    public T Select<T>(List<T> source, Func<T, int> weightGetter)
	    {
		    if (source == null)
		    {
			    return default(T);
		    }

		    return Select(source, source.Count, weightGetter);
	    }

	    public T Select<T>(T[] source, Func<T, int> weightGetter)
	    {
		    if (source == null)
		    {
			    return default(T);
		    }

		    return Select(source, source.Length, weightGetter);
	    }
	    
	    private T Select<T>(IList<T> source, int length, Func<T, int, int> weightGetter)
	    {
		    if (length <= 0)
		    {
			    return default(T);
		    }

		    var totalWeight = 0;
		    var selectIdx   = -1;

		    if (length <= SmartArrayAllocThreshold)
		    {
			    Span<int> weights = stackalloc int[length];
			    for (var i = 0; i < length; i++)
			    {
				    // The getter also receives the element's index, so a weight can depend on
				    // position.
				    var weight = weightGetter(source[i], i);
				    weights[i] =  weight;
				    totalWeight      += Math.Max(weight, 0);
			    }
			    if (totalWeight > 0)
			    {
				    selectIdx = Select(weights, length, totalWeight);
			    }
		    }
		    else
		    {
			    var weights = Pools.GetList<int>();
			    for (var i = 0; i < length; i++)
			    {
				    var weight = weightGetter(source[i], i);
				    weights.Add(weight);
				    totalWeight += Math.Max(weight, 0);
			    }

			    selectIdx = Select(weights, totalWeight);
			    Pools.Release(weights);
		    }
		    
		    if (selectIdx >= 0)
		    {
			    return source[selectIdx];
		    }

		    return default(T);
	    }
	    public T Select<T>(List<T> source, Func<T, int, int> weightGetter)
	    {
		    if (source == null)
		    {
			    return default(T);
		    }

		    return Select(source, source.Count, weightGetter);
	    }

	    public T Select<T>(T[] source, Func<T, int, int> weightGetter)
	    {
		    if (source == null)
		    {
			    return default(T);
		    }

		    return Select(source, source.Length, weightGetter);
	    }

	    public DData Select(DData[] source, string weightKey = "rate")
	    {
		    if (source == null)
		    {
			    return null;
		    }

		    // weightKey names the field read as each element's weight, with 0 passed as the
		    // default.
		    return Select(source, (data) => data.QueryInt(weightKey, 0));
	    }
	    
	    public DData Select(List<DData> source, string weightKey = "rate")
	    {
		    if (source == null)
		    {
			    return null;
		    }

		    return Select(source, (data) => data.QueryInt(weightKey, 0));
	    }

		public int[] SelectNFromM(int m, int n)
		{
			// m is capped at IntArray.MaxLength (65536). m < n or a larger m throws
			// ArgumentException.
			if (m < n || m > IntArray.MaxLength)
			{
				throw new ArgumentException($"m >= n && m <= {IntArray.MaxLength}");
			}
			var array = new int[n];
			SelectNFromM(m, n, array);
			return array;
		}

		public void Disorder<T>(IList<T> list)
		{
			Disorder(list, 0, list.Count);
		}

		/// <summary>
		/// 打乱区间
		/// </summary>
		/// <param name="list"></param>
		/// <param name="startIndex"></param>
		/// <param name="count"></param>
		/// <typeparam name="T"></typeparam>
		/// <exception cref="ArgumentException"></exception>
		public void Disorder<T>(IList<T> list, int startIndex, int count)
		{
			if (startIndex + count > list.Count)
			{
				throw new ArgumentException("startIndex + count <= list.Count");
			}
			int num;
			while (count > 0)
			{
				// Forward Fisher–Yates shuffle: position startIndex swaps with a uniform pick from
				// the remaining count positions, then the window shrinks. For count 3 at index 0,
				// picks come from 0..2, then 1..2, then 2 alone.
				num = Next(count--) + startIndex;
				if (num != startIndex)
				{
					var tmp = list[startIndex];
					list[startIndex] = list[num];
					list[num] = tmp;
				}
				startIndex++;
			}
		}

		public void Disorder<T>(T[] array)
		{
			Disorder(array, 0, array.Length);
		}
		public void Disorder<T>(T[] array, int startIndex, int count)
		{
			// Throws ArgumentException when startIndex + count passes the end. The shuffle below
			// matches the IList version.
			if (startIndex + count > array.Length)
			{
				throw new ArgumentException("startIndex + count <= array.Length");
			}

			int num;
			while (count > 0)
			{
				num = Next(count--) + startIndex;
				if (num != startIndex)
				{
					var tmp = array[startIndex];
					array[startIndex] = array[num];
					array[num] = tmp;
				}
				startIndex++;
			}
		}

		public T Select<T>(Dictionary<T, int> source)
		{
			if (source == null || source.Count == 0)
			{
				return default(T);
			}

			var totalWeight = 0;
			foreach (var kv in source)
			{
				totalWeight += kv.Value;
			}

			if (totalWeight <= 0)
			{
				return default(T);
			}

			var pivot         = Next(totalWeight);
			var cumulativeSum = 0;
			// Keys are tried in the dictionary's enumeration order, and each covers a band as wide
			// as its positive value.
			foreach (var kv in source)
			{
				if (kv.Value > 0)
				{
					cumulativeSum += kv.Value;
					if (pivot < cumulativeSum)
					{
						return kv.Key;
					}
				}
			}

			return default(T);
		}

		public int SelectTimes(float percent, int times)
		{
			if (percent > 1.0f)
			{
				throw new ArgumentOutOfRangeException("percent must not greater then 1.0f");
			}

			if (percent <= 0f || times <= 0)
			{
				return 0;
			}
			
			int result = 0;
			// When times is at least 1/percent (truncated), the result is the fixed
			// floor(times·percent) with no draw. For example, percent 0.25 and times 10 give 2.
			int times_percent = (int)(1f / percent);
			if(times >= times_percent)
			{
				result = (int)(times * percent);
				return result;
			}
			// Otherwise a single trial decides 0 or 1. Next(1f, 10000) gives a value in [0,
			// 0.9999] in steps of 1/10000, so percent 0.25 with times 3 gives 1 about a quarter of
			// the time.
			float random      = Next(1f, 10000);
			if (random < percent)
			{
				result += 1;
			}
			
			return result;
		}
		
		public int SelectTimes(int percent, int times)
		{
			if (percent <= 0 || times <= 0)
			{
				return 0;
			}

			if (percent >= 100)
			{
				return times;
			}

			// percent is a whole percentage. Each full block of 100 trials gives exactly percent
			// successes, and only the rest are rolled. For percent 30 and times 250: 60 fixed,
			// then 50 rolls at 30%.
			var ret = (times >= 100) ? times / 100 * percent : 0;
			times %= 100;

			while (times-- > 0)
			{
				if (Next(100) < percent)
				{
					ret += 1;
				}
			}

			return ret;
		}
		
		public string Nonce(int length = 12)
		{
			return Nonce(NonceValues, length);
		}

		public string Nonce(string source, int length)
		{
			var sourceLen = source.Length;
			// The buffer is on the stack, so length sets stack use. Each character is an
			// independent uniform pick from source, and repeats are allowed.
			Span<char> ret = stackalloc char[length];
			for (var i = 0; i < length; i++)
			{
				ret[i] = source[Next(sourceLen)];
			}

			return ret.ToString();
		}

		/// <summary>
		/// 62 characters: digits, then upper and lower case letters.
		/// </summary>
		private const string NonceValues = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

		/// <summary>
		/// Pools int arrays in buckets of fixed capacities, with a lock on the bucket map.
		/// </summary>
		private class IntArray
		{
			public const int MaxLength = 65536;
			
			private static int[] s_Capacity = new[] { 16, 64, 256, 1024, 4096, 16384, MaxLength};
			
			public static int[] Get(int length)
			{
				int[] array;
				// Rounds length up to a bucket size. Get(100) returns a 256-long array whose first
				// 100 entries are 0..99; entries past length keep whatever a previous user left
				// there.
				var index = GetIndex(length);
				lock (s_Queues)
				{
					if (!s_Queues.TryGetValue(index, out var queue))
					{
						queue = new Queue<int[]>();
						s_Queues.Add(index, queue);
					}
					if (queue.Count > 0)
					{
						array = queue.Dequeue();
                    }
					else
					{
						array = new int[index];
					}
				}

				for (int i = 0; i < length; ++i)
					array[i] = i;
				
				return array;
			}

			public static void Recycle(int[] array)
			{
				lock (s_Queues)
				{
                    // Buckets are keyed by array length, which matches a bucket size only for
                    // arrays that came from Get. Any other length throws KeyNotFoundException.
                    s_Queues[array.Length].Enqueue(array);
				}
			}

			private static int GetIndex(int length)
			{
				for (var i = 0; i < s_Capacity.Length; ++i)
				{
					if (length <= s_Capacity[i])
					{
						return s_Capacity[i];
					}
				}

				return MaxLength;
			}
			/// <summary>
			/// Writes the sequence 0..length-1 into the span.
			/// </summary>
			public static void InitArray(Span<int> span)
			{
				var l = span.Length;
				for (var i = 0; i < l; ++i)
					span[i] = i;
			}

			private static readonly Dictionary<int, Queue<int[]>> s_Queues = new();
		}

	    public static ulong RandUInt64()
	    {
		    // Draws from the shared System.Random, not the seeded state, so these values do not
		    // repeat with the seed.
		    byte[] buffer = new byte[sizeof(Int64)];
		    s_Random.NextBytes(buffer);
		    return BitConverter.ToUInt64(buffer, 0);
	    }
	    
	    public static Int64 RandInt64()
	    {
		    byte[] buffer = new byte[sizeof(Int64)];
		    s_Random.NextBytes(buffer);
		    return BitConverter.ToInt64(buffer, 0);
	    }
    }
}
