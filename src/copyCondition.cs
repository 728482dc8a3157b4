namespace SolvoFen
{
    /// <summary>
    /// When MqFileUtils.ConditionallyCopyFolder replaces a file that already exists in the target.
    /// </summary>
    public enum copyCondition
    {
        dontOverwrite,
        overwriteTargetIfDifferent,
        overwriteTargetIfTargetNewer,
        overwriteTargetIfTargetOlder
    }
}
