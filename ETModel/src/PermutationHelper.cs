/*
 * Builds lists of int arrays holding the m-element combinations of an array and the orderings of
 * those elements. GetCombination picks index sets recursively and copies the chosen values into a
 * fresh array for each result. GetPermutation passes each combination to CalcPermutation, a
 * swap-recurse-swap backtrack that changes its input in place and puts it back before returning.
 * Asking for more elements than the array holds returns null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ETModel
{
	/// <summary>
	/// 排列算法 
	/// </summary>
    public static class PermutationHelper
    {
	    public static void Swap(ref int a, ref int b)
	    {
		    var tmp = a;
		    a = b;
		    b = tmp;
	    }

	    /// <summary>
	    /// 从n个里面任选m个
	    /// </summary>
	    /// <param name="heroArr"></param>
	    /// <param name="num"></param>
	    /// <returns></returns>
	    public static List<int[]> GetCombination(int[] heroArr, int num)
	    {
		    var heroCount = heroArr.Length;
		    if (heroCount < num)
		    {
			    return null;
		    }

		    var tempInt = new int[num];
		    List<int[]> list = new List<int[]>();
		    // The last slot is filled first. For [a,b,c] with num 2 the results come out as {b,c},
		    // {a,c}, {a,b}, starting from the highest index sets.
		    CalcCombination(ref list, heroArr, heroCount, num, tempInt, num);
		    return list;
		}

	    private static void CalcCombination(ref List<int[]> list, int[] heroArr, int heroCount, int index,
		    int[] lastTemp, int num)
	    {
		    // Slot index-1 takes each index from heroCount-1 down to index-1. That leaves index-1
		    // smaller indices for the remaining slots, so the indices in lastTemp are always
		    // strictly ascending.
		    for (var i = heroCount; i >= index; i--)
		    {
			    lastTemp[index - 1] = i - 1;
			    if (index > 1)
			    {
				    CalcCombination(ref list, heroArr, i - 1, index - 1, lastTemp, num);
			    }
			    else
			    {
				    if (list == null)
				    {
					    list = new List<int[]>();
				    }

				    // lastTemp is shared by the whole recursion, so each result needs its own
				    // copy.
				    var temp = new int[num];
				    for (var j = 0; j < lastTemp.Length; j++)
				    {
					    temp[j] = heroArr[lastTemp[j]];
				    }

				    list.Add(temp);
			    }
		    }
	    }


	    public static List<int[]> GetPermutation(int[] heroArr, int num)
	    {
		    if (num > heroArr.Length)
		    {
			    return null;
		    }

		    var resultList = new List<int[]>();
		    var ls = GetCombination(heroArr, num);
		    for (var i = 0; i < ls.Count; i++)
		    {
			    List<int[]> rs = new List<int[]>();
			    // Permutes all num positions of one combination. m elements give m! arrays, so the
			    // total is C(n,m)·m!.
			    CalcPermutation(ref rs, ls[i], 0, num - 1);
			    resultList.AddRange(rs);
		    }

		    return resultList;
	    }

	    public static List<int[]> GetAllPermutation(int[] heroArr)
	    {
		    return GetRangePermutation(heroArr, 0, heroArr.Length - 1);
	    }

	    public static List<int[]> GetRangePermutation(int[] heroArr, int startIndex, int endIndex)
	    {
		    // Only positions startIndex..endIndex are permuted; all other positions keep their
		    // values in every result. An empty array gives endIndex -1 and an empty list.
		    if (startIndex < 0 || endIndex > heroArr.Length - 1)
		    {
			    return null;
		    }

		    List<int[]> list = new List<int[]>();
		    CalcPermutation(ref list, heroArr, startIndex, endIndex);
		    return list;
	    }

	    private static void CalcPermutation(ref List<int[]> list, int[] lastTemp, int startIndex, int endIndex)
	    {
		    if (startIndex == endIndex)
		    {
			    if (list == null)
			    {
				    list = new List<int[]>();
			    }

			    var temp = new int[lastTemp.Length];
			    lastTemp.CopyTo(temp, 0);
			    list.Add(temp);
		    }
		    else
		    {
			    for (var i = startIndex; i <= endIndex; i++)
			    {
				    // The second swap undoes the first, so the next iteration and the caller see
				    // the array unchanged.
				    Swap(ref lastTemp[startIndex], ref lastTemp[i]);
				    CalcPermutation(ref list, lastTemp, startIndex + 1, endIndex);
				    Swap(ref lastTemp[startIndex], ref lastTemp[i]);
			    }
		    }
	    }
    }
}
