/*
 * Maps the managed DataCollectionLevel onto the native options object of the iOS binding, changing
 * that object in place.
 */
using Prisatix.MAUI.Binding.iOS;
using NativeLevel = Prisatix.MAUI.Enums.Prisatix.DTX_DataCollectionLevel;

namespace Prisatix.MAUI.iOS
{
    internal static class UserPrivacyOptionsExtensions
    {
        /// <summary>
        /// Sets the managed level as the native one, the reverse of
        /// AgentBinding.GetUserPrivacyOptions.
        /// </summary>
        internal static void SetDataCollectionLevel(this DTXUserPrivacyOptions options, DataCollectionLevel level)
        {
            // Any value that is neither UserBehavior nor Performance, including Off and any
            // undefined number cast to the enum, falls to the native Off level.
            if (level == DataCollectionLevel.UserBehavior)
            {
                options.SetDataCollectionLevel(NativeLevel.DTX_DataCollectionLevelUserBehavior);
            }
            else if (level == DataCollectionLevel.Performance)
            {
                options.SetDataCollectionLevel(NativeLevel.DTX_DataCollectionLevelPerformance);
            }
            else
            {
                options.SetDataCollectionLevel(NativeLevel.DTX_DataCollectionLevelOff);
            }
        }
    }
}
