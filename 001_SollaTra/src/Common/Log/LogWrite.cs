/*
 * Runs the consumer side of logging. A long-lived loop drains the shared log queue, makes sure
 * each entry's folder exists, and hands the entry to the per-file writer for its full path,
 * creating one writer per distinct file. LogThread sets the static flags before the loop starts,
 * and clearing isRun ends the loop after the current pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

namespace SollaTra.Common.Log
{
    /// <summary>
    /// 日志内容出力类
    /// </summary>
    internal class LogWrite
    {
        /// <summary>
        /// Volatile, so a change made on another thread is seen by the loop.
        /// </summary>
        internal static volatile bool isRun = false;

        internal static int threadWait = 100;

        private static List<LogWriteThreadByFile> lstLogFileThread = new List<LogWriteThreadByFile>();

        /// <summary>
        /// 日志内容出力到文件
        /// </summary>
        public void LogAppend()
        {
            while (LogWrite.isRun)
            {
                while (LogQueue.LOG_QUEUE.Count > 0)
                {
                    // Items that are not LogEntity become null and are dropped.
                    LogEntity log = LogQueue.LOG_QUEUE.Dequeue() as LogEntity;

                    if (log != null)
                    {
                        string fileDirName = log.FILE_DIR_NAME;
                        string extension = log.LOG_FILE_SUFFIX;
                        string fileExtension = log.LOG_EXTENSION;
                        // For example, FILE_DIR_NAME "C:\Log\<date>_App" plus ".log" plus an empty
                        // extension gives "C:\Log\<date>_App.log".
                        string fileFullName = fileDirName + extension + fileExtension;

                        FileInfo fi = new FileInfo(fileFullName);
                        if (!fi.Directory.Exists)
                        {
                            fi.Directory.Create();
                        }

                        bool hasSameFile = false;
                        foreach (LogWriteThreadByFile fileThread in LogWrite.lstLogFileThread)
                        {
                            if (fileThread.FILENAME_FULL == fileFullName)
                            {
                                fileThread.QUEUE_CONTENTS.Enqueue(log);
                                hasSameFile = true;
                            }
                        }

                        if (!hasSameFile)
                        {
                            LogWriteThreadByFile fileThread = new LogWriteThreadByFile(fileFullName);
                            fileThread.QUEUE_CONTENTS.Enqueue(log);
                            LogWrite.lstLogFileThread.Add(fileThread);
                        }
                    }
                }

                // The loop sleeps only when the queue is empty; with threadWait 0 it polls without
                // pausing.
                if (LogQueue.LOG_QUEUE.Count <= 0 && LogWrite.threadWait > 0)
                {
                    Thread.Sleep(LogWrite.threadWait);
                }
            }
        }
    }
}
