namespace ETModel
{
    public static class RedisConst
    {
        /// <summary>
        /// The key of one part of an owner's (a role's, a legion's) data.
        /// </summary>
        public static string GenerateKey(string owner, string key)
        {
            return $"{owner}:{key}";
        }
    }
}
