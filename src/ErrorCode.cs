namespace SolvoFen
{
    /// <summary>
    /// Error id and message returned to callers; Key and KeyName are not set by MqException.
    /// </summary>
    public class ErrorCode
    {
        /// <summary>
        /// Stores ErrorId Object.
        /// </summary>
        public virtual ErrorId ErrorId { get; set; }
        /// <summary>
        /// Stores Error Key.
        /// </summary>
        public virtual string Key { get; set; }
        /// <summary>
        /// Stores Error Key Name (this is to be exception provided System Level Error Key).
        /// </summary>
        public virtual string KeyName { get; set; }
        /// <summary>
        /// Stores Error Message.
        /// </summary>
        public virtual string ErrorMessage { get; set; }
    }
}
