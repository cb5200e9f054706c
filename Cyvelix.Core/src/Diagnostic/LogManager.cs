using System;
using System.IO;

namespace Cyvelix.Core.Diagnostic
{
    /// <summary>
    /// Provides a log manager with the definition of a log file
    /// </summary>
    public class LogManager : LogManagerRoot, IDisposable
    {

        private ELogLevel? _threshold;
        /// <summary>
        /// Threshold of written logmessage depending on the level
        /// Can't be null
        /// </summary>
        public override ELogLevel Threshold { get { if (_threshold == null) { try { _threshold = LogSettingsManager.Settings.Level; } catch { _threshold = ELogLevel.INFO; } } return (ELogLevel)_threshold; } set { _threshold = value; } }
        /// <summary>
        /// Name of the log file. The file will be created if it doesn't exist
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// true do append log mesage to the log file, false otherwise
        /// </summary>
        public bool AppendMode { get; set; }
        /// <summary>
        /// true to keep the stream opened, false to reopen it at each log message
        /// </summary>
        public bool KeepOpen { get; set; }

        private int maxNumberOfDays = 7;


        /// <summary>
        /// Initialize the log manager with a name of log file
        /// </summary>
        /// <param name="logFile">Log file name</param>
        public LogManager(string logFile, bool append = false, bool keepOpen = true)
        {
            FileName = logFile;
            AppendMode = append;
            KeepOpen = keepOpen;
            ArchiveOldest();
        }
        /// <summary>
        /// Initialize the log manager without a log file name
        /// </summary>
        public LogManager()
        {
            ArchiveOldest();
        }

        private static object _locker = new object();
        /// <summary>
        /// Opens the log file stream
        /// Path to log file will be created if it doesn't exist
        /// </summary>
        private void GetFile()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(FileName) && sw == null)
                {
                    FileInfo logInfo = new FileInfo(FileName);
                    if (!Directory.Exists(logInfo.DirectoryName))
                    {
                        Directory.CreateDirectory(logInfo.DirectoryName);
                    }
                    sw = new StreamWriter(FileName, AppendMode);
                    sw.AutoFlush = true;
                }
            }
            catch (Exception ex)
            {
                FileName = "";
                Console.Error.WriteLine("Erreur d'ouverture du fichier de log. Ex : " + ex.Message);
            }
        }

        /// <summary>
        /// Event on write log message
        /// </summary>
        public event DelegateNewLogMessageHandler OnNewLogMessage;
        /// <summary>
        /// Close the log stream
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Close the log stream
        /// </summary>
        public void Close()
        {
            if (sw != null)
            {
                try
                {
                    sw.Close();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Erreur de fermeture du fichier de log. Ex : " + ex.Message);
                }
                sw = null;
            }
        }

        /// <summary>
        /// Writes a log message to the log file stream
        /// </summary>
        /// <param name="level">Log level</param>
        /// <param name="message">Log message</param>
        /// <param name="ex">Exception</param>
        protected override void DoWrite(ELogLevel level, string message, Exception ex)
        {
            string logmessage = LogMessageBuilder.Write(level, message, ex, level == ELogLevel.FATAL);
            if ((int)level >= (int)Threshold &&
            !string.IsNullOrEmpty(logmessage))
            {
                lock (_locker)
                {
                    GetFile();
                    if (sw != null)
                    {
                        sw.WriteLine(logmessage);
                        if (!KeepOpen)
                        {
                            sw.Close();
                            sw = null;
                        }
                    }
                }
            }
            if (OnNewLogMessage != null)
            {
                OnNewLogMessage(level, new LogMessageEventArgs() { LogLevel = level, Message = logmessage });
            }
        }
        /// <summary>
        /// Log file stream.
        /// </summary>
        private StreamWriter sw;

        /// <summary>
        /// Supprime les fichiers de log trop anciens
        /// </summary>
        /// <returns>true si le traitement a réussi, false sinon</returns>
        private bool ArchiveOldest()
        {
            try
            {
                FileInfo fi = new FileInfo(FileName);
                foreach (FileInfo fileInfoLog in fi.Directory.GetFiles("*" + fi.Extension))
                {
                    if (fileInfoLog.LastAccessTimeUtc.AddDays(maxNumberOfDays) < DateTime.Now.Date)
                    {
                        fileInfoLog.Delete();
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
