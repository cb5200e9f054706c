using System;
using System.Configuration;
using System.Xml;
using System.Xml.Serialization;

namespace Cyvelix.Core.Diagnostic
{
    /// <summary>
    /// Provides a direct access to log settings
    /// </summary>
    public class LogSettings
    {
        /// <summary>
        /// Log level as a string
        /// </summary>
        public string LogLevel { get { return _logLevel; } set { _logLevel = value; } }
        /// <summary>
        /// Log level as an ELogLevel
        /// </summary>
        public ELogLevel Level
        {
            get
            {
                ELogLevel result = ELogLevel.INFO;
                switch (LogLevel.ToUpper())
                {
                    case "INFO":
                        result = ELogLevel.INFO;
                        break;
                    case "WARN":
                        result = ELogLevel.WARNING;
                        break;
                    case "WARNING":
                        result = ELogLevel.WARNING;
                        break;
                    case "ERR":
                        result = ELogLevel.ERROR;
                        break;
                    case "ERROR":
                        result = ELogLevel.ERROR;
                        break;
                    case "FATAL":
                        result = ELogLevel.FATAL;
                        break;
                }
                return result;
            }
        }

        string _logLevel = "INFO";
    }
    /// <summary>
    /// Log settings section serializer
    /// </summary>
    internal class LogSettingsHandler : IConfigurationSectionHandler
    {
        /// <summary>
        /// Create an object of LogSettings to deserialize from xml
        /// </summary>
        public object Create(object parent, object configContext, XmlNode section)
        {
            XmlSerializer LogSettings_SR = new XmlSerializer(typeof(LogSettings));
            XmlNodeReader reader = new XmlNodeReader(section);
            return LogSettings_SR.Deserialize(reader);

        }
    }

    /// <summary>
    /// Provides a Log settings from specific config section
    /// </summary>
    public static class LogSettingsManager
    {
        static LogSettings _settings = null;
        /// <summary>
        /// Return the log settings from the config.
        /// LogLevel setting, if exists into config, must be one of : INFO WARN ERROR FATAL
        /// By default, if the LogSettings object doesn't exist in config, 'INFO' level will be set.
        /// </summary>
        public static LogSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    try
                    {

                        _settings = (LogSettings)ConfigurationManager.GetSection("LogSettings") ?? new LogSettings();
                    }
                    catch
                    {
                        _settings = new LogSettings();
                    }
                }
                return _settings;
            }
        }
        /// <summary>
        /// Reload logsetting section
        /// </summary>
        public static void Reload()
        {
            _settings = null;
            LogSettings Settings = LogSettingsManager.Settings;
            CyvelixLog.Info("Niveau de log : " + Settings.LogLevel);
        }
    }
}
