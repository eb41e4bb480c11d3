/*
 * Simulates a dispensing-machine controller over two string queues. DriverRun polls the write
 * queue every 10 ms and answers control and query commands at once. While the driver is not busy,
 * it stores job commands in a private execution queue. A HandBYE command starts a background
 * thread that runs the routine chosen by workmodel (Dispense, Calibrator, Purge, ExhaustAir or
 * BaseDisposal); the routine drains the execution queue and pushes simulated replies and TaskDone
 * into the read queue. The polling loop and the worker share the queues and flags such as
 * busystate, suckbackstate and checkcanpos, and they guard the queues by locking the queue objects
 * themselves.
 */
using System.Threading;

namespace SollaTra.ColorExpert.Driver.VirtualDispenserManage
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SollaTra.ColorExpert.Driver.Common;

    /// <summary>
    /// 混色机虚拟配色器类
    /// </summary>
    internal class MixedSimultVirtualDriver : IVirtualDriver
    {
        /// <summary>
        /// 最大步数
        /// </summary>
        private const int MAXSTEP = 30000;

        /// <summary>
        /// 基础处理工作模式
        /// </summary>
        private const int BASEMODEL = 4;
        /// <summary>
        /// Passed in by the constructor; DriverRun removes one framed command from it on each pass,
        /// and AbortCmd and FeedbackError empty it.
        /// </summary>
        private Queue<string> writequeue;                   //写控制器通道
        /// <summary>
        /// Every reply, step position, TaskDone and error code produced by the loop or a worker
        /// thread is enqueued here.
        /// </summary>
        private Queue<string> readqueue;                    //读控制器通道
        /// <summary>
        /// Created by the constructor; commands accepted while idle wait here until HandBYE starts
        /// a worker that drains them.
        /// </summary>
        private Queue<string> exequeue;                     //执行队列通道
        /// <summary>
        /// While true, commands other than the control commands, WP, VR and MN0 are answered with
        /// HandBusy instead of being queued; HandBYE sets it and the worker routines clear it when
        /// they finish.
        /// </summary>
        private bool busystate;                             //忙状态

        /// <summary>
        /// Set by an MR command; the next HandBYE then discards the queued commands, clears this
        /// flag and the busy flag, and starts no worker.
        /// </summary>
        private bool agitationstate;                        //搅拌状态
        /// <summary>
        /// Set by HX and at the start of Dispense, Calibrator and Purge, and cleared by HandSYN;
        /// when it is still true after TaskDone, those routines also send HandSuckBack.
        /// </summary>
        private bool suckbackstate;                        //吸回状态
        /// <summary>
        /// Set by HandSYN and cleared by ContinueCmd; while it is true, Dispense blocks on
        /// myautoreset before sending step positions.
        /// </summary>
        private bool dispenseztstate;                     //配色中止状态
        /// <summary>
        /// When true, Dispense, Purge and ExhaustAir send SSS06 before their work and SSS07 two
        /// seconds after TaskDone; PB03 clears it and HandSYN restores it.
        /// </summary>
        private bool checkcanpos = true;
        /// <summary>
        /// Read by ExecutCmds to pick the routine; WM sets it, PK forces ExhaustAir, and HandSYN
        /// resets it to BASEMODEL.
        /// </summary>
        private int workmodel = BASEMODEL;
        /// <summary>
        /// Returned by MN0 queries and replaced by the text after MN1 in BaseDisposal.
        /// </summary>
        private string machinenumber;                       //机器编号
        /// <summary>
        /// Keeps DriverRun looping; worker routines test it between steps, so clearing it stops
        /// further replies and skips TaskDone.
        /// </summary>
        public bool IsRun { get; set; }

        /// <summary>
        /// 当前线程
        /// </summary>
        private Thread execmdthread = null;

        /// <summary>
        /// 跨线程停等机构
        /// </summary>
        private MyAutoResetEvent myautoreset;

        /// <summary>
        /// 单色阀同出参数
        /// </summary>
        private string simultparam;

        /// <summary>
        /// SCM参数字典
        /// </summary>
        private Dictionary<string, string> scmparmdict;

        /// <summary>
        /// 读取线程通信队列属性
        /// </summary>
        private Queue<string> WriteQueue
        {
            // The lock covers only reading the field, so code that needs several queue operations
            // to be atomic locks the field itself, as DriverRun and FeedbackError do.
            get
            {
                lock (this.writequeue)
                {
                    return this.writequeue;
                }
            }
        }

        /// <summary>
        /// 写入线程通信队列属性
        /// </summary>
        private Queue<string> ReadQueue
        {
            get
            {
                lock (this.readqueue)
                {
                    return this.readqueue;
                }
            }
        }

        /// <summary>
        /// 执行队列
        /// </summary>
        private Queue<string> ExeQueue
        {
            get
            {
                lock (this.exequeue)
                {
                    return exequeue;
                }
            }
        }

        /// <summary>
        /// Both queues are taken as given and are used as lock objects, so neither may be null;
        /// IsRun starts false, so DriverRun does nothing until a caller sets it.
        /// </summary>
        public MixedSimultVirtualDriver(Queue<string> writequeue, Queue<string> readqueue)
        {
            this.writequeue = writequeue;
            this.readqueue = readqueue;
            this.exequeue = new Queue<string>();
            this.myautoreset = new MyAutoResetEvent();
            this.busystate = false;
            this.checkcanpos = true;
            this.suckbackstate = false;
            this.workmodel = BASEMODEL;
            this.IsRun = false;
            // Fills the machine number, the SCM value table and the default RP reply before any
            // command can read them.
            this.InitSCMParams();
        }

        /// <summary>
        /// 线程运行
        /// </summary>
        public void DriverRun()
        {
            while (this.IsRun)
            {
                try
                {
                    // Holds all three queue locks in the fixed order write, read, execution for
                    // the whole command, so a worker thread that locks the read or execution queue
                    // waits until this command is handled; the continue statements below leave the
                    // locks and skip the 10 ms sleep.
                    lock (writequeue) lock (readqueue) lock (exequeue)
                    if (this.WriteQueue.Count > 0)
                    {
                        // Only one command is handled per pass, so each reply is enqueued before
                        // the next command is read.
                        string cmd = this.WriteQueue.Dequeue();               //提取队首指令

                        // Resets the flags to their defaults and kills any running worker; setting
                        // dispenseztstate makes the next Dispense wait for ContinueCmd.
                        if (cmd == CmdDefine.HandSYN)
                        {
                            this.checkcanpos = true;                     //检查位置的标识置为true
                            this.suckbackstate = false;                //吸回动作状态为false
                            this.dispenseztstate = true;
                            this.workmodel = BASEMODEL;
                            //任务停止
                            if (this.execmdthread != null)
                            {
                                // The worker is aborted while this thread holds all queue locks,
                                // so the worker cannot be in the middle of a queue operation when
                                // it is stopped.
                                this.execmdthread.Abort();
                                this.execmdthread = null;
                            }

                            this.ReadQueue.Enqueue(CmdDefine.HandACK);
                            this.busystate = false;
                        }
                        else if (cmd == CmdDefine.AbortCmd)          //强行中止指令
                        {
                            // Drops every pending job and every unread host command; the
                            // Terminated signal releases a worker blocked in Dispense's WaitOne.
                            this.ExeQueue.Clear();
                            this.WriteQueue.Clear();                         //清空队列
                            this.myautoreset.Set(WorkState.Terminated);

                            //任务停止
                            if (this.execmdthread != null)
                            {
                                this.execmdthread.Abort();
                                this.execmdthread = null;
                            }

                            this.ReadQueue.Enqueue(CmdDefine.HandACK);
                            this.busystate = false;
                        }
                        else if (cmd == CmdDefine.ContinueCmd)
                        {
                            // Clears the wait flag first so that later Dispense runs do not block,
                            // then releases a worker already waiting.
                            this.dispenseztstate = false;
                            this.myautoreset.Set(WorkState.Continue);
                            this.ReadQueue.Enqueue(CmdDefine.HandACK);
                        }
                        else if (cmd == CmdDefine.HandIfOnline)       //确认在线
                        {
                            this.ReadQueue.Enqueue(CmdDefine.HandIsOnline);
                        }
                        else if (cmd == CmdDefine.HandBYE)               //下线
                        {
                            // Marks the driver busy before the ACK, so commands that arrive while
                            // the worker runs get HandBusy.
                            this.busystate = true;

                            this.ReadQueue.Enqueue(CmdDefine.HandACK);
                            // An MR job only has to be acknowledged, so the queue is discarded and
                            // the driver returns to idle without a worker.
                            if (agitationstate)
                            {
                                this.ExeQueue.Clear();
                                agitationstate = false;
                                this.busystate = false;

                                continue;
                            }

                            //执行指令
                            execmdthread = new Thread(this.ExecutCmds);
                            execmdthread.IsBackground = true;
                            execmdthread.Start();
                        }
                        else
                        {
                            // Removes the first character and the last three characters of the
                            // frame; a command shorter than four characters throws here, and the
                            // catch below drops it without a reply.
                            string dosomething = cmd.Substring(1, cmd.Length - 4);
                            if (dosomething.StartsWith("WP"))
                            {
                                this.busystate = true;
                                // Keeps the text between the first three characters and the last
                                // three as the new RP reply body; the ACK and TaskDone follow at
                                // once, with no worker thread.
                                this.simultparam = cmd.Substring(3, cmd.Length - 6);
                                this.ReadQueue.Enqueue(CmdDefine.HandACK);
                                this.ReadQueue.Enqueue(CmdDefine.TaskDone);
                                this.busystate = false;
                                continue;
                            }
                            else if (dosomething.StartsWith("VR"))
                            {
                                // VR and MN0 are answered even while busy, because they are
                                // checked before busystate.
                                this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SVRSANAT00M030000"));
                                continue;
                            }
                            else if (dosomething.StartsWith("MN0"))
                            {
                                this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SMN" + this.machinenumber));
                                continue;
                            }
                            else if(!this.busystate)
                            {
                                if (dosomething == "PB03")                           //单瓶不必做检测
                                {
                                    this.checkcanpos = false;
                                }
                                else if (dosomething.StartsWith("MR"))
                                {
                                    this.agitationstate = true;
                                }
                                else if (dosomething.StartsWith("HX"))
                                {
                                    this.suckbackstate = true;
                                }
                                else if (dosomething.StartsWith("WM"))
                                {
                                    // Reads the two characters after WM as a number, so WM03
                                    // selects mode 3; non-digit text throws and is dropped by the
                                    // catch.
                                    this.workmodel = int.Parse(dosomething.Substring(2, 2));
                                }
                                else
                                {
                                    // A PK command both forces the exhaust-air routine and is
                                    // queued, because ExhaustAir reads its pump count from the
                                    // queued text.
                                    if(dosomething.StartsWith("PK"))
                                    {
                                        this.workmodel = (int)VirtualWorkerModel.ExhaustAir;
                                    }
                                    this.ExeQueue.Enqueue(dosomething);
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

                // Runs only when no continue was taken, which limits the loop to roughly one
                // command per 10 ms.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Simulates a controller fault: the pending work is dropped, the worker is stopped, and
        /// the host receives the given code wrapped by BuildVirtualCmd in place of TaskDone.
        /// </summary>
        public void FeedbackError(string errorcode)
        {
            // Uses the same lock order as DriverRun, so the two cannot each hold a lock the other
            // needs.
            lock (writequeue) lock (readqueue) lock (exequeue)
            try
            {
                this.ExeQueue.Clear();
                this.WriteQueue.Clear();                         //清空队列
                this.myautoreset.Set(WorkState.Terminated);

                //任务停止
                if (this.execmdthread != null)
                {
                    this.execmdthread.Abort();
                    this.execmdthread = null;
                }

                this.busystate = false;
                this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd(errorcode));
            }
            catch { }
        }

        /// <summary>
        /// 初始化SCM状态字典
        /// </summary>
        private void InitSCMParams()
        {
            this.machinenumber = "180619AHM10001";
            //SCM参数字典
            this.scmparmdict = new Dictionary<string, string>();            //命令终点回传值集合              
            // These two codes are the only ones that RC answers and XC overwrites; RC or XC with
            // any other code changes nothing.
            this.scmparmdict.Add("60", "0000");                             //滑块原点回传值                  
            this.scmparmdict.Add("61", "0000");                             //喷头当前位移回传值 
            // The default body of the RP reply until a WP command replaces it.
            this.simultparam = "039" + "160000" + "FFFF" + "1" + "004106" + "048340" + "050110" + "600000" + "FFFF";
        }

        /// <summary>
        /// 执行指令
        /// </summary>
        private void ExecutCmds()
        {
            // A mode value that matches none of the four listed cases falls to BaseDisposal.
            switch (this.workmodel)
            {
                case (int)VirtualWorkerModel.Dispense:
                    this.Dispense();
                    break;
                case (int)VirtualWorkerModel.Calibrator:
                    this.Calibrator();
                    break;
                case (int)VirtualWorkerModel.Purge:
                    this.Purge();
                    break;
                case (int)VirtualWorkerModel.ExhaustAir:
                    this.ExhaustAir();
                    break;
                default:
                    this.BaseDisposal();
                    break;
            }
        }

        /// <summary>
        /// 配色指令
        /// </summary>
        private void Dispense()
        {
            // The short delay lets DriverRun finish enqueuing the HandBYE ACK before the first
            // reply of the run.
            Thread.Sleep(100);
            this.suckbackstate = true;
            try
            {
                if (IsRun && this.checkcanpos)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));
                }
                // After a HandSYN, the run waits here until ContinueCmd, AbortCmd or FeedbackError
                // signals; a negative ReturnResult ends the task without TaskDone.
                if (this.dispenseztstate)
                {
                    this.myautoreset.WaitOne();

                    if (this.myautoreset.ReturnResult < 0)
                    {
                        return;
                    }
                }


                // Drains the execution queue into rounds of TP position replies, one round per
                // 30000-step slice.
                var backstepcmds = this.CreateBackStepCmds();
                while (IsRun && backstepcmds.Count > 0)
                {
                    // Rounds are sent one second apart, and the replies within a round 10 ms
                    // apart, so every valve advances by one slice per round.
                    Thread.Sleep(1000);
                    var backstepcmd = backstepcmds.First();
                    backstepcmds.RemoveAt(0);
                    while (IsRun && backstepcmd.Count > 0)
                    {
                        lock (readqueue) this.ReadQueue.Enqueue(backstepcmd.First());
                        backstepcmd.RemoveAt(0);
                        Thread.Sleep(10);
                    }
                }

                if (IsRun)
                {
                    // Because suckbackstate is set at the start, the suck-back reply follows
                    // TaskDone unless HandSYN or HX changed it meanwhile.
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if(suckbackstate)
                    {
                        Thread.Sleep(500);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.HandSuckBack);
                    }
                    // Busy is cleared before the two-second SSS07 delay, so new commands are
                    // accepted while that reply is still pending.
                    this.busystate = false;

                    if (this.checkcanpos)
                    {
                        Thread.Sleep(2000);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));
                    }
                }
            }
            catch
            {

            }

            this.busystate = false;
        }

        /// <summary>
        /// 校正器特殊使用指令
        /// </summary>
        private void Calibrator()
        {
            // Replays step positions like Dispense, but sends no SSS06 or SSS07 and never waits
            // for ContinueCmd.
            Thread.Sleep(100);
            this.suckbackstate = true;
            try
            {
                var backstepcmds = this.CreateBackStepCmds();
                while (IsRun && backstepcmds.Count > 0)
                {
                    Thread.Sleep(1000);
                    var backstepcmd = backstepcmds.First();
                    backstepcmds.RemoveAt(0);
                    while (IsRun && backstepcmd.Count > 0)
                    {
                        lock (readqueue) this.ReadQueue.Enqueue(backstepcmd.First());
                        backstepcmd.RemoveAt(0);
                        Thread.Sleep(10);
                    }
                }

                if (IsRun)
                {
                    Thread.Sleep(50);
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if (suckbackstate)
                    {
                        Thread.Sleep(500);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.HandSuckBack);
                    }
                }
            }
            catch
            {

            }

            this.busystate = false;
        }

        /// <summary>
        /// 冲洗指令
        /// </summary>
        private void Purge()
        {
            // Follows Dispense except for the ContinueCmd wait; busystate stays set until SSS07
            // has been sent.
            Thread.Sleep(100);
            this.suckbackstate = true;
            try
            {

                if (IsRun && this.checkcanpos)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));
                }

                var backstepcmds = this.CreateBackStepCmds();
                while (IsRun && backstepcmds.Count > 0)
                {
                    Thread.Sleep(1000);
                    var backstepcmd = backstepcmds.First();
                    backstepcmds.RemoveAt(0);
                    while (IsRun && backstepcmd.Count > 0)
                    {
                        lock (readqueue) this.ReadQueue.Enqueue(backstepcmd.First());
                        backstepcmd.RemoveAt(0);
                        Thread.Sleep(10);
                    }
                }

                if (IsRun)
                {
                    Thread.Sleep(50);
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if (suckbackstate)
                    {
                        Thread.Sleep(500);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.HandSuckBack);
                    }

                    if (this.checkcanpos)
                    {
                        Thread.Sleep(2000);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));
                    }
                }
            }
            catch
            {
            }

            this.busystate = false;
        }

        /// <summary>
        /// 排气指令
        /// </summary>
        private void ExhaustAir()
        {
            Thread.Sleep(100);
            try
            {
                if (IsRun && this.checkcanpos)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));
                }

                // Reads the commands one at a time every 100 ms; queued commands other than PK are
                // removed without a reply.
                while (IsRun && this.ExeQueue.Count > 0)
                {
                    Thread.Sleep(100);
                    string cmd;
                    lock (exequeue) cmd = this.ExeQueue.Dequeue();
                    if (cmd.StartsWith("PK"))
                    {
                        // Two characters starting at index four give the pump count, so a value of
                        // 05 yields five SPK replies 100 ms apart; a count of zero sends none.
                        int pumpnumber = int.Parse(cmd.Substring(4, 2));
                        while(IsRun && pumpnumber>0)
                        {
                            pumpnumber--;
                            lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SPK"));
                            Thread.Sleep(100);
                        }
                    }
                }

                if (IsRun)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if (this.checkcanpos)
                    {
                        Thread.Sleep(2000);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));
                    }
                }
            }
            catch
            {
            }

            this.busystate = false;
        }

        /// <summary>
        /// 基础处理
        /// </summary>
        private void BaseDisposal()
        {
            // Echo mode: each queued command gets one reply 100 ms apart, followed by a single
            // TaskDone.
            Thread.Sleep(100);
            try
            {
                while(IsRun && ExeQueue.Count>0)
                {
                    string cmd;
                    lock (exequeue) cmd = this.ExeQueue.Dequeue();
                    if (cmd.StartsWith("RC"))
                    {
                        // For RC60, with the value for 60 set to 1234, the reply body is
                        // SRC601234; an unknown code gets no reply.
                        string code = cmd.Substring(2, 2);
                        if(this.scmparmdict.ContainsKey(code))
                        {
                            string parm = this.scmparmdict[code];
                            lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S"+cmd+parm));
                        }

                    }
                    else if (cmd.StartsWith("RP"))
                    {
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SRP"+simultparam));
                    }
                    else if (cmd.StartsWith("XC"))
                    {
                        // XC601234 stores 1234 under code 60 and echoes SXC601234; an unknown code
                        // is echoed but not stored.
                        string code = cmd.Substring(2, 2);
                        string parm = cmd.Substring(4, 4);
                        if (scmparmdict.ContainsKey(code))
                        {
                            scmparmdict[code] = parm;
                        }
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + cmd));
                    }
                    else if (cmd.StartsWith("MN1"))
                    {
                        // Everything after MN1 becomes the machine number that MN0 returns later.
                        this.machinenumber = cmd.Substring(3);
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SMN"));
                    }
                    else
                    {
                        // Any other command, including a PB or HX queued while the mode is not the
                        // base mode, is echoed with an S prefix.
                        lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + cmd));
                    }
                    Thread.Sleep(100);
                }

                // TaskDone is skipped when IsRun was cleared mid-run, and the catch also skips it
                // when a malformed command throws.
                if(IsRun)
                {
                    lock (readqueue) this.ReadQueue.Enqueue(CmdDefine.TaskDone);
                }

            }
            catch
            {

            }
            this.busystate = false;
        }

        /// <summary>
        /// 创建回退 指令
        /// </summary>
        /// <returns></returns>
        private List<List<string>> CreateBackStepCmds()
        {
            //阀出伺服电机指向集合
            List<List<string>> backsteps = new List<List<string>>();

            //阀泻滴量字典
            Dictionary<string, List<string>> valuesteps = new Dictionary<string, List<string>>();

            //执行队列非空时
            string valuecode = "";
            // Empties the execution queue completely; commands other than GT and DS are discarded.
            while (this.ExeQueue.Count > 0)
            {
                string cmd;
                lock (exequeue) cmd = this.ExeQueue.Dequeue();
                //GT指令
                if (cmd.StartsWith("GT"))
                {
                    // GT05, with four characters, selects valve 05; GT105 selects 105, and any
                    // characters after the fifth are ignored.
                    valuecode = cmd.Length <= 4 ? cmd.Substring(2, 2) : cmd.Substring(2, 3);
                }
                //DS指令
                else if (cmd.StartsWith("DS"))
                {
                    // A DS counts only directly after a GT; a later DS for a valve already seen is
                    // ignored, and every DS clears the pending valve.
                    if (!string.IsNullOrEmpty(valuecode) && !valuesteps.ContainsKey(valuecode))
                    {
                        // Seven digits starting at index four give the total steps, for example
                        // 0070000 for 70000.
                        int backstep = int.Parse(cmd.Substring(4, 7));
                        var steps = this.SpiltStep(backstep);
                        valuesteps.Add(valuecode, steps);
                    }

                    valuecode = "";
                }
            }

            // With no GT/DS pair, the dictionary is empty, Max throws InvalidOperationException,
            // and the caller's catch ends the run without TaskDone.
            int maxnumber = valuesteps.Max(s => s.Value.Count);
            // Groups the slices by index: a valve with 70000 steps and one with 20000 give round 0
            // as TP…0030000 and TP…0020000, round 1 as TP…0060000 and round 2 as TP…0070000.
            for (int index = 0; index < maxnumber; index++)
            {
                List<string> commands = new List<string>();
                foreach (var single in valuesteps)
                {
                    if (single.Value.Count > index)
                    {
                        commands.Add(CmdDefine.BuildVirtualCmd("TP" + single.Key + single.Value[index]));
                    }
                }
                backsteps.Add(commands);
            }

            return backsteps;
        }

        /// <summary>
        /// 分割步数
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        private List<string> SpiltStep(int step)
        {
            List<string> steps = new List<string>();

            // Returns running totals rather than slice sizes: 65000 gives 0030000, 0060000 and
            // 0065000, and 60000 gives only two entries; zero or a negative step gives an empty
            // list.
            var number = step / MAXSTEP;
            var remainder = step % MAXSTEP;

            int sumstep = 0;

            for (int index = 0; index < number; index++)
            {
                sumstep += MAXSTEP;
                // D7 pads the total to seven digits, which matches the seven-digit field read from
                // DS.
                steps.Add(sumstep.ToString("D7"));
            }
            if (remainder > 0)
            {
                sumstep += remainder;
                steps.Add(sumstep.ToString("D7"));
            }

            return steps;
        }
    }
}
