/*
 * Exposes the static logging entry points and holds all logging configuration. The static
 * constructor finds LogConfig.xml, reads the listener settings and enabled levels, and falls back
 * to a local file listener when needed. It then starts the background file writer and loads any
 * other listeners by reflection. Each Write call checks the level set and formats the entry
 * through LogLayOut, and WriteLog sends it to the file queue and to every loaded listener. The two
 * delete methods remove old files from the file listener's folder by parsing dates back out of
 * their names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SollaTra.Common.Utility;

namespace SollaTra.Common.Log
{
    /// <summary>
    /// 日志API
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// 日志configfilename="LogConfig.xml"
        /// </summary>
        private const string LOG_CONFIG_FILENAME = "LogConfig.xml";

        /// <summary>
        /// LOG_CONFIG_PATHAPP="Config"
        /// </summary>
        private const string LOG_CONFIG_PATHAPP = "Config";

        /// <summary>
        /// LOG_CONFIG_PATHLOG="Log"
        /// </summary>
        private const string LOG_CONFIG_PATHLOG = "Log";

        /// <summary>
        /// LOG_LISTENER_SET="Log_Listener_Set"
        /// </summary>
        private const string LOG_LISTENER_SET = "Log_Listener_Set";

        /// <summary>
        /// LOG_LEVEL_SET="Log_Level_Set"
        /// </summary>
        private const string LOG_LEVEL_SET = "Log_Level_Set";

        /// <summary>
        /// LOG_DEFAULT_OUTPATH="PATH"
        /// </summary>
        private const string LOG_DEFAULT_OUTPATH = "PATH";

        /// <summary>
        /// LOG_DEFAULT_OUTFILENAMEFORMAT="FORMAT"
        /// </summary>
        private const string LOG_DEFAULT_OUTFILENAMEFORMAT = "FORMAT";

        /// <summary>
        /// LOG_DEFAULT_OUTPUTKIND="KIND"
        /// </summary>
        private const string LOG_DEFAULT_OUTPUTKIND = "KIND";

        /// <summary>
        /// LOG_DEFAULT_OUTFILESIZE="FILESIZE"
        /// </summary>
        private const string LOG_DEFAULT_OUTFILESIZE = "FILESIZE";

        /// <summary>
        /// LOGKEY_DEFAULT_OUTTYPE="FILE"
        /// </summary>
        private const string LOGKEY_DEFAULT_OUTTYPE = "FILE";

        /// <summary>
        /// LOGKEY_DEFAULT_OUTPUTPATH="C:\Log"
        /// </summary>
        private const string LOGKEY_DEFAULT_OUTPUTPATH = "C:\\Log";

        /// <summary>
        /// LOGKEY_DEFAULT_FILENAMEFORMAT="yyyyMMdd"
        /// </summary>
        private const string LOGKEY_DEFAULT_FILENAMEFORMAT = "yyyyMMdd";

        /// <summary>
        /// LOGKEY_DEFAULT_OUTPUTKIND="0"
        /// </summary>
        private const string LOGKEY_DEFAULT_OUTPUTKIND = "0";

        /// <summary>
        /// LOGKEY_DEFAULT_OUTFILESIZE="1024"
        /// </summary>
        private const string LOGKEY_DEFAULT_OUTFILESIZE = "1024";

        /// <summary>
        /// LOGKEY_DEFAULT_OUTPUTLEVEL_1="ERROR"
        /// </summary>
        private const string LOGKEY_DEFAULT_OUTPUTLEVEL_1 = "ERROR";

        /// <summary>
        /// LOGKEY_DEFAULT_OUTPUTLEVEL_2="SYSTEM"
        /// </summary>
        private const string LOGKEY_DEFAULT_OUTPUTLEVEL_2 = "SYSTEM";

        /// <summary>
        /// LOG_ASSEMBLY_NAME="ASSEMBLYNAME"
        /// </summary>
        private const string LOG_ASSEMBLY_NAME = "ASSEMBLYNAME";

        /// <summary>
        /// LOG_ASSEMBLY_CLASSNAME="CLASSNAME"
        /// </summary>
        private const string LOG_ASSEMBLY_CLASSNAME = "CLASSNAME";

        /// <summary>
        /// Holds Log_Listener_Set, a Hashtable from listener name to that listener's settings
        /// Hashtable, and, when a config file was read, Log_Level_Set, the list of level names; the
        /// "FILE" entry drives file output.
        /// </summary>
        private static LogProperties logProperty = new LogProperties();

        /// <summary>
        /// 记录日志输出设置
        /// </summary>
        private static Hashtable htLogOutputSet = new Hashtable();

        /// <summary>
        /// 记录日志级别设置
        /// </summary>
        private static Hashtable htLogOutPutLevelSet = new Hashtable();

        /// <summary>
        /// When not empty, appended after "_" to each log file name.
        /// </summary>
        private static string softWareName = string.Empty;

        /// <summary>
        /// Copied into LogLayOut and printed as the ModelName line of each entry.
        /// </summary>
        private static string modelName = string.Empty;

        private static string shopCode = string.Empty;

        /// <summary>
        /// These setters take effect from the next Write, since the values are copied into
        /// LogLayOut on each format.
        /// </summary>
        public static string SoftWareName
        {
            set { softWareName = value; }
        }

        public static string ModelName
        {
            set { modelName = value; }
        }

        public static string ShopCode
        {
            set { shopCode = value; }
        }

        /// <summary>
        /// 共通日志控件的初始化
        /// </summary>
        static Logger()
        {
            // Runs once, before the first use of Logger; any exception from the steps below goes
            // to the catch at the end.
            try
            {
                string configFilePath = string.Empty;

                // BaseDirectory is the application folder; a trailing backslash is ensured before
                // the file name is appended.
                string _tempPath = AppDomain.CurrentDomain.BaseDirectory;
                if (!_tempPath.EndsWith(@"\"))
                {
                    _tempPath += @"\";
                }

                string tempPath = string.Format(@"{0}{1}", _tempPath, LOG_CONFIG_FILENAME);
                // The other two candidates are resolved from the parent of the current working
                // directory, not of the application folder, for example
                // "<parent>\Config\LogConfig.xml".
                string appConfigPath = string.Format(@"{0}{1}\{2}", Path.GetFullPath(@"..\"), LOG_CONFIG_PATHAPP, LOG_CONFIG_FILENAME);
                string logConfigPath = string.Format(@"{0}{1}\{2}", Path.GetFullPath(@"..\"), LOG_CONFIG_PATHLOG, LOG_CONFIG_FILENAME);

                // First match wins: the application folder, then Config, then Log; if none exists,
                // the defaults below are used.
                if (File.Exists(tempPath))
                {
                    configFilePath = tempPath;
                }
                else if (File.Exists(appConfigPath))
                {
                    configFilePath = appConfigPath;
                }
                else if (File.Exists(logConfigPath))
                {
                    configFilePath = logConfigPath;
                }

                if (!string.IsNullOrEmpty(configFilePath))
                {
                    try
                    {
                        // LogUtil reads from this path, so it must be set before the two Get
                        // calls; the casts below expect the listener set as a Hashtable and the
                        // levels as a List<String>.
                        LogUtil.configFilePath = configFilePath;
                        logProperty.Add(LOG_LISTENER_SET, LogUtil.GetListensers());
                        logProperty.Add(LOG_LEVEL_SET, LogUtil.GetLogLevels());

                        // An empty listener section is replaced by the single default FILE
                        // listener.
                        if (((Hashtable)logProperty[LOG_LISTENER_SET]).Count == 0)
                        {
                            LoadDefultRunParameter();
                        }

                        // Error and System are enabled whatever the config lists.
                        if (!htLogOutPutLevelSet.Contains(CategoryLog.Error))
                        {
                            htLogOutPutLevelSet.Add(CategoryLog.Error, true);
                        }

                        if (!htLogOutPutLevelSet.Contains(CategoryLog.System))
                        {
                            htLogOutPutLevelSet.Add(CategoryLog.System, true);
                        }

                        // Levels accumulate: each listed name enables its own level, Debug also
                        // enables Warn, and Info also enables Warn and Debug. A config listing
                        // only INFO therefore ends with Error, System, Info, Warn and Debug, and
                        // an unknown name maps to Debug and so also adds Warn.
                        foreach (String levelStr in (List<String>)logProperty[LOG_LEVEL_SET])
                        {
                            CategoryLog intLog = LogLevelHelper.StrToLogLevel(levelStr);

                            if (!htLogOutPutLevelSet.Contains(intLog))
                            {
                                htLogOutPutLevelSet.Add(intLog, true);
                            }

                            if (intLog == CategoryLog.Debug)
                            {
                                if (!htLogOutPutLevelSet.Contains(CategoryLog.Warn))
                                {
                                    htLogOutPutLevelSet.Add(CategoryLog.Warn, true);
                                }
                            }

                            if (intLog == CategoryLog.Info)
                            {
                                if (!htLogOutPutLevelSet.Contains(CategoryLog.Warn))
                                {
                                    htLogOutPutLevelSet.Add(CategoryLog.Warn, true);
                                }

                                if (!htLogOutPutLevelSet.Contains(CategoryLog.Debug))
                                {
                                    htLogOutPutLevelSet.Add(CategoryLog.Debug, true);
                                }
                            }
                        }
                    }
                    catch
                    {
                        // If LogUtil or a cast fails after the listener set was added,
                        // LoadDefultRunParameter replaces that set rather than adding a second
                        // key; level entries already added stay.
                        LoadDefultRunParameter();
                    }
                }
                else
                {
                    LoadDefultRunParameter();
                }

                // The writer thread is started only when a FILE listener exists, polling every 30
                // ms as a background thread.
                if (((Hashtable)logProperty[LOG_LISTENER_SET]).ContainsKey(LOGKEY_DEFAULT_OUTTYPE))
                {
                    LogThread.RunAsynchronous(30, true);
                }

                // Each listener other than FILE is built by reflection from its ASSEMBLYNAME
                // setting and stored under its upper-case name; a listener whose settings or
                // assembly fail to load is skipped silently.
                foreach (DictionaryEntry _logappset in (Hashtable)logProperty[LOG_LISTENER_SET])
                {
                    if (_logappset.Key.ToString().ToUpper() != LOGKEY_DEFAULT_OUTTYPE)
                    {
                        try
                        {
                            string assemblyName = ((Hashtable)_logappset.Value)[LOG_ASSEMBLY_NAME].ToString();
                            ILog dataAccessLog = LogFactory.CreateLogListener(((Hashtable)_logappset.Value)[LOG_ASSEMBLY_CLASSNAME].ToString(), assemblyName);
                            htLogOutputSet.Add(_logappset.Key.ToString().ToUpper(), dataAccessLog);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception commonEx)
            {
                // Any failure during setup is reported to the Windows event log under source
                // SollaTra.Logger, with event id 11 and category 21.
                EventLog myLog = new EventLog();
                EventLog.WriteEntry("SollaTra.Logger", commonEx.Message, EventLogEntryType.Error, 11, 21);
            }
        }

        /// <summary>
        /// Replaces the whole listener set with one FILE listener that writes to C:\Log with file
        /// names formatted as yyyyMMdd, dropping any other configured listener, and enables Error
        /// and System.
        /// </summary>
        private static void LoadDefultRunParameter()
        {
            Hashtable defltOutputSet = new Hashtable();
            defltOutputSet.Add(LOG_DEFAULT_OUTPATH, LOGKEY_DEFAULT_OUTPUTPATH);
            defltOutputSet.Add(LOG_DEFAULT_OUTPUTKIND, LOGKEY_DEFAULT_OUTPUTKIND);
            defltOutputSet.Add(LOG_DEFAULT_OUTFILENAMEFORMAT, LOGKEY_DEFAULT_FILENAMEFORMAT);
            defltOutputSet.Add(LOG_DEFAULT_OUTFILESIZE, LOGKEY_DEFAULT_OUTFILESIZE);

            Hashtable logOutputSet = new Hashtable();
            logOutputSet.Add(LOGKEY_DEFAULT_OUTTYPE, defltOutputSet);

            // Uses the indexer when the key exists, because Hashtable.Add throws on a duplicate
            // key, which happens when the config listeners were read first.
            if (logProperty.Contains(LOG_LISTENER_SET))
            {
                logProperty[LOG_LISTENER_SET] = logOutputSet;
            }
            else
            {
                logProperty.Add(LOG_LISTENER_SET, logOutputSet);
            }

            if (!htLogOutPutLevelSet.Contains(CategoryLog.Error))
            {
                htLogOutPutLevelSet.Add(CategoryLog.Error, true);
            }

            if (!htLogOutPutLevelSet.Contains(CategoryLog.System))
            {
                htLogOutPutLevelSet.Add(CategoryLog.System, true);
            }
        }

        /// <summary>
        /// 输出指定日志级别的日志
        /// </summary>
        public static void Write(string message)
        {
            // The message-only overload logs at Error; C# picks this one over the next overload
            // for Write(msg) because it needs no optional argument.
            if (htLogOutPutLevelSet.Contains(CategoryLog.Error))
            {
                WriteLog(FormatLogContent(message, CategoryLog.Error));
            }
        }

        /// <summary>
        /// 输出指定日志级别的日志
        /// </summary>
        public static void Write(string message, int stackLevel = 0)
        {
            // stackLevel counts extra frames between the caller to report and this method, for
            // example 1 when a helper wraps Write.
            if (htLogOutPutLevelSet.Contains(CategoryLog.Error))
            {
                WriteLog(FormatLogContent(message, CategoryLog.Error, stackLevel));
            }
        }

        /// <summary>
        /// 输出指定日志级别的日志
        /// </summary>
        public static void Write(string message, CategoryLog category)
        {
            // Entries whose level is not in the enabled set are dropped before any formatting.
            if (htLogOutPutLevelSet.Contains(category))
            {
                WriteLog(FormatLogContent(message, category));
            }
        }

        /// <summary>
        /// 输出指定日志级别的日志
        /// </summary>
        public static void Write(string message, CategoryLog category, int stackLevel = 0)
        {
            if (htLogOutPutLevelSet.Contains(category))
            {
                WriteLog(FormatLogContent(message, category, stackLevel));
            }
        }

        /// <summary>
        /// 输出指定日志级别的日志
        /// </summary>
        public static void Write(Exception ex, CategoryLog category)
        {
            // Exception entries carry the stack trace and message joined by LogLayOut.
            if (htLogOutPutLevelSet.Contains(category))
            {
                WriteLog(FormatLogContent(ex, category));
            }
        }

        /// <summary>
        /// 输出指定日志级别的日志
        /// </summary>
        public static void Write(Exception ex, CategoryLog category, int stackLevel = 0)
        {
            if (htLogOutPutLevelSet.Contains(category))
            {
                WriteLog(FormatLogContent(ex, category, stackLevel));
            }
        }

        /// <summary>
        /// 输出指定日志级别的日志
        /// </summary>
        public static void Write(Exception ex, CategoryLog category, string errorCode)
        {
            if (htLogOutPutLevelSet.Contains(category))
            {
                WriteLog(FormatLogContent(ex, category, 0, errorCode));
            }
        }

        /// <summary>
        /// 输出指定日志级别的日志
        /// </summary>
        public static void Write(Exception ex, CategoryLog category, string errorCode, int stackLevel = 0)
        {
            if (htLogOutPutLevelSet.Contains(category))
            {
                WriteLog(FormatLogContent(ex, category, stackLevel, errorCode));
            }
        }

        /// <summary>
        /// 删除指定天数之前的日志
        /// </summary>
        public static bool DeleteLogFileByDay(int Day)
        {
            // Deletes files whose name-date is on or before now minus Day days, keeping the time
            // of day. At 10:00 with Day 7 the cutoff is 10:00 seven days back, so that day's file,
            // parsed as midnight, goes and the next day's file stays. Day 0 makes even today's
            // file qualify.
            DateTime currentTime = DateTime.Now;
            DateTime lessThanTime = currentTime.AddDays(-Day);
            try
            {
                // Only the FILE listener's folder is cleaned; with no FILE listener nothing is
                // deleted and the result is still true.
                if (((Hashtable)logProperty[LOG_LISTENER_SET]).ContainsKey(LOGKEY_DEFAULT_OUTTYPE))
                {
                    Hashtable defaultLogExportSet = ((Hashtable)((Hashtable)logProperty[LOG_LISTENER_SET])[LOGKEY_DEFAULT_OUTTYPE]);
                    // A false result means the settings were incomplete, the format unusable or
                    // the folder absent, not that a file failed to delete.
                    if (!defaultLogExportSet.Contains(LOG_DEFAULT_OUTPATH))
                    {
                        return false;
                    }
                    if (!defaultLogExportSet.Contains(LOG_DEFAULT_OUTFILENAMEFORMAT))
                    {
                        return false;
                    }
                    string outputLogDir = defaultLogExportSet[LOG_DEFAULT_OUTPATH].ToString();
                    string outputLogNameFormat = defaultLogExportSet[LOG_DEFAULT_OUTFILENAMEFORMAT].ToString();

                    if (!IsFileNameLegal(outputLogNameFormat))
                    {
                        return false;
                    }

                    // A relative PATH is checked against the current working directory here.
                    if (!Directory.Exists(outputLogDir))
                    {
                        return false;
                    }

                    string[] filesPath = Directory.GetFiles(outputLogDir);
                    foreach (string filepath in filesPath)
                    {
                        string filenameDateStr = Path.GetFileNameWithoutExtension(filepath);
                        try
                        {
                            // Everything from the first "_" on, such as the software name added by
                            // FileOperate, is cut off so that only the date text is parsed;
                            // "<date>_App" gives "<date>".
                            int a = filenameDateStr.IndexOf(@"_");
                            if (a > -1)
                            {
                                filenameDateStr = filenameDateStr.Substring(0, a);
                            }
                            // Names that do not match the format exactly throw and are skipped by
                            // the empty catch, as is any file whose delete fails.
                            DateTime filenameDate = DateTime.ParseExact(filenameDateStr, outputLogNameFormat, System.Threading.Thread.CurrentThread.CurrentCulture);
                            if (lessThanTime >= filenameDate)
                            {
                                File.Delete(filepath);
                            }
                        }
                        catch
                        { }
                    }
                    // The LocalService subfolder is cleaned by the same rule; deeper folders are
                    // not visited.
                    string localServicePath = outputLogDir + @"\LocalService";
                    if (Directory.Exists(localServicePath))
                    {
                        string[] localServicefilesPath = Directory.GetFiles(localServicePath);
                        foreach (string filepath in localServicefilesPath)
                        {
                            string filenameDateStr = Path.GetFileNameWithoutExtension(filepath);
                            try
                            {
                                int a = filenameDateStr.IndexOf(@"_");
                                if (a > -1)
                                {
                                    filenameDateStr = filenameDateStr.Substring(0, a);
                                }
                                DateTime filenameDate = DateTime.ParseExact(filenameDateStr, outputLogNameFormat, System.Threading.Thread.CurrentThread.CurrentCulture);
                                if (lessThanTime >= filenameDate)
                                {
                                    File.Delete(filepath);
                                }
                            }
                            catch
                            { }
                        }
                    }
                }
                return true;
            }
            catch
            {
                // Only failures outside the per-file loops, such as listing a folder, give false.
                return false;
            }
        }

        /// <summary>
        /// 检查文件名格式是否合法
        /// </summary>
        private static bool IsFileNameLegal(string format)
        {
            // Returns false when formatting the current time with the pattern throws, so a pattern
            // that DateTime rejects stops the delete before any parsing.
            try
            {
                DateTime.Now.ToString(format);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 删除日志
        /// </summary>
        /// <param name="date">删除指定日期日志文件</param>
        public static bool DeleteLogFileByDate(DateTime date)
        {
            // Same rules as DeleteLogFileByDay, with the given value as the cutoff; a date at
            // midnight still removes that day's file, since equal dates count.
            DateTime lessThanTime = date;
            try
            {
                if (((Hashtable)logProperty[LOG_LISTENER_SET]).ContainsKey(LOGKEY_DEFAULT_OUTTYPE))
                {
                    Hashtable defaultLogExportSet = ((Hashtable)((Hashtable)logProperty[LOG_LISTENER_SET])[LOGKEY_DEFAULT_OUTTYPE]);
                    if (!defaultLogExportSet.Contains(LOG_DEFAULT_OUTPATH))
                    {
                        return false;
                    }
                    if (!defaultLogExportSet.Contains(LOG_DEFAULT_OUTFILENAMEFORMAT))
                    {
                        return false;
                    }
                    string outputLogDir = defaultLogExportSet[LOG_DEFAULT_OUTPATH].ToString();
                    string outputLogNameFormat = defaultLogExportSet[LOG_DEFAULT_OUTFILENAMEFORMAT].ToString();

                    if (!IsFileNameLegal(outputLogNameFormat))
                    {
                        return false;
                    }

                    if (!Directory.Exists(outputLogDir))
                    {
                        return false;
                    }

                    string[] filesPath = Directory.GetFiles(outputLogDir);
                    foreach (string filepath in filesPath)
                    {
                        string filenameDateStr = Path.GetFileNameWithoutExtension(filepath);
                        try
                        {
                            int a = filenameDateStr.IndexOf(@"_");
                            if (a > -1)
                            {
                                filenameDateStr = filenameDateStr.Substring(0, a);
                            }
                            DateTime filenameDate = DateTime.ParseExact(filenameDateStr, outputLogNameFormat, System.Threading.Thread.CurrentThread.CurrentCulture);
                            if (lessThanTime >= filenameDate)
                            {
                                File.Delete(filepath);
                            }
                        }
                        catch
                        { }
                    }
                    string localServicePath = outputLogDir + @"\LocalService";
                    if (Directory.Exists(localServicePath))
                    {
                        string[] localServicefilesPath = Directory.GetFiles(localServicePath);
                        foreach (string filepath in localServicefilesPath)
                        {
                            string filenameDateStr = Path.GetFileNameWithoutExtension(filepath);
                            try
                            {
                                int a = filenameDateStr.IndexOf(@"_");
                                if (a > -1)
                                {
                                    filenameDateStr = filenameDateStr.Substring(0, a);
                                }
                                DateTime filenameDate = DateTime.ParseExact(filenameDateStr, outputLogNameFormat, System.Threading.Thread.CurrentThread.CurrentCulture);
                                if (lessThanTime >= filenameDate)
                                {
                                    File.Delete(filepath);
                                }
                            }
                            catch
                            { }
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 格式化日志
        /// </summary>
        private static string FormatLogContent(string message, CategoryLog level, int logLevel = 0, string errorCode = "")
        {
            // Publishes the current settings into LogLayOut's static fields on every call;
            // logLevel here is passed on as the stack depth offset, not as a severity.
            LogLayOut.SoftWareName = softWareName;
            LogLayOut.ModelName = modelName;
            LogLayOut.ShopCode = shopCode;
            return LogLayOut.FormatLogInfo(message, level, logLevel, errorCode);
        }

        /// <summary>
        /// 格式化日志
        /// </summary>
        private static string FormatLogContent(Exception ex, CategoryLog level, int logLevel = 0, string errorCode = "")
        {
            LogLayOut.SoftWareName = softWareName;
            LogLayOut.ModelName = modelName;
            LogLayOut.ShopCode = shopCode;
            return LogLayOut.FormatLogInfo(ex, level, logLevel, errorCode);
        }

        /// <summary>
        /// 分发至日志输出线程
        /// </summary>
        private static void WriteLog(string logContent)
        {
            // The FILE listener gets the entry first, queued through FileOperate with its PATH and
            // FORMAT settings and the software name for the file name.
            if (((Hashtable)logProperty[LOG_LISTENER_SET]).ContainsKey(LOGKEY_DEFAULT_OUTTYPE))
            {
                FileOperate.AppendFile(((Hashtable)((Hashtable)logProperty[LOG_LISTENER_SET])[LOGKEY_DEFAULT_OUTTYPE]), logContent,softWareName);
            }

            // Then each reflection-loaded listener receives the entry with its own settings table,
            // looked up under the key it was stored with.
            foreach (DictionaryEntry dictionaryEntry in htLogOutputSet)
            {
                Hashtable logKindSet = ((Hashtable)((Hashtable)logProperty[LOG_LISTENER_SET])[dictionaryEntry.Key]);
                ILog dataaccess = (ILog)dictionaryEntry.Value;
                dataaccess.AppendFile(logKindSet, logContent);
            }
        }
    }
}
