using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// Logins and kickouts: the prompt each kicked session is shown, by its token.
    /// </summary>
    public class LoginComponent : SingleComponent<LoginComponent>
    {
        public Dictionary<string, string> Kicked = new Dictionary<string, string>();
    }
}
