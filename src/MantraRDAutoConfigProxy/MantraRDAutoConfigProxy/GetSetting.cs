using System.Configuration;

namespace mantra.loger
{
    public static class GetSetting
    {
        //Returns the setting stored under the key in App.config.
        public static string gsvr(string key)
        {
            // Null when the key is absent, so callers must handle that.
            return ConfigurationManager.AppSettings[key];
        }
    }
}
