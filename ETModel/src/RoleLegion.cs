using Newtonsoft.Json;

namespace ETModel
{
    /// <summary>
    /// The legion a role is in (no guid when it is in none).
    /// </summary>
    public class RoleLegion
    {
        public string Guid;

        [JsonIgnore]
        public bool IsJoin => !string.IsNullOrEmpty(this.Guid);
    }
}
