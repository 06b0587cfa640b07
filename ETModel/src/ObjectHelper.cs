/*
 * Swaps two variables of any type through their references, using a temporary.
 */
namespace ETModel
{
	public static class ObjectHelper
	{
		public static void Swap<T>(ref T t1, ref T t2)
		{
			T t3 = t1;
			t1 = t2;
			t2 = t3;
		}
	}
}
