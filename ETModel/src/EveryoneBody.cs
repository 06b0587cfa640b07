namespace ETModel
{
    /// <summary>
    /// A system mail for every role.
    /// </summary>
    public class EveryoneBody : MailBody<EveryoneBody>
    {
        /// <summary>
        /// The mail shows the time it was sent, not the time a role first sees it.
        /// </summary>
        public bool KeepTime;

        /// <summary>
        /// Only roles created before the mail was sent get it.
        /// </summary>
        public bool CheckCreated;

        public EveryoneBody KeepSendTime()
        {
            this.KeepTime = true;
            return this;
        }

        public EveryoneBody CheckRoleCreated()
        {
            this.CheckCreated = true;
            return this;
        }

        public override DData Export()
        {
            DData mail = base.Export();
            mail.Set("keep", this.KeepTime);
            mail.Set("created", this.CheckCreated);
            return mail;
        }
    }
}
