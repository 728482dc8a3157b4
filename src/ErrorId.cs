namespace SolvoFen
{
    /// <summary>
    /// Kind of error carried by an ErrorCode.
    /// </summary>
    public enum ErrorId
    {
        EntityValidation
    }
}
