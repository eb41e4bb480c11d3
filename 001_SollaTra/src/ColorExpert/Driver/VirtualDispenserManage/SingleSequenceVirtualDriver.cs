/*
 * Answers dispenser commands one batch at a time. DriverRun polls the shared write queue, replies
 * to handshake commands directly, and while idle buffers other command bodies until HandBYE starts
 * a background ExecutCmds thread. The worker replays the buffered bodies in order, echoing each or
 * answering from a parameter dictionary and machine number, and finishes with TaskDone. SS03 adds
 * SSS06/SSS07 positioning replies around the run. SP pauses the worker between commands until
 * ContinueCmd, HandSYN or an abort clears the pause flag.
 */
using System;
using System.Collections.Generic;
using SollaTra.ColorExpert.Driver.Model;
using System.Threading;
using SollaTra.ColorExpert.Driver.Common;

namespace SollaTra.ColorExpert.Driver.VirtualDispenserManage
{
    class SingleSequenceVirtualDriver:IVirtualDriver
    {
        private Queue<string> writequeue;
        private Queue<string> readqueue;
        private Queue<string> exequeue;
        private bool busystate;
        /// <summary>
        /// Set by SS03 and reset to false by HandSYN and at the end of each run, so positioning
        /// replies apply to one HandBYE batch only.
        /// </summary>
        private bool checkcanpos;
        /// <summary>
        /// Set by an SP body. While it is true, the worker waits in 100 ms steps before its first
        /// command and after each command.
        /// </summary>
        private bool stopstate;
        private string machinenumber;
        private Thread execmdthread;
        private Dictionary<string,string> scmparmdict;
        #region 属性
        public bool IsRun { get; set; }
        private Queue<string> WriteQueue
        {
            get
            {
                lock (writequeue)
                {
                    return writequeue;
                }
            }
        }
        private Queue<string> ReadQueue
        {
            get
            {
                lock (readqueue)
                {
                    return readqueue;
                }
            }
        }
        private Queue<string> ExeQueue
        {
            get
            {
                lock (exequeue)
                {
                    return exequeue;
                }
            }
        }
        #endregion

