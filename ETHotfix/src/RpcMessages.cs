namespace ETHotfix
{
    /// <summary>
    /// The cup and dan messages to the cross-server zone; the zone knows them by these numbers.
    /// </summary>
    public enum RpcMessages : ushort
    {
        ZONECUP_UPDATE_TEAM = 5101,
        ZONECUP_VOTE = 5102,
        ZONECUP_VOTE_LIST = 5103,
        ZONECUP_VOTE_MATCH = 5104,
        ZONECUP_MY_MATCH = 5105,
        ZONECUP_LOAD_GROUPS = 5106,
        ZONECUP_LOAD_MATCH = 5107,
        ZONECUP_DAN_RANK = 5108,
        ZONECUP_SYNC_REMOTE = 5109,
        ZONEDAN_JOIN = 5110,
        ZONEDAN_MATE = 5111,
        ZONEDAN_RESULT = 5112,
        ZONEDAN_BATTLE = 5113,
    }
}
