namespace ETModel
{
    /// <summary>
    /// A mail being built: title, content, type, and the attached rewards with who sends them;
    /// Export gives the mail as it is stored.
    /// </summary>
    public abstract class MailBody<T> : Mail where T : MailBody<T>
    {
        public string Title;
        public string Content;
        public int Type;
        public string Sender;
        public DData[] Attach;

        /// <summary>
        /// Whether the attachments go to the role as soon as the mail arrives.
        /// </summary>
        public bool TakeAttach;

        /// <summary>
        /// The client shows the mail as important.
        /// </summary>
        public bool Important;

        public T SetImportant()
        {
            this.Important = true;
            return (T)this;
        }

        public T SetType(int type)
        {
            this.Type = type;
            return (T)this;
        }

        /// <summary>
        /// Attaches rewards ({id, num} each).
        /// </summary>
        public T SetAttach(DData[] bonus, string sender)
        {
            this.Attach = bonus;
            this.Sender = sender;
            return (T)this;
        }

        public T SetAttach(BonusInfo bonus, string sender, bool takeAttach)
        {
            return this.SetAttach(new[] { bonus }, sender, takeAttach);
        }

        public T SetAttach(BonusInfo[] bonus, string sender, bool takeAttach = false)
        {
            this.Attach = System.Array.ConvertAll(bonus, b => new DData("id", b.ItemId, "num", b.Count));
            this.Sender = sender;
            this.TakeAttach = takeAttach;
            return (T)this;
        }

        public override DData Export()
        {
            return new DData("title", this.Title, "content", this.Content, "type", this.Type, "sender", this.Sender,
                "attach", this.Attach, "take", this.TakeAttach, "important", this.Important, "time", DateMgr.Game.Now);
        }
    }
}