        public SingleSequenceVirtualDriver(Queue<string> writequeue, Queue<string> readqueue)
        {
            this.writequeue = writequeue;
            this.readqueue = readqueue;
            this.exequeue = new Queue<string>();
            this.busystate = false;
            this.checkcanpos = false;
            this.stopstate = false;
            this.IsRun = false;
            this.InitSCMParams();
        }
        public void DriverRun()
        {
            while (this.IsRun)
            {
                try
                {
                    // Holds all three locks in the same order as FeedbackError; the worker locks
                    // readqueue or exequeue one at a time.
                    lock (writequeue) lock (readqueue) lock (exequeue)
                    if (this.WriteQueue.Count > 0)
                    {
                        string cmd = this.WriteQueue.Dequeue();
                        if (cmd == CmdDefine.HandSYN)
                        {
                            this.checkcanpos = false;
                            this.stopstate = false;
                            this.ReadQueue.Enqueue(CmdDefine.HandACK);
                            continue;
                        }
                        else if (cmd == CmdDefine.AbortCmd)
                        {
                            this.ExeQueue.Clear();
                            this.WriteQueue.Clear();
                            this.stopstate = false;
                            if (this.execmdthread != null) { this.execmdthread.Abort(); this.execmdthread = null; }
                            // An abort during a busy run sends no ACK. It only stops the worker
                            // and clears busystate.
                            if (!busystate) { this.ReadQueue.Enqueue(CmdDefine.HandACK); }
                            this.busystate = false;
                            continue;
                        }
                        else if (cmd == CmdDefine.ContinueCmd)
                        {
                            // Clears the pause without any reply and falls through to the 10 ms
                            // sleep.
                            this.stopstate = false;
                        }
                        else if (cmd==CmdDefine.HandBYE)
                        {
                            this.busystate = true;
                            this.ReadQueue.Enqueue(CmdDefine.HandACK);
                            //执行命令
                            this.execmdthread = new Thread(ExecutCmds);
                            this.execmdthread.IsBackground = true;
                            this.execmdthread.Start();
                            continue;
                        }
                        else if(!this.busystate)
                        {
                            // Drops the leading character and the trailing three characters of the
                            // frame, the same framing the caller's commands use.
                            string subcmd = cmd.Substring(1, cmd.Length - 4);
                            if (subcmd == "SS03")//检查位置
                            {
                                this.checkcanpos = true;
                            }
                            else if (subcmd.StartsWith("SP"))//暂停控制
                            {
                                this.stopstate = true;
                            }
                            else
                            {
                                this.ExeQueue.Enqueue(subcmd);
                            }
                            this.ReadQueue.Enqueue(CmdDefine.HandACK);
                        }
                        else
                        {
                            this.ReadQueue.Enqueue(CmdDefine.HandBusy);
                        }
                    }
                }
                catch{ }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// 反馈一个错误标识
        /// </summary>
        /// <param name="errorcode"></param>
        public void FeedbackError(string errorcode)
        {
            lock (writequeue) lock (readqueue) lock (exequeue)
            try
            {
                this.ExeQueue.Clear();
                this.WriteQueue.Clear();
                this.stopstate = false;
                if (this.execmdthread != null) { this.execmdthread.Abort(); this.execmdthread = null; }
                this.busystate = false;
                this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd(errorcode));
            }
            catch { }
        }

        #region 内部方法
        /// <summary>
        /// 初始机器参数
        /// </summary>
        private void InitSCMParams()
        {
            this.machinenumber = "180619A2000001";
            this.scmparmdict = new Dictionary<string, string>();
            this.scmparmdict.Add("01", "0000");
            this.scmparmdict.Add("02", "0000");
            this.scmparmdict.Add("03", "0000");
            this.scmparmdict.Add("04", "0000");
            this.scmparmdict.Add("05", "0000");
            this.scmparmdict.Add("06", "0000");
            this.scmparmdict.Add("07", "0000");
            this.scmparmdict.Add("08", "0000");
            this.scmparmdict.Add("09", "0000");
            this.scmparmdict.Add("0A", "0000");
            this.scmparmdict.Add("0B", "0000");
            this.scmparmdict.Add("0C", "0000");
            this.scmparmdict.Add("0D", "0000");
            this.scmparmdict.Add("12", "0000");
            this.scmparmdict.Add("1A", "0000");
            this.scmparmdict.Add("20", "0000");
            this.scmparmdict.Add("21", "0000");
            this.scmparmdict.Add("22", "0000");
        }
        /// <summary>
        /// 执行命令组
        /// </summary>
        private void ExecutCmds()
        {
            Thread.Sleep(100);
            try
            {
                if (this.IsRun && this.checkcanpos)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));//返回指定到位指令
                    Thread.Sleep(50);
                }
                // Waits here if SP arrived before HandBYE. The same wait runs after each command,
                // so a pause takes effect between commands, never during one.
                while (this.IsRun && this.stopstate)
                {
                    Thread.Sleep(100);
                }
                while (this.IsRun && this.ExeQueue.Count > 0)
                {
                    string cmd;
                    lock (exequeue) cmd = this.ExeQueue.Dequeue();
                    if (cmd=="VR")
                    {
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SVRSANAZ00M030000"));
                    }
                    else if (cmd.StartsWith("RC"))
                    {
                        // Characters 2–3 select the key; a key outside the fixed list set by
                        // InitSCMParams produces no reply for that command.
                        string subcmd = cmd.Substring(2, 2);
                        if (this.scmparmdict.ContainsKey(subcmd))
                        {
                            string subresult = this.scmparmdict[subcmd];
                            lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + cmd + subresult));
                        }
                    }
                    else if (cmd.StartsWith("XC"))
                    {
                        string subcmd = cmd.Substring(2, 2);
                        // Characters 4–7 are the new value; it is stored only for existing keys,
                        // but the command is echoed either way.
                        string subparam = cmd.Substring(4, 4);
                        if (this.scmparmdict.ContainsKey(subcmd))
                        {
                            this.scmparmdict[subcmd] = subparam;
                        }
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + cmd));
                    }
                    else if (cmd.StartsWith("MN0"))
                    {
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SMN" + this.machinenumber));
                    }
                    else if (cmd.StartsWith("MN1"))
                    {
                        this.machinenumber = cmd.Substring(3);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SMN"));
                    }
                    else
                    {
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + cmd));
                    }
                    // Spaces the replies about 80 ms apart, plus any pause time.
                    Thread.Sleep(80);
                    while (this.IsRun && this.stopstate)
                    {
                        Thread.Sleep(100);
                    }
                }
                if (this.IsRun)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.TaskDone);
                    //如果点色前检查到位，则在点色完成后需要遍历指定到位
                    if (this.checkcanpos)
                    {
                        Thread.Sleep(2000);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));//返回到位结束
                        // Reset here so the next batch sends no positioning replies unless SS03 is
                        // sent again.
                        this.checkcanpos = false;
                    }
                }
            }
            catch { }
            this.busystate = false;
        }
        #endregion
    }
}
