/*
 * Simulates, in memory, the dispenser controller for the model the class comment names. DriverRun
 * polls the shared write queue and answers handshake and query commands at once. While the driver
 * is idle, it acknowledges ordinary commands and stores them in a private execution queue. A
 * HandBYE starts a worker thread, and the routine that worker runs is chosen by the work mode set
 * earlier through WM, PK or the default. That routine drains the execution queue and puts timed
 * replies on the shared read queue. busystate, workmodel, checkcanpos and the pause flag are
 * shared between the polling loop and the worker; HandSYN, AbortCmd and FeedbackError reset them
 * and abort the worker.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.IO.Ports;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.Common;
using System.Management;

namespace SollaTra.ColorExpert.Driver.VirtualDispenserManage
{
    //双车位旋转阀
    internal class DiffSequenceVirtualDriver : IVirtualDriver
    {
        #region 常量

        /// <summary>
        /// Largest cumulative step increase carried by one TP reply; SpiltStep cuts a DS step count
        /// into pieces no bigger than this.
        /// </summary>
        private const int MAXSTEP = 20000; //单次让SCM执行Z轴正反转的最大步数           

        #endregion

        #region 变量

        /// <summary>
        /// Supplied by the constructor and shared with the owning dispenser, which enqueues host
        /// commands here and reads replies from readqueue.
        /// </summary>
        private Queue<string> writequeue; //发送列队
        private Queue<string> readqueue; //接收列队
        /// <summary>
        /// Holds acknowledged commands, stripped of framing, until a worker drains them; cleared by
        /// abort, by error and by a HandBYE that follows MR.
        /// </summary>
        private Queue<string> exequeue; //指令执行列队
        /// <summary>
        /// True from HandBYE until the worker finishes; while set, commands other than VR and MN0
        /// queries get HandBusy instead of being queued.
        /// </summary>
        private bool busystate; //驱动状态
        /// <summary>
        /// Set by an MR command; the next HandBYE then discards the queued commands and starts no
        /// worker.
        /// </summary>
        private bool agitationstate; //驱动摇匀标记
        /// <summary>
        /// Set by HandSYN and cleared by ContinueCmd; while it is set, Dispense waits on
        /// myautoreset before sending any TP reply.
        /// </summary>
        private bool dispenseztstate;//加样暂停标记
        /// <summary>
        /// Reported by MN0 and replaced by MN1.
        /// </summary>
        private string machinenumber;//存储串口机身号
        /// <summary>
        /// Appended to RD replies and replaced by WD.
        /// </summary>
        private string sequenceparams; //存储增强型参数
        private Thread execmdthread; //指令执行线程
        /// <summary>
        /// A Dispense worker waits here until ContinueCmd signals Continue or abort/error signals
        /// Terminated; ReturnResult tells which one came.
        /// </summary>
        private MyAutoResetEvent myautoreset; //一个定制的信号类        
        /// <summary>
        /// Keys are two-character parameter ids; RC reads a value and XC overwrites it only if the
        /// key exists, so the key set stays as InitSCMParams built it.
        /// </summary>
        private Dictionary<string, string> scmparmdict;//存储参数设置指令的参数
        #endregion

        #region 公开属性

        /// <summary>
        /// DriverRun and every worker loop run only while this is true; clearing it stops DriverRun
        /// and makes a worker skip its remaining replies and TaskDone.
        /// </summary>
        public bool IsRun { get; set; }

        #endregion

        #region 保护属性

        /// <summary>
        /// These getters lock only while returning the reference; code that needs a queue unchanged
        /// across several steps locks the field itself, as DriverRun does.
        /// </summary>
        private Queue<string> WriteQueue
        {
            get { lock (writequeue) { return writequeue; } }
        }

        private Queue<string> ReadQueue
        {
            get { lock (readqueue) { return readqueue; } }
        }

        private Queue<string> ExeQueue
        {
            get { lock (exequeue) { return exequeue; } }
        }

        #endregion

        #region 内部属性
        /// <summary>
        /// The field starts true, but the constructor sets it false, so checks stay off until
        /// HandSYN turns them on; PB03 turns them off again.
        /// </summary>
        private bool checkcanpos = true;//是否核查耗材位是否有耗材
        /// <summary>
        /// Selects the routine ExecutCmds runs; WM can set any two-digit number, and values not
        /// matched there fall to BaseDisposal.
        /// </summary>
        private int workmodel = (int)WorkModel.BaseCommand;//设备工作模式，用于控制指令的执行类别

        #endregion

        #region 构造函数

        public DiffSequenceVirtualDriver(Queue<string> writequeue, Queue<string> readqueue)
        {
            this.writequeue = writequeue;
            this.readqueue = readqueue;
            exequeue = new Queue<string>();
            myautoreset = new MyAutoResetEvent();
            busystate = false;
            checkcanpos = false;
            IsRun = false;
            // Loads the defaults that RC, RD and MN0 report before any XC, WD or MN1 changes them.
            InitSCMParams();
        }

        #endregion

        #region 公开函数

        /// <summary>
        /// Runs on the thread VirtualDispenser starts in Open and handles at most one command per
        /// 10 ms pass until IsRun is cleared.
        /// </summary>
        public void DriverRun()
        {
            while (IsRun)
            {
                try
                {
                    // All three queues are held while one command is handled, so neither a worker
                    // nor FeedbackError changes them midway; FeedbackError takes them in the same
                    // order.
                    lock (writequeue) lock (readqueue) lock (exequeue)
                    if (WriteQueue.Count > 0)
                    {
                        string cmd = WriteQueue.Dequeue();
                        //先判断是否系统命令
                        if (cmd == CmdDefine.HandSYN)
                        {
                            checkcanpos = true;//检查耗材位是否有数据
                            dispenseztstate = true;//设置加样暂停
                            workmodel = (int)WorkModel.BaseCommand;//默认模式为基本指令处理
                            // A running worker is aborted so none of its remaining replies land
                            // after this HandACK.
                            if (execmdthread != null)
                            {
                                execmdthread.Abort();
                                execmdthread = null;
                            }
                            ReadQueue.Enqueue(CmdDefine.HandACK);
                            busystate = false;
                        }
                        else if (cmd == CmdDefine.AbortCmd)
                        {
                            // Drops every queued and pending command and signals Terminated, so a
                            // worker waiting in Dispense returns without replying.
                            ExeQueue.Clear();
                            WriteQueue.Clear();
                            myautoreset.Set(WorkState.Terminated);
                            if (execmdthread != null)
                            {
                                execmdthread.Abort();
                                execmdthread = null;
                            }
                            ReadQueue.Enqueue(CmdDefine.HandACK);
                            busystate = false;
                        }
                        else if (cmd == CmdDefine.ContinueCmd)
                        {
                            // Releases a Dispense worker held by the pause that HandSYN set.
                            dispenseztstate = false;
                            myautoreset.Set(WorkState.Continue);
                            ReadQueue.Enqueue(CmdDefine.HandACK);
                        }
                        else if (cmd == CmdDefine.HandIfOnline)
                        {
                            // Online queries are answered even while busy.
                            ReadQueue.Enqueue(CmdDefine.HandIsOnline);
                        }
                        else if (cmd == CmdDefine.HandBYE)
                        {
                            // Busy is set before the worker starts, so commands arriving after
                            // this HandBYE get HandBusy until the worker clears the flag.
                            busystate = true;
                            ReadQueue.Enqueue(CmdDefine.HandACK);
                            if (agitationstate)
                            {
                                // After MR, the batch is discarded and the driver returns to idle
                                // without running anything; continue also skips the 10 ms sleep.
                                ExeQueue.Clear();
                                agitationstate = false;
                                busystate = false;
                                continue;
                            }
                            // Each HandBYE starts a new worker, and the reference is kept so
                            // HandSYN, abort and error can abort it.
                            execmdthread = new Thread(ExecutCmds);
                            execmdthread.IsBackground = true;
                            execmdthread.Start();
                        }
                        else
                        {
                            // Drops the first character and the last three; for example, a
                            // 10-character frame keeps characters 1 to 6. A frame shorter than
                            // four characters throws, which the catch below swallows, so it gets
                            // no reply.
                            string truecmd = cmd.Substring(1, cmd.Length - 4);
                            // VR and MN0 queries are answered immediately, even while busy, and
                            // never reach the execution queue.
                            if (truecmd.StartsWith("VR"))
                            {
                                ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SVRSANAZ00M030000"));
                                continue;
                            }
                            else if (truecmd.StartsWith("MN0"))
                            {
                                ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SMN" + machinenumber));
                                continue;
                            }
                            if (!busystate)
                            {
                                // PB03, MR and WM only change state and are not queued; every
                                // command accepted while idle gets HandACK.
                                if (truecmd == "PB03")
                                {
                                    checkcanpos = false;
                                }
                                else if (truecmd.StartsWith("MR"))
                                {
                                    agitationstate = true;
                                }                                
                                else if (truecmd.StartsWith("WM"))
                                {
                                    // The two characters after WM are parsed as a decimal mode, so
                                    // WM03 sets mode 3; non-digits throw, and the command is
                                    // dropped without a reply.
                                    workmodel = int.Parse(truecmd.Substring(2, 2));
                                }
                                else
                                {
                                    if (truecmd.StartsWith("PK"))
                                    {
                                        // PK also selects the exhaust routine for the next
                                        // HandBYE, and it is queued so ExhaustAir can read its
                                        // count.
                                        workmodel = (int)WorkModel.PipeClean;
                                    }
                                    ExeQueue.Enqueue(truecmd);
                                }
                                ReadQueue.Enqueue(CmdDefine.HandACK);
                            }
                            else
                            {
                                // While a worker runs, ordinary commands are refused, not queued.
                                ReadQueue.Enqueue(CmdDefine.HandBusy);
                            }
                        }
                    }
                }
                catch { }
                // The pause runs after every pass, including passes that found nothing or threw.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Called by VirtualDispenser's error monitor with the text of the error file; it ends any
        /// task as AbortCmd does but replies with that code instead of HandACK.
        /// </summary>
        public void FeedbackError(string errorcode)
        {
            // Same lock order as DriverRun, so this never runs in the middle of a command being
            // handled there.
            lock (writequeue) lock (readqueue) lock (exequeue)
            try
            {
                ExeQueue.Clear();
                WriteQueue.Clear();
                myautoreset.Set(WorkState.Terminated);
                if (execmdthread != null)
                {
                    execmdthread.Abort();
                    execmdthread = null;
                }
                busystate = false;
                ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd(errorcode));
            }
            catch { }
        }

        #endregion

        #region 私有函数
        /// <summary>
        /// 初始化指定SCM参数
        /// </summary>
        private void InitSCMParams()
        {
            // These values live only in memory and return to these defaults with each new
            // instance.
            machinenumber = "180619A5000001";
            sequenceparams = "02044444444444444444444444444444444";//增强型
            // Only the ids added here can be read by RC or changed by XC.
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
            scmparmdict.Add("28", "0010");
            scmparmdict.Add("2D", "FFFF");
            scmparmdict.Add("2E", "FFFF");
            scmparmdict.Add("35", "0001");
            scmparmdict.Add("38", "0000");
            scmparmdict.Add("3A", "0008");
            scmparmdict.Add("3B", "0008");
            scmparmdict.Add("3E", "0000");            
        }

        /// <summary>
        /// 派发命令去执行
        /// </summary>
        private void ExecutCmds()
        {
            // The mode is read once when the worker starts and stays set afterwards, so later
            // batches use the same routine until WM, PK or HandSYN changes it.
            switch (workmodel)
            {
                case (int)WorkModel.Dispense://加样
                    Dispense();
                    break;                
                case (int)WorkModel.Calibrator://校定
                    Calibrator();
                    break;
                case (int)WorkModel.Purge://冲洗
                    Purge();
                    break;
                case (int)WorkModel.PipeClean://排气
                    ExhaustAir();
                    break;
                default:
                    BaseDisposal();
                    break;
            }
        }

        /// <summary>
        /// 加样方式
        /// </summary>
        private void Dispense()
        {
            Thread.Sleep(100);
            try
            {
                // The SSS06 and SSS07 replies around the task are sent only while position checks
                // are on.
                if (IsRun && checkcanpos)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));
                }
                // The wait happens only if HandSYN set the pause and no ContinueCmd has come
                // since. On Terminated the method returns with no TaskDone, and busystate was
                // already cleared by the abort or error that signalled it.
                if (dispenseztstate)
                {                    
                    myautoreset.WaitOne();
                    if (myautoreset.ReturnResult == WorkState.Terminated)
                    {
                        return;
                    }
                }
                //执行指令
                List<string> cmdlist = CreateBackStepCmds();
                // One TP reply per second; clearing IsRun ends the loop and suppresses TaskDone.
                while (IsRun && cmdlist.Count > 0)
                {
                    Thread.Sleep(1000);
                    string curcmd = cmdlist.First();
                    lock (readqueue) ReadQueue.Enqueue(curcmd);
                    cmdlist.RemoveAt(0);
                }
                if (IsRun)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                    // Busy is cleared right after TaskDone, so new commands are accepted during
                    // the 2-second wait before SSS07.
                    busystate = false;
                    if (checkcanpos)
                    {
                        Thread.Sleep(2000);
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));
                    }
                }
            }
            catch { }
            // Also reached after an exception, so a failed task does not leave the driver busy.
            busystate = false;
        }
        /// <summary>
        /// 校定方式
        /// </summary>
        private void Calibrator()
        {
            // Same reply sequence as Dispense, but without the position replies or the pause.
            Thread.Sleep(100);
            try
            {
                //执行指令
                List<string> cmdlist = CreateBackStepCmds();
                while (IsRun && cmdlist.Count > 0)
                {
                    Thread.Sleep(1000);
                    string curcmd = cmdlist.First();
                    lock (readqueue) ReadQueue.Enqueue(curcmd);
                    cmdlist.RemoveAt(0);
                }
                if (IsRun)
                {
                    Thread.Sleep(50);
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                }
            }
            catch { }
            busystate = false;
        }
        /// <summary>
        /// 冲洗方式
        /// </summary>
        private void Purge()
        {
            Thread.Sleep(100);
            try
            {
                // Like Dispense without the pause, except busystate stays set through the SSS07
                // delay.
                if (IsRun && checkcanpos)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));
                }
                //执行指令
                List<string> cmdlist = CreateBackStepCmds();
                while (IsRun && cmdlist.Count > 0)
                {
                    Thread.Sleep(1000);
                    string curcmd = cmdlist.First();
                    lock (readqueue) ReadQueue.Enqueue(curcmd);
                    cmdlist.RemoveAt(0);
                }
                if (IsRun)
                {
                    Thread.Sleep(50);
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if (checkcanpos)
                    {
                        Thread.Sleep(2000);
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));
                    }
                }
            }
            catch { }
            busystate = false;
        }
        /// <summary>
        /// 空气排放方式
        /// </summary>
        private void ExhaustAir()
        {
            Thread.Sleep(100);
            try
            {
                if (IsRun && checkcanpos)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));
                }
                // Queued commands other than PK are dequeued and ignored.
                while (IsRun && ExeQueue.Count > 0)
                {
                    Thread.Sleep(100);
                    //执行指令
                    string curcmd;
                    lock (exequeue) curcmd = ExeQueue.Dequeue();
                    if (curcmd.StartsWith("PK"))
                    {
                        // The two characters at positions 4 and 5 give the repeat count; for
                        // example, 03 yields three SPK replies 100 ms apart.
                        int pipecleancount = int.Parse(curcmd.Substring(4, 2));
                        while (IsRun && pipecleancount > 0)
                        {
                            pipecleancount--;
                            lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SPK"));
                            Thread.Sleep(100);
                        }
                    }
                }

                if (IsRun)
                {
                    Thread.Sleep(50);
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if (checkcanpos)
                    {
                        Thread.Sleep(2000);
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));
                    }
                }
            }
            catch { }
            busystate = false;
        }
        /// <summary>
        /// 基本命令处理
        /// </summary>
        private void BaseDisposal()
        {
            Thread.Sleep(100);
            try
            {
                // Each command gets one reply, spaced 100 ms apart, and a single TaskDone follows
                // the batch.
                while (IsRun && ExeQueue.Count > 0)
                {
                    //执行指令
                    string curcmd;
                    lock (exequeue) curcmd = ExeQueue.Dequeue();
                    //RCccuuuuuuuuuuuuuuuuuuuuuuuuu
                    if (curcmd.StartsWith("RC"))
                    {                        
                        // For example, RC01 with the default table is answered with SRC01 followed
                        // by 0000.
                        string sccmd = curcmd.Substring(2, 2);//获取参数类型
                        // An RC for an unknown id gets no reply of its own, though TaskDone still
                        // follows.
                        if (scmparmdict.ContainsKey(sccmd))
                        {
                            string scmparam = scmparmdict[sccmd];
                            lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + curcmd + scmparam));  
                        }
                    }
                    //RD02aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa
                    else if (curcmd.StartsWith("RD"))
                    {
                        // The reply echoes the whole command and appends the stored sequence
                        // string.
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + curcmd + sequenceparams));  
                    }
                    //XCccvvvv
                    else if (curcmd.StartsWith("XC"))
                    {
                        string sccmd = curcmd.Substring(2, 2);//获取参数类型
                        string scmparam = curcmd.Substring(4, 4);//获取参数值
                        // An XC for an unknown id is still echoed but changes nothing.
                        if (scmparmdict.ContainsKey(sccmd))
                        {
                            scmparmdict[sccmd] = scmparam;  
                        }
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + curcmd));  
                    }
                    //WD02aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa
                    else if (curcmd.StartsWith("WD"))
                    {
                        // Everything after WD is stored, so the next RD reply carries this text.
                        sequenceparams = curcmd.Substring(2);
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + curcmd));  
                    }
                    //MN1xxxxxxxxxxxxxx
                    else if (curcmd.StartsWith("MN1"))
                    {
                        // Everything after MN1 becomes the number that MN0 reports.
                        machinenumber = curcmd.Substring(3);
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SMN"));
                    }
                    else
                    {
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + curcmd));
                    }
                    Thread.Sleep(100);
                }
                if (IsRun)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                }
            }
            catch { }
            busystate = false;
        }

        /// <summary>
        /// 生成加液动作列队
        /// </summary>
        /// <returns></returns>
        private List<string> CreateBackStepCmds()
        {
            // Turns queued GT/DS pairs into TP replies and discards every other queued command.
            List<string> cmdlist = new List<string>();
            string cupid = "";
            while (ExeQueue.Count > 0)
            {
                string curcmd;
                lock (exequeue) curcmd = ExeQueue.Dequeue();
                //GTxxxPYyyyyyWHzzzzz
                if (curcmd.StartsWith("GT"))
                {
                    // The three characters after GT name the target, which applies only to the
                    // next DS.
                    cupid = curcmd.Substring(2, 3);
                }
                //DSxxxyyyyyyyPYzzzzzWHrrrrr
                else if (curcmd.StartsWith("DS"))
                {
                    // A DS without a preceding GT yields nothing, and cupid is cleared after each
                    // DS, so one GT serves one DS.
                    if (!string.IsNullOrEmpty(cupid))
                    {
                        // Seven digits starting at position 4 give the total step count; for
                        // example, 0045000 becomes TP replies carrying 0020000, 0040000 and
                        // 0045000.
                        int totalstep = int.Parse(curcmd.Substring(4, 7));
                        List<string> steplist = SpiltStep(totalstep);
                        foreach (var step in steplist)
                        {
                            cmdlist.Add(CmdDefine.BuildVirtualCmd("TP" + cupid + step));
                        }
                    }
                    cupid = "";
                }
            }
            return cmdlist;
        }

        /// <summary>
        /// 拆分步数类型
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        private List<string> SpiltStep(int step)
        {
            List<string> ztcmdlist = new List<string>();
            // Pieces are running totals, not increments: 45000 gives two full pieces and a
            // remainder of 5000, so 0020000, 0040000 and 0045000; zero or less gives an empty
            // list.
            int fenduancount = step / MAXSTEP;
            int yushu = step % MAXSTEP;
            int totalstep = 0;
            for (int i = 0; i < fenduancount; i++)
            {
                totalstep += MAXSTEP;                    
                // D7 pads to seven digits; totals above 9999999 come out longer.
                ztcmdlist.Add(totalstep.ToString("D7"));
            }
            if (yushu > 0)
            {
                totalstep += yushu;                    
                ztcmdlist.Add(totalstep.ToString("D7"));
            }
            return ztcmdlist;
        }

        #endregion
    }
}
