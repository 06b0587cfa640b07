using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The gift codes the gate accepts (Config/GiftCode.txt), by code.
    /// </summary>
    public class GiftCodeComponent : SingleComponent<GiftCodeComponent>
    {
        public Dictionary<string, DData> Codes = new Dictionary<string, DData>();
    }
}
