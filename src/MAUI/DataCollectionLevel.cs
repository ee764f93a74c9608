namespace Prisatix.MAUI
{
    /// <summary>
    /// How much the agent collects, as the user chose.
    /// </summary>
    public enum DataCollectionLevel
    {
        Off,
        Performance,
        UserBehavior,
    }
}
