/*
 * Tests whether an int array contains a value, treating a null array as empty.
 */
namespace ETModel
{
    public static class ListHelper
    {
        public static bool Contains(int[] array, int value)
        {
            return array != null && System.Array.IndexOf(array, value) >= 0;
        }
    }
}
