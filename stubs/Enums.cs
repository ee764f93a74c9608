// Stand-in for the enumerations of the native agent's iOS binding, which exists only on iOS.
namespace Prisatix.MAUI.Enums.Prisatix
{
    public enum DTX_StatusCode
    {
        DTX_StatusOk,
        DTX_StatusTemporarilyUnavailable,
    }

    public enum DTX_DataCollectionLevel
    {
        DTX_DataCollectionLevelOff,
        DTX_DataCollectionLevelPerformance,
        DTX_DataCollectionLevelUserBehavior,
    }

    public enum DTXActionPlatformType
    {
        DTXActionPlatformTypeCustom,
        DTXActionPlatformTypeNative,
    }
}
