/*
 * Converts non-negative 64-bit ids to and from short text in base 32 or base 60. Each digit comes
 * from a fixed alphabet string, and a dictionary must map every alphabet character back to its
 * position. The UID family uses base 60. AppId, GetTime and IsRobot decode a string id with UID
 * before passing the number to IdGenerater. IsUID checks only length and alphabet membership.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ETModel
{
    public static class RadixHelper
    {
	    private const int RADIX_32 = 32;
	    private const string Number2Char32 = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

	    private const int RADIX_60 = 60;

	    // 60 = 32 + 26 + 2
	    private const string Number2Char60 = "23456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

	    /// <summary>
	    /// 64位数值转13位Base32字符串
	    /// </summary>
	    /// <param name="value"></param>
	    /// <returns></returns>
	    public static string Radix32(this long value)
	    {
		    var len = 13; // 64位最多可存储13位Base32编码
		    Span<char> buffer = stackalloc char[len];

		    // Digits are written from the end of the buffer backwards. 100 is 3·32+4, giving "56",
		    // and 0 gives "2".
		    while (value >= RADIX_32)
		    {
			    var v = value % RADIX_32;
			    buffer[--len] = Number2Char32[(int)v];
			    value /= RADIX_32;
		    }

		    // A negative input skips both the loop and this branch. The slice is then empty and
		    // the method returns an empty string.
		    if (value >= 0)
		    {
			    buffer[--len] = Number2Char32[(int)value];
		    }

		    return buffer.Slice(len).ToString();
	    }

	    public static string Radix60(this long value)
	    {
		    var len = 11; // 64位最多可存储11位Base60编码
		    Span<char> buffer = stackalloc char[len];

		    // Same scheme in base 60: 100 is 1·60+40 and encodes as "3g".
		    while (value >= RADIX_60)
		    {
			    var v = value % RADIX_60;
			    buffer[--len] = Number2Char60[(int)v];
			    value /= RADIX_60;
		    }

		    if (value >= 0)
		    {
			    buffer[--len] = Number2Char60[(int)value];
		    }

		    return buffer.Slice(len).ToString();
	    }
	    
	    /// <summary>
	    /// 这个方法用于替换之前所有Guid场景, 获得64位全局唯一Guid
	    /// </summary>
	    /// <param name="id"></param>
	    /// <returns></returns>
	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	    public static string UID(this long id) => Radix60(id);
	    /// <summary>
	    /// The int is widened to long, so negative ints also encode to an empty string.
	    /// </summary>
	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	    public static string UID(this int   id) => Radix60(id);

	    /// <summary>
	    /// 短ID转长ID
	    /// </summary>
	    /// <param name="guid"></param>
	    /// <returns></returns>
	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	    public static long UID(this string guid) => Radix60(guid);

        /// <summary>
        /// 检测短ID的合法性
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static bool IsUID(this string guid)
        {
            // Strings under 10 characters are rejected at once. Longer ones pass if every
            // character is a base 60 digit; there is no upper length bound.
            int copyLen = guid.Length;

            if (copyLen < 10)
            {
                return false;
            }

            ReadOnlySpan<char> span = guid;

            foreach (char c in span)
            {
	            if (!Char2Number60.ContainsKey(c))
	            {
		            return false;
	            }
            }

			return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int AppId(this long id) => IdGenerater.GetAppId(id);
		/// <summary>
		/// The base 60 string is decoded before the app id is taken, so a character outside the
		/// alphabet throws from the dictionary lookup.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int AppId(this string guid) => IdGenerater.GetAppId(guid.UID());
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetTime(this long id) => IdGenerater.GetTime(id);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetTime(this string guid) => IdGenerater.GetTime(guid.UID());

        // AppId = 0的是机器人
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsRobot(this long actorId) => actorId.AppId() == 0;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool IsRobot(this string guid) => guid.AppId() == 0;

		/// <summary>
		/// 基于Base32字符串反解出数值
		/// </summary>
		/// <param name="radix32"></param>
		/// <returns></returns>
		public static long Radix32(this string radix32)
		{
			long num = 0;
			for (int i = 0, iLen = radix32.Length; i < iLen; i++)
			{
				// This is an indexer lookup, so any character outside the base 32 alphabet throws
				// KeyNotFoundException. The value builds up most significant digit first, with no
				// range check.
				int index = Char2Number32[radix32[i]];
				num = num * RADIX_32 + index;
			}

			return num;
		}

		public static long Radix60(this string radix60)
		{
			long num = 0;
			for (int i = 0, iLen = radix60.Length; i < iLen; i++)
			{
				// Inverse of Radix60(long): "3g" gives 1·60+40 = 100. An unknown character throws
				// KeyNotFoundException.
				int index = Char2Number60[radix60[i]];
				num = num * RADIX_60 + index;
			}

			return num;
		}

		// 32
		private static readonly Dictionary<char, int> Char2Number32 = new Dictionary<char, int>()
		{
			{ '2', 0 },
			{ '3', 1 },
			{ '4', 2 },
			{ '5', 3 },
			{ '6', 4 },
			{ '7', 5 },
			{ '8', 6 },
			{ '9', 7 },
			{ 'A', 8 },
			{ 'B', 9 },
			{ 'C', 10 },
			{ 'D', 11 },
			{ 'E', 12 },
			{ 'F', 13 },
			{ 'G', 14 },
			{ 'H', 15 },
			{ 'J', 16 },
			{ 'K', 17 },
			{ 'L', 18 },
			{ 'M', 19 },
			{ 'N', 20 },
			{ 'P', 21 },
			{ 'Q', 22 },
			{ 'R', 23 },
			{ 'S', 24 },
			{ 'T', 25 },
			{ 'U', 26 },
			{ 'V', 27 },
			{ 'W', 28 },
			{ 'X', 29 },
			{ 'Y', 30 },
			{ 'Z', 31 },
		};

		// 60
		private static readonly Dictionary<char, int> Char2Number60 = new Dictionary<char, int>()
		{
			{ '2', 0 },
			{ '3', 1 },
			{ '4', 2 },
			{ '5', 3 },
			{ '6', 4 },
			{ '7', 5 },
			{ '8', 6 },
			{ '9', 7 },
			{ 'A', 8 },
			{ 'B', 9 },
			{ 'C', 10 },
			{ 'D', 11 },
			{ 'E', 12 },
			{ 'F', 13 },
			{ 'G', 14 },
			{ 'H', 15 },
			{ 'I', 16 },
			{ 'J', 17 },
			{ 'K', 18 },
			{ 'L', 19 },
			{ 'M', 20 },
			{ 'N', 21 },
			{ 'O', 22 },
			{ 'P', 23 },
			{ 'Q', 24 },
			{ 'R', 25 },
			{ 'S', 26 },
			{ 'T', 27 },
			{ 'U', 28 },
			{ 'V', 29 },
			{ 'W', 30 },
			{ 'X', 31 },
			{ 'Y', 32 },
			{ 'Z', 33 },
			{ 'a', 34 },
			{ 'b', 35 },
			{ 'c', 36 },
			{ 'd', 37 },
			{ 'e', 38 },
			{ 'f', 39 },
			{ 'g', 40 },
			{ 'h', 41 },
			{ 'i', 42 },
			{ 'j', 43 },
			{ 'k', 44 },
			{ 'l', 45 },
			{ 'm', 46 },
			{ 'n', 47 },
			{ 'o', 48 },
			{ 'p', 49 },
			{ 'q', 50 },
			{ 'r', 51 },
			{ 's', 52 },
			{ 't', 53 },
			{ 'u', 54 },
			{ 'v', 55 },
			{ 'w', 56 },
			{ 'x', 57 },
			{ 'y', 58 },
			{ 'z', 59 }
		};
    }
}
