/*
 * Simulates a second dispenser type over a pair of string queues. DriverRun, while IsRun is true,
 * takes one framed command per pass from the write queue and handles the handshake, abort,
 * continue, position-check and pause commands itself; all other commands go into a private
 * execution queue. A HandBYE starts a background thread running ExecutCmds, which answers the
 * stored commands one by one and finishes with TaskDone. busystate, checkcanpos and stopstate are
 * shared between the loop and that thread, and FeedbackError ends a run by clearing the queues and
 * posting an error reply.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SollaTra.ColorExpert.Driver.Common;


namespace SollaTra.ColorExpert.Driver.VirtualDispenserManage
{
    class DoubleSequenceVirtualDriver : IVirtualDriver
    {
        //发送命令队列
        private Queue<String> writequeue;
        //回应命令队列
        private Queue<String> readqueue;
        //存放待执行命令
        private Queue<String> exequeue;
        //忙状态
        private bool busystate;
        /// <summary>
        /// Set by an SS03 command, it makes the next run send SSS06 first and SSS07 after TaskDone.
        /// ExecutCmds then clears it, so each run that needs position replies needs its own SS03.
        /// </summary>
        private bool checkcanpos;
        /// <summary>
        /// Set by an SP command and cleared by ContinueCmd, AbortCmd, HandSYN or FeedbackError.
        /// While it is set, ExecutCmds waits before answering any stored command.
        /// </summary>
        private bool stopstate;
        //机台编号
        private string machinenumber;
        //执行命令工作线程
        private Thread execmdthread;
        //是否正在运行
        public Boolean IsRun { get; set; }
        //模拟参数队列
        Dictionary<string, string> scmparmdict;
        //线程锁
        private Queue<String> WriteQueue
        {
            get
            {
                // The lock ends as soon as the reference is returned; the queue operations below
                // are guarded by a lock on the field instead.
                lock (writequeue)
                {
                    return writequeue;
                }
            }
        }
        //线程锁
        private Queue<String> ReadQueue
        {
            get
            {
                lock (readqueue)
                {
                    return readqueue;
                }
            }
        }
        //线程锁
        private Queue<String> ExeQueue
        {
            get
            {
                lock (exequeue)
                {
                    return exequeue;
                }
            }

        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="writequeue"></param>
        /// <param name="readqueue"></param>
        public DoubleSequenceVirtualDriver(Queue<String> writequeue,
            Queue<String> readqueue)
        {
            this.writequeue = writequeue;
            this.readqueue = readqueue;
            exequeue = new Queue<string>();
            busystate = false;
            checkcanpos = false;
            stopstate = false;
            // IsRun starts false, so DriverRun returns at once unless the caller sets it to true
            // first.
            IsRun = false;
            InitSCMParams();
        }
        public void DriverRun()
        {
            while (IsRun)
            {
                try
                {
                    // All three queue locks are held, in the order write, read, execution, while
                    // one command is handled; FeedbackError takes them in the same order.
                    lock (writequeue) lock (readqueue) lock (exequeue)
                    if (WriteQueue.Count > 0)
                    {
                        string cmd = WriteQueue.Dequeue();
                        // HandSYN only clears the position-check and pause flags and answers ACK.
                        // It does not stop a running worker or clear the queues.
                        if (cmd == CmdDefine.HandSYN)
                        {
                            checkcanpos = false;
                            stopstate = false;
                            ReadQueue.Enqueue(CmdDefine.HandACK);
                        }
                        else if (cmd == CmdDefine.AbortCmd) //如果为终止命令  
                        {
                            ExeQueue.Clear();
                            WriteQueue.Clear();

                            stopstate = false;

                            if (execmdthread != null)
                            {
                                execmdthread.Abort();
                                execmdthread = null;
                            }
                            // ACK is sent only when no run was in progress, so an abort during a
                            // run gets no reply. Busy is cleared either way.
                            if (!busystate)
                            {
                                ReadQueue.Enqueue(CmdDefine.HandACK);
                            }
                            busystate = false;
                        }
                        else if (cmd == CmdDefine.ContinueCmd)  //如果为继续命令                
                        {
                            // ContinueCmd sends no reply; it only lets a worker that is waiting on
                            // stopstate carry on.
                            stopstate = false;
                        }
                        else if (cmd == CmdDefine.HandBYE)//执行
                        {
                            // HandBYE is accepted even while busy and starts a new worker each
                            // time. The ACK is queued before the thread starts.
                            busystate = true;
                            ReadQueue.Enqueue(CmdDefine.HandACK);
                            execmdthread = new Thread(new ThreadStart(this.ExecutCmds));
                            execmdthread.IsBackground = true;
                            execmdthread.Start();
                        }
                        else if (!busystate)
                        {
                            // Drops the frame's first character and its last three; for example, a
                            // 10-character cmd leaves the 6 characters starting at index 1.
                            string tocmd = cmd.Substring(1, cmd.Length - 4);
                            if (tocmd == "SS03")
                            {
                                checkcanpos = true;
                                ReadQueue.Enqueue(CmdDefine.HandACK);
                            }
                            else if (tocmd.StartsWith("SP"))
                            {
                                stopstate = true;
                                ReadQueue.Enqueue(CmdDefine.HandACK);
                            }
                            else
                            {
                                ExeQueue.Enqueue(tocmd); //存入命令队列
                                ReadQueue.Enqueue(CmdDefine.HandACK);
                            }
                        }
                        else
                        {
                            ReadQueue.Enqueue(CmdDefine.HandBusy);
                        }
                    }
                }
                catch
                {
                }
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// 模拟反馈故障代码
        /// </summary>
        /// <param name="errorcode"></param>
        public void FeedbackError(string errorcode)
        {
            // Holds the three queue locks in DriverRun's order while it clears both queues and the
            // pause flag, aborts the worker, clears busy and queues the error code as a reply.
            lock (writequeue) lock (readqueue) lock (exequeue)
            try
            {
                ExeQueue.Clear();
                WriteQueue.Clear();

                stopstate = false;

                if (execmdthread != null)
                {
                    execmdthread.Abort();
                    execmdthread = null;
                }
                busystate = false;
                ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd(errorcode));
            }
            catch
            { }
        }
        /// <summary>
        /// 初始化scm参数
        /// </summary>
        private void InitSCMParams()
        {
            // Sets the machine number returned to MN0 and the parameter slots that RC can read and
            // XC can overwrite. Keys not listed here can never be read or stored.
            machinenumber = "180619A2H00001";
            scmparmdict = new Dictionary<string, string>();
            scmparmdict.Add("01", "0000");
            scmparmdict.Add("02", "0000");
            scmparmdict.Add("03", "0000");
            scmparmdict.Add("04", "0000");
            scmparmdict.Add("05", "0000");
            scmparmdict.Add("06", "0000");
            scmparmdict.Add("07", "0000");
            scmparmdict.Add("08", "0000");
            scmparmdict.Add("09", "0000");
            scmparmdict.Add("0A", "0000");
            scmparmdict.Add("0B", "0000");
            scmparmdict.Add("0C", "0000");
            scmparmdict.Add("0D", "0000");
            scmparmdict.Add("12", "0000");
            scmparmdict.Add("1A", "0000");
            scmparmdict.Add("20", "0000");
            scmparmdict.Add("21", "0000");
            scmparmdict.Add("22", "0000");
            scmparmdict.Add("24", "0000");
            scmparmdict.Add("25", "0000");
            scmparmdict.Add("26", "0000");
            scmparmdict.Add("28", "0000");
            //第一、二次吸回-1
            scmparmdict.Add("2D", "FFFF");
            //第一、二次吸回-2
            scmparmdict.Add("2E", "FFFF");
            scmparmdict.Add("35", "0001");
            scmparmdict.Add("39", "0000");
            scmparmdict.Add("3A", "0008");
            scmparmdict.Add("3B", "0008");
        }

        /// <summary>
        /// 执行指令
        /// </summary>
        private void ExecutCmds()
        {
            // Runs on the worker thread started by HandBYE. The outer while ends after one pass
            // because of the break at its end, or never starts if IsRun is false.
            Thread.Sleep(100);
            try
            {
                //0.查询位置状态
                if (IsRun && checkcanpos)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));
                    Thread.Sleep(50);
                }
                while (IsRun)
                {
                    //1.执行指令队列
                    while (IsRun && stopstate)
                    {
                        // Polls every 100 ms until stopstate is cleared or IsRun becomes false; in
                        // the second case nothing more is sent.
                        Thread.Sleep(100);
                    }
                    // Each command is answered while holding the read and execution locks, in that
                    // order. The 80 ms sleep runs outside those locks, so DriverRun can take them
                    // between replies.
                    while (IsRun && ExeQueue.Count > 0)
                    {
                        lock (readqueue) lock (exequeue)
                        {
                        var curcmd = ExeQueue.Dequeue();
                        if (curcmd == "VR")
                        {
                            // Only the exact text VR gets this fixed reply; other texts starting
                            // with VR fall through to the plain S echo at the end.
                            ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SVRSANAZ00M030000")); 
                        }
                        else if (curcmd.StartsWith("RC"))
                        {
                            // RC with a key not in scmparmdict gets no reply at all.
                            string scm = curcmd.Substring(2, 2);
                            if (scmparmdict.ContainsKey(scm))
                            {
                                string retcmd = scmparmdict[scm];
                                ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + curcmd + retcmd));
                            }
                        }
                        else if (curcmd.StartsWith("XC"))
                        {
                            // XC stores four characters under an existing key only; for example,
                            // XC2D0010 sets key 2D to 0010. The echo is sent in every case.
                            string scm = curcmd.Substring(2, 2);
                            string param = curcmd.Substring(4, 4);
                            if (scmparmdict.ContainsKey(scm))
                            {
                                scmparmdict[scm] = param;
                            }
                            ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + curcmd));
                        }
                        else if (curcmd.StartsWith("MN0"))
                        {
                            ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SMN" + machinenumber));
                        }
                        else if (curcmd.StartsWith("MN1"))
                        {
                            // MN1 replaces the machine number with everything after the prefix,
                            // and later MN0 queries return the new value.
                            machinenumber = curcmd.Substring(3);
                            ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SMN"));
                        }
                        else
                        {
                            ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + curcmd)); 
                        }
                        }
                        Thread.Sleep(80);
                    }
                    if (IsRun)
                    {
                        // TaskDone closes every run that IsRun did not cut short. With position
                        // checks on, SSS07 follows two seconds later and checkcanpos is reset.
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                        if (checkcanpos)
                        {
                            Thread.Sleep(2000);
                            lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));
                            checkcanpos = false;
                        }
                    }
                    break;
                }
            }
            catch
            {
            }
            // Reached after the loop or after a caught exception; clearing busy lets DriverRun
            // accept commands again.
            busystate = false;
        }
        
    }
}
