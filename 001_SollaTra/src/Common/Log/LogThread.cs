/*
 * Starts the background consumer that writes queued log entries to files.
 */
using System.Threading;

namespace SollaTra.Common.Log
{
    /// <summary>
    /// 日志多线程类
    /// </summary>
    internal class LogThread
    {
        /// <summary>
        /// 开始运行多线程
        /// </summary>
        internal static void RunAsynchronous(int wait, bool threadIsBackgroud)
        {
            LogWrite logWrite = new LogWrite();
            LogWrite.isRun = true;

            // A negative wait keeps the previous poll interval, which starts at 100 ms.
            if (wait >= 0)
            {
                LogWrite.threadWait = wait;
            }

            Thread td = new Thread(logWrite.LogAppend);
            // A background thread does not keep the process alive on exit.
            td.IsBackground = threadIsBackgroud;
            td.Start();
        }
    }
}
