/*
 * Lists the god-region message ids as ushort values, numbered consecutively from 4101 to 4120.
 * Each side identifies a message only by its number, so a value changed here must also be changed
 * wherever that message is handled.
 */
namespace ETHotfix
{
    /// <summary>
    /// The god-region messages to the cross-server zone; the zone knows them by these numbers.
    /// </summary>
    public enum ZMI : ushort
    {
        GodRegionGetList = 4101,
        GodRegionGetData = 4102,
        GodRegionGetAll = 4103,
        GodRegionBegin = 4104,
        GodRegionFinish = 4105,
        GodRegionClean = 4106,
        GodRegionGetShowData = 4107,
        GodRegionGetHostData = 4108,
        GodRegionGetAllHostData = 4109,
        GodRegionToGuard = 4110,
        GodRegionRequestGrayer = 4111,
        GodRegionHostRequestGrayer = 4112,
        GodRegionHostRequestSetting = 4113,
        GodRegionRequestGrayerArgee = 4114,
        GodRegionRequestGrayerRefuse = 4115,
        GodRegionRequestGrayerAndRefuesAll = 4116,
        GodRegionRequestGrayerCancel = 4117,
        GodRegionRequestOverBlessing = 4118,
        GodRegionShowHostReward = 4119,
        GodRegionRequestReward = 4120,
    }
}
