/*
 * One static non-generic queue; Queue.Synchronized makes each single call lock.
 */
using System.Collections;

namespace SollaTra.Common.Log
{
    /// <summary>
    /// 日志队列，写日志的线程和出力线程共用
    /// </summary>
    internal class LogQueue
    {
        internal static readonly Queue LOG_QUEUE = Queue.Synchronized(new Queue());
    }
}
