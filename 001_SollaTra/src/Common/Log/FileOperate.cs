/*
 * Turns one formatted log entry into a queued file-write request. It resolves the configured
 * folder, names the file from the current time, and puts the entry on the shared log queue, which
 * the background loop in LogWrite drains later.
 */
using System;
using System.Collections;

namespace SollaTra.Common.Log
{
    /// <summary>
    /// 文件操作
    /// </summary>
    internal class FileOperate
    {
        internal const string log_extension = ".log";

        internal FileOperate()
        {
        }

        internal static void AppendFile(Hashtable fileProperty, string contents,string softName)
        {
            string _path;
            _path = fileProperty["PATH"].ToString();
            // A PATH with no backslash counts as relative: for "logs/app/" the slashes become
            // backslashes, the outer ones are stripped, and the result is
            // "<BaseDirectory>\logs\app"; "C:\Log" is used unchanged.
            if (!_path.Contains(@"\"))
            {
                _path = _path.Replace("/", @"\");
                if (_path.StartsWith(@"\"))
                {
                    _path = _path.Substring(1, _path.Length - 1);
                }
                if (_path.EndsWith(@"\"))
                {
                    _path = _path.Substring(0, _path.Length - 1);
                }
                string _tempPath = AppDomain.CurrentDomain.BaseDirectory;
                if (!_tempPath.EndsWith(@"\"))
                {
                    _tempPath += @"\";
                }
                _path = string.Format(@"{0}{1}", _tempPath, _path);
            }
            // With FORMAT "yyyyMMdd" the name is the eight-digit current date; a non-empty
            // softName adds "_" plus that name, which Logger's delete methods cut off again before
            // parsing.
            string file = string.Format(@"{0}\{1}", _path, DateTime.Now.ToString(fileProperty["FORMAT"].ToString()));
            LogEntity entity = new LogEntity()
            {
                LOG_CONTENTS = contents,
                FILE_DIR_NAME = softName == string.Empty ? file : file + "_" + softName,
                LOG_FILE_SUFFIX = log_extension,
                LOG_EXTENSION = string.Empty
            };
            LogQueue.LOG_QUEUE.Enqueue(entity);
        }
    }
}
