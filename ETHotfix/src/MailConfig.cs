using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A mail the GM sends by id: its title, content, type and rewards ("Bonus" pairs), sent by
    /// 管理员.
    /// </summary>
    public class MailConfig : IConfig
    {
        public string Title { get; protected set; }
        public string Content { get; protected set; }
        public int Type { get; protected set; }

        /// <summary>
        /// The mail as it is stored.
        /// </summary>
        public DData Export()
        {
            return Mail.Personal.Create(this.Title, this.Content).SetType(this.Type)
                .SetAttach(BonusInfos.ToBonus(this.QueryIntArrayS("Bonus")), "管理员").Export();
        }
    }

    [Config]
    public class MailConfigCategory : ACategory<MailConfig>
    {
        public static MailConfigCategory Instance;

        public override string ConfigFile => "MailConfig";

        public override void EndInit()
        {
            base.EndInit();
            Instance = this;
        }
    }
}
