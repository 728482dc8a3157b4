// Plain stand-in for MqCenX20, the COM objects that the host application hands in (its project
// and its session). Holds what the host would have set; nothing more.
using System.Collections.Generic;

namespace MqCenX20
{
    public enum cenSetting
    {
        cenSettingSMTPServer = 12
    }

    public interface IMqCenApp
    {
    }

    public class CMqProject
    {
        public MqDBTools404.CMqFieldCollection Fields { get; } = new MqDBTools404.CMqFieldCollection();
    }

    public class CMqCensusSession : IMqCenApp
    {
        private readonly Dictionary<cenSetting, string> _settings = new Dictionary<cenSetting, string>();

        public void SetSettingValue(ref cenSetting setting, string value)
        {
            _settings[setting] = value;
        }

        /// <summary>
        /// A setting that was never set gives "".
        /// </summary>
        public string GetSettingValue(ref cenSetting setting)
        {
            string value;
            return _settings.TryGetValue(setting, out value) ? value : "";
        }
    }
}
