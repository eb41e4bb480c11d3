/*
 * Maps a configured level name to CategoryLog, ignoring case.
 */
using System;
using SollaTra.Common.Utility;

namespace SollaTra.Common.Log
{
    /// <summary>
    /// 日志级别辅助类
    /// </summary>
    internal class LogLevelHelper
    {       
        internal static CategoryLog StrToLogLevel(string strLogLevel)
        {
            // Null, empty and unknown names all fall back to Debug, so "warn" gives Warn but
            // "TRACE" gives Debug.
            CategoryLog logLevel = CategoryLog.Debug;
            if (string.IsNullOrEmpty(strLogLevel))
            {
                return logLevel;
            }
            switch (strLogLevel.ToUpper())
            {
                case "DEBUG":
                    logLevel=CategoryLog.Debug;
                    break;
                case "INFO":
                    logLevel = CategoryLog.Info;
                    break;
                case "WARN":
                    logLevel = CategoryLog.Warn;
                    break;
                case "ERROR":
                    logLevel = CategoryLog.Error;
                    break;
                case "SYSTEM":
                    logLevel = CategoryLog.System;
                    break;
            }
            return logLevel;
        }
    }
}
