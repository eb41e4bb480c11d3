/*
 * Each instance owns one file and one synchronized queue, and starts a thread that drains the
 * queue into the file while LogWrite.isRun holds.
 */
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;

namespace SollaTra.Common.Log
{
    /// <summary>
    /// 一个日志文件的出力线程，把自己的队列追加到文件中
    /// </summary>
    internal class LogWriteThreadByFile
    {
        internal string FILENAME_FULL { get; private set; }

        internal Queue QUEUE_CONTENTS { get; private set; }

        internal LogWriteThreadByFile(string fullName)
        {
            FILENAME_FULL = fullName;
            QUEUE_CONTENTS = Queue.Synchronized(new Queue());

            Thread td = new Thread(WriteFile);
            // A background thread doesn't keep the process alive, so text still queued at exit is
            // not written.
            td.IsBackground = true;
            td.Start();
        }

        private void WriteFile()
        {
            while (LogWrite.isRun)
            {
                if (QUEUE_CONTENTS.Count > 0)
                {
                    // Appends in UTF-8, opening the file once per drained batch and closing it
                    // before idling again.
                    using (StreamWriter sw = new StreamWriter(FILENAME_FULL, true, Encoding.UTF8))
                    {
                        while (QUEUE_CONTENTS.Count > 0)
                        {
                            sw.Write(((LogEntity)QUEUE_CONTENTS.Dequeue()).LOG_CONTENTS);
                        }
                    }
                }
                else
                {
                    // A threadWait of zero or below falls back to 1 ms, e.g. 0 gives Sleep(1), so
                    // the idle loop never spins.
                    Thread.Sleep(LogWrite.threadWait > 0 ? LogWrite.threadWait : 1);
                }
            }
        }
    }
}
