namespace ETHotfix
{
    public static class BulletChatComponentSystem
    {
        /// <summary>
        /// Drops the bullet chats of a type.
        /// </summary>
        public static void Cleanup(BulletChatComponent self, int type)
        {
            self.Chats.Remove(type);
        }
    }
}
