using System;
using System.Collections.Generic;

namespace ETModel
{
	public partial class RandomX
	{
		/// <summary>
		/// Picks count different items of source (all of them when count is larger) into result.
		/// </summary>
		public void SelectItems<T>(IList<T> source, int count, List<T> result)
		{
			SelectItems(source, count, result, item => item);
		}

		public void SelectItems<T, TResult>(IList<T> source, int count, List<TResult> result, Func<T, TResult> converter)
		{
			var n = Math.Min(count, source.Count);
			if (n <= 0)
			{
				return;
			}

			var indexes = IntArray.Get(n);
			SelectNFromM(source.Count, n, indexes);
			for (var i = 0; i < n; ++i)
			{
				result.Add(converter(source[indexes[i]]));
			}
			IntArray.Recycle(indexes);
		}

		/// <summary>
		/// Writes n different indices of [0, m) into result, drawn from this seed.
		/// </summary>
		public void SelectNFromM(int m, int n, int[] result)
		{
			if (m < n || m > IntArray.MaxLength)
			{
				throw new ArgumentException($"m >= n && m <= {IntArray.MaxLength}");
			}

			// A partial Fisher-Yates shuffle of 0..m-1: the first n places end up holding the pick.
			var array = IntArray.Get(m);
			for (var i = 0; i < n; ++i)
			{
				var j = i + Next(m - i);
				(array[i], array[j]) = (array[j], array[i]);
				result[i] = array[i];
			}
			IntArray.Recycle(array);
		}
	}
}
