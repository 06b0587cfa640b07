namespace ETModel
{
    /// <summary>
    /// The local mail store: each role's mailbox in Redis under its guid, system mail (for every
    /// role) under "sysrole"; MailComponentSystem writes and reads it.
    /// </summary>
    public class MailComponent : SingleEntity<MailComponent>
    {
        public const string SystemRole = "sysrole";
    }
}
