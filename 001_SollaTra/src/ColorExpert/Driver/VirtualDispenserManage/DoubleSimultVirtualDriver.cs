/*
 * Answers dispenser commands in software. DriverRun polls the shared write queue, replies at once
 * to handshake and query commands, and buffers the rest in an execution queue until HandBYE starts
 * a background worker. ExecutCmds picks a handler from the work mode that WM or PK commands set.
 * Each handler drains the execution queue and pushes timed replies onto the shared read queue,
 * ending with TaskDone. CreateBackStepCmds and SpiltStep turn GT/DS pairs into batches of
 * cumulative TP position replies. The polling loop and the worker share the busy and mode flags,
 * and a wait event lets a dispense run pause until ContinueCmd or an abort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.Model;
using System.Threading;
using SollaTra.ColorExpert.Driver.Common;

namespace SollaTra.ColorExpert.Driver.VirtualDispenserManage
{
    class DoubleSimultVirtualDriver:IVirtualDriver
    {
        /// <summary>
        /// 物理电机允许单次运行的最大步数
        /// </summary>
        private const int MAXSTEP = 20000;
        /// <summary>
        /// Shared with the caller: the caller writes commands here, and DriverRun takes them from
        /// here.
        /// </summary>
        private Queue<string> writequeue;
        /// <summary>
        /// Shared with the caller, which reads every reply, ACK, busy flag and TaskDone pushed here
        /// by DriverRun, FeedbackError and the worker handlers.
        /// </summary>
        private Queue<string> readqueue;
        /// <summary>
        /// Holds the command bodies, with their framing stripped, that DriverRun accepted while
        /// idle; the worker started by HandBYE drains it.
        /// </summary>
        private Queue<string> exequeue;
        /// <summary>
        /// Set true by HandBYE and WP and cleared when a worker handler finishes. While it is true,
        /// buffered commands are refused with HandBusy.
        /// </summary>
        private bool busystate;
        /// <summary>
        /// Set by an MR command; the next HandBYE then discards the buffered commands instead of
        /// running them and clears this flag.
        /// </summary>
        private bool agitationstate;
        /// <summary>
        /// When true, Dispense, Calibrator and Purge add a HandSuckBack reply after TaskDone.
        /// HandSYN and HX set it, and nothing in this class clears it afterwards.
        /// </summary>
        private bool suckbackstate;
        /// <summary>
        /// Set by HandSYN and cleared by ContinueCmd. While it is true, Dispense blocks on
        /// myautoreset before it emits any position replies.
        /// </summary>
        private bool dispenseztstate;
        private string machinenumber;
        private Thread execmdthread;
        private MyAutoResetEvent myautoreset;
        /// <summary>
        /// Parameter payload returned by RP. A WP command replaces it with the body between its
        /// three leading and three trailing characters.
        /// </summary>
        private string simultparam;
        /// <summary>
        /// Parameter values keyed by two-character codes. RC reads them, and XC overwrites only
        /// keys already present, so XC never adds a key.
        /// </summary>
        private Dictionary<string,string> scmparmdict;
        #region 属性
        public bool IsRun { get; set; }
        /// <summary>
        /// The lock covers only the read of the reference. Dequeue, Enqueue and Clear rely on the
        /// lock statements that callers hold around them.
        /// </summary>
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
        //工作模式(0-Dispensor;1-Calibration;2-Purge;3-Prime|ExhaustAir;4-Normal)
        private int workmodel = (int)WorkModel.BaseCommand;
        //检查是否支持位置返回
        private bool checkcanpos = true;
        #endregion

        /// <summary>
        /// Keeps references to the caller's two queues rather than copies. IsRun starts false, so
        /// DriverRun returns at once until the caller sets it.
        /// </summary>
        public DoubleSimultVirtualDriver(Queue<string> writequeue, Queue<string> readqueue)
        {
            this.writequeue = writequeue;
            this.readqueue = readqueue;
            this.exequeue = new Queue<string>();
            this.myautoreset = new MyAutoResetEvent();
            this.busystate = false;
            this.checkcanpos = true;
            this.suckbackstate = false;
            this.workmodel = (int)WorkModel.BaseCommand;
            this.IsRun = false;
            this.InitSCMParams();
        }

        /// <summary>
        /// 模拟驱动运行
        /// </summary>
        public void DriverRun()
        {
            // The loop ends only when another thread clears IsRun.
            while (this.IsRun)
            {
                try
                {
                    // All three locks are held in this fixed order while one command is handled;
                    // FeedbackError takes them in the same order, and worker threads lock
                    // readqueue or exequeue only one at a time.
                    lock (writequeue) lock (readqueue) lock (exequeue)
                    if (this.WriteQueue.Count > 0)
                    {
                        string cmd = this.WriteQueue.Dequeue();
                        // Each continue below skips the 10 ms sleep, so the next queued command is
                        // taken at once. ContinueCmd and the buffered-command branch fall through
                        // to the sleep.
                        if (cmd == CmdDefine.HandSYN)
                        {
                            // HandSYN resets the session: positioning replies are on, suck-back
                            // and the dispense wait are armed, the mode returns to base commands,
                            // and any running worker is stopped.
                            this.checkcanpos = true;
                            this.suckbackstate = true;
                            this.dispenseztstate = true;
                            this.workmodel = (int)WorkModel.BaseCommand;//重置为普通模式;
                            if (this.execmdthread != null) { this.execmdthread.Abort(); this.execmdthread = null; }
                            this.ReadQueue.Enqueue(CmdDefine.HandACK);
                            this.busystate = false;
                            continue;
                        }
                        else if (cmd == CmdDefine.AbortCmd)
                        {
                            this.ExeQueue.Clear();
                            this.WriteQueue.Clear();
                            // Releases a Dispense worker blocked in WaitOne, so it can see the
                            // terminated state as well as being aborted.
                            this.myautoreset.Set(WorkState.Terminated);
                            if (this.execmdthread != null) { this.execmdthread.Abort(); this.execmdthread = null; }
                            this.ReadQueue.Enqueue(CmdDefine.HandACK);
                            this.busystate = false;
                            continue;
                        }
                        else if (cmd == CmdDefine.ContinueCmd)
                        {
                            // Disarms the wait for later runs and releases a worker already
                            // waiting; unlike HandSYN, this branch replies with HandACK and then
                            // sleeps.
                            this.dispenseztstate = false;
                            this.myautoreset.Set(WorkState.Continue);
                            this.ReadQueue.Enqueue(CmdDefine.HandACK);
                        }
                        else if (cmd == CmdDefine.HandIfOnline)
                        {
                            this.ReadQueue.Enqueue(CmdDefine.HandIsOnline);
                            continue;
                        }
                        else if (cmd == CmdDefine.HandBYE)
                        {
                            this.busystate = true;
                            this.ReadQueue.Enqueue(CmdDefine.HandACK);
                            // An MR command marked this batch as agitation, so it is dropped
                            // rather than run; busystate goes back to false at once and only the
                            // ACK is sent.
                            if (this.agitationstate)
                            {
                                //搅拌结束
                                this.ExeQueue.Clear();
                                this.agitationstate = false;
                                this.busystate = false;
                            }
                            else
                            {
                                //执行命令
                                this.execmdthread = new Thread(ExecutCmds);
                                this.execmdthread.IsBackground = true;
                                this.execmdthread.Start();
                            }
                            continue;
                        }
                        else
                        {
                            // Drops the first character and the last three characters of the
                            // frame: a 10-character command gives a 6-character body that starts
                            // at index 1.
                            string subcmd = cmd.Substring(1, cmd.Length - 4);
                            // WP, VR and MN0 are answered here even while a worker is busy, so
                            // they never reach the execution queue.
                            if (subcmd.StartsWith("WP"))//设配参数模式
                            {
                                this.busystate = true;
                                // Starts at index 3 to skip the leading character and "WP", and
                                // drops the trailing three characters.
                                this.simultparam = cmd.Substring(3, cmd.Length - 6);
                                this.ReadQueue.Enqueue(CmdDefine.HandACK);
                                this.ReadQueue.Enqueue(CmdDefine.TaskDone);
                                this.busystate = false;
                                continue;
                            }
                            else if (subcmd.StartsWith("VR"))//读取版本号参数
                            {
                                this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SVRSANAT00M030000"));
                                continue;
                            }
                            else if (subcmd.StartsWith("MN0"))//查询机器编号
                            {
                                this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SMN" + this.machinenumber));
                                continue;
                            }
                            else if (!this.busystate)
                            {
                                if (subcmd == "PB03")//不检查位置
                                {
                                    this.checkcanpos = false;
                                }
                                else if (subcmd.StartsWith("MR"))//标记为搅拌状态
                                {
                                    this.agitationstate = true;
                                }
                                else if (subcmd.StartsWith("HX"))//赋值吸回允许状态
                                {
                                    this.suckbackstate = true;
                                }
                                else if (subcmd.StartsWith("WM"))//工作模式
                                {
                                    // Takes the two characters after "WM" as the mode number; for
                                    // example "WM01" sets mode 1. A non-numeric value throws, and
                                    // the catch below swallows it, so no ACK is sent.
                                    this.workmodel = int.Parse(subcmd.Substring(2, 2));
                                }
                                else
                                {
                                    if (subcmd.StartsWith("PK"))//排气模式
                                    {
                                        // PK switches to the exhaust handler and is still queued,
                                        // because ExhaustAir reads its repeat count from the
                                        // queued body.
                                        this.workmodel = (int)WorkModel.PipeClean;
                                    }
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
                }
                catch { }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// 反馈一个错误标识
        /// </summary>
        /// <param name="errorcode"></param>
        public void FeedbackError(string errorcode)
        {
            // Clears everything like an abort but reports the given error code instead of HandACK.
            lock (writequeue) lock (readqueue) lock (exequeue)
            try
            {
                // Same clearing as AbortCmd, but the reply is the framed error code instead of
                // HandACK, so the caller sees the failure in place of an acknowledgement.
                this.ExeQueue.Clear();
                this.WriteQueue.Clear();
                this.myautoreset.Set(WorkState.Terminated);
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
            this.machinenumber = "180619AD480001";
            this.scmparmdict = new Dictionary<string, string>();
            this.scmparmdict.Add("60", "0000");//18MM气缸在线數
            this.scmparmdict.Add("61", "0000");//36MM气缸在线数
            this.simultparam = "039160000FFFF1004106048340050110600000FFFF";
        }
        /// <summary>
        /// 执行命令组
        /// </summary>
        private void ExecutCmds()
        {
            // Runs on the background thread started by HandBYE. It reads workmodel once, so a WM
            // received later takes effect only on the next HandBYE.
            switch (this.workmodel)
            {
                case (int)WorkModel.Dispense://分色点色
                    this.Dispense();
                    break;
                case (int)WorkModel.Calibrator://校色模式
                    this.Calibrator();
                    break;
                case (int)WorkModel.Purge://清洗
                    this.Purge();
                    break;
                case (int)WorkModel.PipeClean://排气
                    this.ExhaustAir();
                    break;
                default://普通模式
                    this.BaseDisposal();
                    break;
            }
        }

        /// <summary>
        /// 分色点色处理
        /// </summary>
        private void Dispense()
        {
            // Sends SSS06 first when positioning is on, then may wait for ContinueCmd, then emits
            // the TP batches, and finally sends completion, TaskDone, optional suck-back and
            // SSS07.
            Thread.Sleep(100);
            try
            {
                if (this.IsRun && this.checkcanpos)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));//返回指定到位指令
                }
                if (this.dispenseztstate) //非吸取状态
                {
                    // Blocks until ContinueCmd, AbortCmd or FeedbackError sets the event. A
                    // negative ReturnResult returns at once, skipping all further replies.
                    this.myautoreset.WaitOne();
                    if (this.myautoreset.ReturnResult < 0) { return; }
                }
                List<List<string>> totalcmdlist = this.CreateBackStepCmds();
                // Batches are sent about 1 s apart, and the replies within one batch about 10 ms
                // apart; clearing IsRun stops between any two replies.
                while (this.IsRun && totalcmdlist.Count > 0)
                {
                    Thread.Sleep(1000);
                    var cmdlist = totalcmdlist.First();
                    totalcmdlist.RemoveAt(0);
                    while (this.IsRun && cmdlist.Count > 0)
                    {
                        lock (readqueue) this.ReadQueue.Enqueue(cmdlist.First());
                        cmdlist.RemoveAt(0);
                        Thread.Sleep(10);
                    }
                }
                if (this.IsRun)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SPC002004000000"));//灌装完成
                    Thread.Sleep(50);
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if (this.suckbackstate)
                    {
                        Thread.Sleep(500);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.HandSuckBack);//手动吸回
                    }
                    // Cleared before the 2 s SSS07 delay, so DriverRun accepts new buffered
                    // commands while the final positioning reply is still pending.
                    this.busystate = false;
                    if (this.checkcanpos)
                    {
                        Thread.Sleep(2000);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));//返回到位结束
                    }
                }
            }
            catch { }
            this.busystate = false;
        }
        /// <summary>
        /// 校色模式
        /// </summary>
        private void Calibrator()
        {
            // Sends the same TP batches and completion sequence as Dispense, but sends no
            // SSS06/SSS07 positioning replies and does not wait on the event.
            Thread.Sleep(100);
            try
            {
                List<List<string>> totalcmdlist = this.CreateBackStepCmds();
                while (this.IsRun && totalcmdlist.Count > 0)
                {
                    Thread.Sleep(1000);
                    var cmdlist = totalcmdlist.First();
                    totalcmdlist.RemoveAt(0);
                    while (this.IsRun && cmdlist.Count > 0)
                    {
                        lock (readqueue) this.ReadQueue.Enqueue(cmdlist.First());
                        cmdlist.RemoveAt(0);
                        Thread.Sleep(10);
                    }
                }
                if (this.IsRun)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SPC002004000000"));//灌装完成
                    Thread.Sleep(50);
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if (this.suckbackstate)
                    {
                        Thread.Sleep(500);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.HandSuckBack);//手动吸回
                    }
                }
            }
            catch { }
            this.busystate = false;
        }
        /// <summary>
        /// 清洗模式
        /// </summary>
        private void Purge()
        {
            // Like Dispense, but without the ContinueCmd wait, and busystate stays set until after
            // the SSS07 delay.
            Thread.Sleep(100);
            try
            {
                if (this.IsRun && this.checkcanpos)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));//返回指定到位指令
                }
                List<List<string>> totalcmdlist = this.CreateBackStepCmds();
                while (this.IsRun && totalcmdlist.Count > 0)
                {
                    Thread.Sleep(1000);
                    var cmdlist = totalcmdlist.First();
                    totalcmdlist.RemoveAt(0);
                    while (this.IsRun && cmdlist.Count > 0)
                    {
                        lock (readqueue) this.ReadQueue.Enqueue(cmdlist.First());
                        cmdlist.RemoveAt(0);
                        Thread.Sleep(10);
                    }
                }
                if (this.IsRun)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SPC002004000000"));//灌装完成
                    Thread.Sleep(50);
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if (this.suckbackstate)
                    {
                        Thread.Sleep(500);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.HandSuckBack);//手动吸回
                    }
                    if (this.checkcanpos)
                    {
                        Thread.Sleep(2000);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));//返回到位结束
                    }
                }
            }
            catch { }
            this.busystate = false;
        }
        /// <summary>
        /// 排气模式
        /// </summary>
        private void ExhaustAir()
        {
            Thread.Sleep(100);
            try
            {
                if (this.IsRun && this.checkcanpos)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));//返回指定到位指令
                }
                // Non-PK bodies are dequeued and dropped without a reply.
                while (this.IsRun && this.ExeQueue.Count > 0)
                {
                    Thread.Sleep(100);
                    string cmd;
                    lock (exequeue) cmd = this.ExeQueue.Dequeue();
                    if (cmd.StartsWith("PK"))
                    {
                        // Characters 4–5 give the repeat count; for example "PK0105" emits five
                        // SPK replies, 100 ms apart.
                        int count = int.Parse(cmd.Substring(4, 2));
                        while (this.IsRun && count > 0)
                        {
                            count--;
                            lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SPK"));
                            Thread.Sleep(100);
                        }
                    }
                }
                if (this.IsRun)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SPC002004000000"));//灌装完成
                    Thread.Sleep(50);
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if (this.checkcanpos)
                    {
                        Thread.Sleep(2000);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));//返回到位结束
                    }
                }
            }
            catch { }
            this.busystate = false;
        }
        /// <summary>
        /// 基础命令的处理
        /// </summary>
        private void BaseDisposal()
        {
            Thread.Sleep(100);
            try
            {
                // Handles queued bodies in FIFO order, about 100 ms apart, and then sends
                // TaskDone.
                while (this.IsRun && this.ExeQueue.Count > 0)
                {
                    string cmd;
                    lock (exequeue) cmd = this.ExeQueue.Dequeue();
                    if (cmd.StartsWith("RC"))
                    {
                        // Characters 2–3 are the parameter key; for example "RC60" replies "SRC60"
                        // followed by the stored value "0000". An unknown key produces no reply
                        // for that command.
                        string subcmd = cmd.Substring(2, 2);
                        if (this.scmparmdict.ContainsKey(subcmd))
                        {
                            string subresult = this.scmparmdict[subcmd];
                            lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + cmd + subresult));
                        }
                    }
                    else if (cmd.StartsWith("RP"))//上传配色参数
                    {
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SRP" + this.simultparam));
                    }
                    else if (cmd.StartsWith("XC"))
                    {
                        // For example "XC600003" stores "0003" under key "60" and echoes
                        // "SXC600003". The echo is sent whether or not the key exists.
                        string subcmd = cmd.Substring(2, 2);
                        string subparam = cmd.Substring(4, 4);
                        if (this.scmparmdict.ContainsKey(subcmd))
                        {
                            this.scmparmdict[subcmd] = subparam;
                        }
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + cmd));
                    }
                    else if (cmd.StartsWith("MN1"))
                    {
                        // Everything after "MN1" becomes the machine number that later MN0 queries
                        // return.
                        this.machinenumber = cmd.Substring(3);
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SMN"));
                    }
                    else
                    {
                        // Any other body is acknowledged by echoing it with an "S" prefix.
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + cmd));
                    }
                    Thread.Sleep(100);
                }
                if (this.IsRun)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                }
            }
            catch { }
            this.busystate = false;
        }
        /// <summary>
        /// 创建指定个数的回吸模式命令队列
        /// </summary>
        /// <returns></returns>
        private List<List<string>> CreateBackStepCmds()
        {
            // Pairs each GT body, whose characters 2–3 give a key, with the following DS body,
            // whose characters 4–10 give a step count. Only the first DS per key is kept, and a DS
            // with no preceding GT is ignored.
            List<List<string>> totalcmd = new List<List<string>>();
            Dictionary<string, List<string>> comboNoOPSStepDict = new Dictionary<string, List<string>>();
            string combono = "";
            while (this.ExeQueue.Count > 0)
            {
                string cmd;
                lock (exequeue) cmd = this.ExeQueue.Dequeue();
                if (cmd.StartsWith("GT"))
                {
                    combono = cmd.Substring(2, 2);
                }
                else if (cmd.StartsWith("DS"))
                {
                    if (!string.IsNullOrEmpty(combono) && !comboNoOPSStepDict.ContainsKey(combono))
                    {
                        int step = int.Parse(cmd.Substring(4, 7));
                        List<string> opslist = this.SpiltStep(step);
                        comboNoOPSStepDict.Add(combono, opslist);
                    }
                    combono = "";
                }
            }
            // With no GT/DS pair the dictionary is empty and Max throws; the caller's catch then
            // ends the run with no replies except resetting busystate. For example, keys "01" at
            // 45000 steps and "02" at 15000 steps give batch 0 "TP010020000" and "TP020015000",
            // batch 1 "TP010040000", and batch 2 "TP010045000".
            int maxopscount = comboNoOPSStepDict.Max(s => s.Value.Count);
            for (int i = 0; i < maxopscount; i++)
            {
                List<string> cmdlist = new List<string>();
                foreach (var key in comboNoOPSStepDict)
                {
                    // Keys with fewer segments drop out of later batches, so each batch holds only
                    // the keys that still have a position left.
                    if (key.Value.Count > i)
                    {
                        cmdlist.Add(CmdDefine.BuildVirtualCmd("TP" + key.Key + key.Value[i]));
                    }
                }
                totalcmd.Add(cmdlist);
            }
            return totalcmd;
        }
        /// <summary>
        /// 拆分步数步数
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        private List<string> SpiltStep(int step)
        {
            List<string> opslist = new List<string>();
            // Splits the total into cumulative positions of at most MAXSTEP each, as 7-digit
            // zero-padded strings. For example, 45000 gives 0020000, 0040000 and 0045000; 40000
            // gives two entries, and 0 gives an empty list.
            int count = step / DoubleSimultVirtualDriver.MAXSTEP;
            int leftstep = step % DoubleSimultVirtualDriver.MAXSTEP;
            int maxstep = 0;
            for (int i = 0; i < count; i++)
            {
                maxstep += DoubleSimultVirtualDriver.MAXSTEP;
                opslist.Add(maxstep.ToString("D7"));
            }
            if (leftstep > 0)
            {
                maxstep += leftstep;
                opslist.Add(maxstep.ToString("D7"));
            }
            return opslist;
        }
        #endregion
    }
}
