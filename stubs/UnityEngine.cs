// Stand-in for the UnityEngine types that the skill nodes import: only Mathf, doing the real maths.
namespace UnityEngine
{
    public static class Mathf
    {
        public static int Min(int a, int b) => a < b ? a : b;
    }
}
