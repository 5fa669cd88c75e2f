/*
 * Reads a JSON global configuration file once, at construction, and answers questions about it:
 * whether TKS or a weather station is present, the device base configuration and its short label,
 * and the interface language. The parsed JSON stays in a dynamic field that HasTks and
 * HasWeatherStation read again on each call. The device base configuration and the language are
 * set only in the constructor.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    public class XmlGlobalConfigProcessor
    {
        internal System.Xml.Linq.XDocument ConfigDoc;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private string _currentLanguage = "de";
        private dynamic _config;
        private readonly DeviceBaseConfiguration _deviceBaseConfiguration;

        public XmlGlobalConfigProcessor(string configFile)
        {
            try
            {
                // Any failure below, including malformed JSON or a document that is not an object,
                // falls through to the built-in defaults, so the constructor never throws for a bad
                // file.
                if(configFile == null ||  !File.Exists(configFile))
                    throw new Exception("Global config does not exist.");

                var json = File.ReadAllText(configFile);


                if (string.IsNullOrEmpty(json))
                    throw new Exception("Global config is empty.");

                _config = JsonConvert.DeserializeObject(json);
                if (!(_config is JObject))
                    throw new Exception("Global config is not an object.");
            }
            catch (Exception ex)
            {
                Log.Error("Using default global configuration values: " + ex.Message);
                // The fallback sets both feature flags to "true", the base configuration to
                // Default and the language to "de", so every later lookup still finds its key.
                _config = JsonConvert.DeserializeObject("{\"WEATHER\":\"true\", \"DCS\":\"true\", \"DeviceBaseConfiguration\": \"Default\", \"selectedLanguage\":\"de\"}");
            }

            // The match ignores case. A value that names no enum member leaves the field at its
            // default value, Default.
            Enum.TryParse((string)_config.DeviceBaseConfiguration, true, out _deviceBaseConfiguration);

            // This must run after _config is set, because it reads the language key from it.
            ReadLanguageFromConfig();
        }

        public enum DeviceBaseConfiguration
        {
            Default,
            TastsensorX,
            DCS,
            KNX_TPUART_30
        }

        #region Properties
        public string CurrentLanguage
        {
            get { return _currentLanguage; }
        }
        #endregion

        private void ReadLanguageFromConfig()
        {
            try
            {
                // A missing key keeps the preset "de"; a value that cannot be read throws here and the
                // catch keeps it too.
                if ((_config["selectedLanguage"] != null))
                    _currentLanguage = _config["selectedLanguage"].Value;
            }
            catch (Exception)
            {
                Log.Info("Selected languge is not set in configuration, will be used 'de'!");
            }
        }

        public bool HasTks()
        {
            bool bHasTks;
            // bool.TryParse accepts "true" or "false" in any letter case. Any other string gives
            // false.
            bool.TryParse((string)_config.DCS, out bHasTks);

            // A DCS base configuration counts as having TKS even when the DCS flag is false or
            // unreadable.
            return bHasTks || _deviceBaseConfiguration == DeviceBaseConfiguration.DCS;
        }

        public bool HasWeatherStation()
        {
            bool bHasWeather;
            bool.TryParse((string)_config.WEATHER, out bHasWeather);
            return bHasWeather;
        }

        public bool HasTksOnly()
        {
            // The DCS flag alone is not enough here. For example, DCS "true", WEATHER "false" and
            // base TastsensorX give HasTks true but return false.
            return HasTks() && !HasWeatherStation() && _deviceBaseConfiguration == DeviceBaseConfiguration.DCS;
        }

        public DeviceBaseConfiguration GetDeviceBaseConfiguration()
        {
            return _deviceBaseConfiguration;
        }

        public object GetDeviceBaseConfigDescription()
        {
            switch (_deviceBaseConfiguration)
            {
                case DeviceBaseConfiguration.TastsensorX:
                    return "KNX";
                case DeviceBaseConfiguration.DCS:
                    return "TKS";
                // Default and KNX_TPUART_30 have no label and yield null.
                default:
                    return null;
            }
        }
    }
}
