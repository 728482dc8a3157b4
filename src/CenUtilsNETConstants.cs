namespace SolvoFen
{
    /// <summary>
    /// Constants that MqCenUtils passes to the host application's COM objects.
    /// </summary>
    public class CenUtilsNETConstants
    {
        /// <summary>
        /// The cenSetting that holds the SMTP server.
        /// </summary>
        public const int SETTINGS_SMTP_SERVER = (int)MqCenX20.cenSetting.cenSettingSMTPServer;
    }
}
