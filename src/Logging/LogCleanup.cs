/*
 * Deletes old files from the directory of the log4net appender named "LogFileAppender", keeping
 * only the newest by creation time. The number kept comes from the Log.MaxFiles app setting.
 */
using System.Configuration;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;

namespace NORBETRA.Configurator.Logging
{
    public class LogCleanup
    {
        private const int MaxFilesDefault = 25;

        private static int MaxLogFiles
        {
            get
            {
                int numberFromSettings;
                // A missing or non-numeric setting falls back to 25.
                if (!int.TryParse(ConfigurationManager.AppSettings["Log.MaxFiles"], out numberFromSettings))
                {
                    return MaxFilesDefault;
                }
                return numberFromSettings;
            }
        }

        public static void Perform()
        {
            var fileAppender = LogManager.GetRepository().GetAppenders().FirstOrDefault(x => x.Name == "LogFileAppender") as FileAppender;

            if (fileAppender == null)
            {
                return;
            }

            var logsDirectoryInfo = new FileInfo(fileAppender.File).Directory;
            if (logsDirectoryInfo == null || !logsDirectoryInfo.Exists)
            {
                return;
            }

            // Every file in the directory counts, not just log files; a limit of 0 or less skips
            // none, so all of them are deleted.
            var filesToDelete = logsDirectoryInfo
                .GetFiles()
                .OrderByDescending(x => x.CreationTime)
                .Skip(MaxLogFiles);

            foreach (var fileInfo in filesToDelete)
            {
                fileInfo.Delete();
            }
        }
    }
}
