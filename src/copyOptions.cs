namespace SolvoFen
{
    /// <summary>
    /// Options of the four-argument MqFileUtils.ConditionallyCopyFolder, which ignores them.
    /// </summary>
    public enum copyOptions
    {
    }
}
