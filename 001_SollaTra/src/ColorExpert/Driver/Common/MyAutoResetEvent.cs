/*
 * Passes an int answer from a Set call to one thread blocked in WaitOne, using Monitor on a
 * private lock plus two counters: threads waiting and answers given but not yet taken. A Set
 * arriving when every waiter already has an answer, or when nobody waits, is dropped.
 */
using System.Threading;

namespace SollaTra.ColorExpert.Driver.Common
{
    /// <summary>
    /// 带应答值的线程信号：Set把应答交给一个正在WaitOne的线程
    /// (负值 = 终止/放弃，0 = 否，1 = 是/继续)。
    /// 没有线程等待时的Set被丢弃，不会应答之后的提示。
    /// </summary>
    class MyAutoResetEvent
    {
        private readonly object locker = new object();
        private int waitcount;//正在等待的线程数
        private int signalcount;//已发出、尚未被取走的应答数

        public MyAutoResetEvent()
        {
            this.ReturnResult = 0;
        }

        /// <summary>
        /// 最近一次交出的应答值
        /// </summary>
        public int ReturnResult { get; private set; }

        /// <summary>
        /// 阻塞到有应答为止
        /// </summary>
        public void WaitOne()
        {
            lock (this.locker)
            {
                this.waitcount++;
                try
                {
                    // The loop re-checks the count after each wake-up, so a waiter leaves only
                    // when an answer is really pending and spurious wake-ups just wait again.
                    while (this.signalcount == 0)
                    {
                        Monitor.Wait(this.locker);
                    }
                    this.signalcount--;
                }
                finally
                {
                    this.waitcount--;
                    // 等待线程被终止(Thread.Abort)时，交给它的应答作废
                    if (this.signalcount > this.waitcount) this.signalcount = this.waitcount;
                }
            }
        }

        /// <summary>
        /// 应答一个等待中的线程
        /// </summary>
        public void Set(int result)
        {
            lock (this.locker)
            {
                // Only waiters still without an answer can get one; with two waiting and one
                // pending, the next Set is accepted and a third is dropped.
                if (this.waitcount > this.signalcount)
                {
                    this.ReturnResult = result;
                    this.signalcount++;
                    Monitor.Pulse(this.locker);
                }
            }
        }
    }
}
