/*
 * Simulates a dispensing machine over a pair of string queues. DriverRun, looping while IsRun is
 * true, takes one framed command at a time from the write queue. It answers handshake and query
 * commands at once and stores the other commands in a private execution queue. A HandBYE command
 * starts a background thread running ExecutCmds, which picks Dispense, Calibrator, Purge,
 * ExhaustAir or BaseDisposal from the work mode set by earlier HandSYN, WM or PK commands; those
 * methods write replies, TP step commands and TaskDone to the read queue. busystate, checkcanpos,
 * dispenseztstate and agitationstate are shared between the loop and that thread, and
 * FeedbackError can end a run by clearing the queues and posting an error reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Model;

namespace SollaTra.ColorExpert.Driver.VirtualDispenserManage
{
    class DiffSimultVirtualDriver : IVirtualDriver
    {
        /// <summary>
        /// Largest single slice a TP reply carries. SpiltStep breaks a DS step count into
        /// cumulative values that grow by this amount (25500) each time.
        /// </summary>
        private const int MAXSTEP = 255 * 100;
        //发送命令队列
        private Queue<String> writequeue;
        //回应命令队列
        private Queue<String> readqueue;
        //存放待执行命令
        private Queue<String> exequeue;
        //忙状态
        private bool busystate;
        /// <summary>
        /// Set by an MR command. The next HandBYE then drops the queued commands and clears busy
        /// instead of starting a worker thread.
        /// </summary>
        private bool agitationstate;
        /// <summary>
        /// Set by HandSYN and cleared by ContinueCmd. While it is set, Dispense waits on
        /// myautoreset before sending any step commands.
        /// </summary>
        private bool dispenseztstate;
        //是否检查点
        private bool checkcanpos = true;
        //机台编号
        private string machinenumber;
        //执行命令工作线程
        private Thread execmdthread;
        //是否正在运行
        public Boolean IsRun { get; set; }
        //模拟参数
        private string simultparam;
        //等待继续信号
        MyAutoResetEvent myautoreset;
        //模拟参数队列
        Dictionary<string, string> scmparmdict;
        //执行方法
        //0=分液
        //1=校准
        //2=清洗
        //3=排气
        //其他=基础指令
        private int workmodel = (int)WorkModel.BaseCommand;
        //线程锁
        private Queue<String> WriteQueue
        {
            // The lock is released as soon as the getter returns the reference, so the code below
            // wraps its queue operations in a lock on the field itself.
            get
            {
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
        public DiffSimultVirtualDriver(Queue<String> writequeue,
            Queue<String> readqueue)
        {
            // Only the execution queue is created here; the write and read queues are the ones
            // passed in.
            this.writequeue = writequeue;
            this.readqueue = readqueue;
            exequeue = new Queue<string>();
            myautoreset = new MyAutoResetEvent();
            busystate = false;
            checkcanpos = false;
            IsRun = false;
            InitSCMParams();
        }
        public void DriverRun()
        {
            // Each pass handles at most one command and then sleeps 10 ms. IsRun starts false in
            // the constructor, so this method returns at once unless IsRun is set to true before
            // it is called.
            while (IsRun)
            {
                try
                {
                    // All three queue locks are held while one command is handled, taken in the
                    // order write, read, execution; FeedbackError takes them in the same order.
                    lock (writequeue)
                    lock (readqueue)
                    lock (exequeue)
                    if (WriteQueue.Count > 0)
                    {
                        string cmd = WriteQueue.Dequeue();
                        // HandSYN resets the driver. Position checks and the dispense pause are
                        // turned back on, the work mode returns to base commands, and any running
                        // worker thread is aborted before the ACK is sent.
                        if (cmd == CmdDefine.HandSYN)
                        {
                            checkcanpos = true;
                            dispenseztstate = true;
                            workmodel = (int)WorkModel.BaseCommand;
                            if (execmdthread != null)
                            {
                                execmdthread.Abort();
                                execmdthread = null;
                            }
                            ReadQueue.Enqueue(CmdDefine.HandACK);
                            busystate = false;
                        }
                        else if (cmd == CmdDefine.AbortCmd) //如果为终止命令  
                        {
                            // Abort discards both stored and unread commands, releases a Dispense
                            // waiting on myautoreset with the Terminated state, stops the worker
                            // thread and clears busy.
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
                            // Clearing the pause flag means a later Dispense run will not wait;
                            // the Set call releases a run that is already waiting.
                            dispenseztstate = false;
                            myautoreset.Set(WorkState.Continue);
                            ReadQueue.Enqueue(CmdDefine.HandACK);
                        }
                        else if (cmd == CmdDefine.HandIfOnline) //如果为握手的点
                        {
                            ReadQueue.Enqueue(CmdDefine.HandIsOnline);
                        }
                        else if (cmd == CmdDefine.HandBYE)
                        {
                            // The worker is started after the ACK is queued, so the ACK always
                            // comes before anything the worker writes.
                            busystate = true;
                            ReadQueue.Enqueue(CmdDefine.HandACK);
                            // After an MR command the run is skipped: the stored commands are
                            // dropped, busy is cleared, and continue jumps to the next pass
                            // without the 10 ms sleep.
                            if (agitationstate)
                            {
                                ExeQueue.Clear();
                                agitationstate = false;
                                busystate = false;
                                continue;
                            }
                            execmdthread = new Thread(new ThreadStart(this.ExecutCmds));
                            execmdthread.IsBackground = true;
                            execmdthread.Start();
                        }
                        else
                        {
                            //去掉首尾
                            string tocmd = cmd.Substring(1, cmd.Length - 4);
                            // tocmd drops the first character and the last three characters of the
                            // frame; for a 10-character cmd it is the 6 characters starting at
                            // index 1.
                            if (tocmd.StartsWith("WP"))
                            {
                                // WP is handled even while busy. The text between the first three
                                // and the last three characters of the frame becomes simultparam,
                                // which RP later returns, and ACK and TaskDone are sent at once.
                                busystate = true;
                                simultparam = cmd.Substring(3, cmd.Length - 6);
                                ReadQueue.Enqueue(CmdDefine.HandACK);
                                ReadQueue.Enqueue(CmdDefine.TaskDone);
                                busystate = false;
                            }
                            else if (tocmd.StartsWith("VR"))
                            {
                                // VR and MN0 queries are answered immediately, busy or not. MN0
                                // returns the current machinenumber, which an MN1 command can
                                // change.
                                ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SVRSANAT00M030000"));
                            }
                            else if (tocmd.StartsWith("MN0"))
                            {
                                ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SMN" + machinenumber));
                            }
                            else
                            {
                                // Any other command is accepted only while no run is in progress;
                                // otherwise the reply is HandBusy and the command is dropped.
                                if (!busystate)
                                {
                                    // PB03, MR and WM only change state and are not stored. For
                                    // WM, the two characters after it are parsed as the workmodel
                                    // number that ExecutCmds switches on; a non-numeric value
                                    // throws, the catch swallows it, and no ACK is sent.
                                    if (tocmd == "PB03")
                                    {
                                        // PB03 turns off the SSS06 and SSS07 position replies for
                                        // later runs, until the next HandSYN turns them back on.
                                        checkcanpos = false;
                                    }
                                    else if (tocmd.StartsWith("MR"))
                                    {
                                        agitationstate = true;
                                    }
                                    else if (tocmd.StartsWith("WM"))
                                    {
                                        //切换方法
                                        workmodel = int.Parse(tocmd.Substring(2, 2));
                                    }
                                    else
                                    {
                                        // PK forces the pipe-clean mode, which ExecutCmds runs as
                                        // ExhaustAir. The command is still stored so that
                                        // ExhaustAir can read its repeat count.
                                        if (tocmd.StartsWith("PK"))
                                        {
                                            workmodel = (int)WorkModel.PipeClean;
                                        }
                                        ExeQueue.Enqueue(tocmd); //存入命令队列
                                    }
                                    //回复命令
                                    ReadQueue.Enqueue(CmdDefine.HandACK);
                                }
                                else
                                {
                                    ReadQueue.Enqueue(CmdDefine.HandBusy);
                                }
                            }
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
            // Takes the queue locks in the same order as DriverRun, so posting the error cannot
            // interleave with DriverRun handling a command. It clears both queues, releases a
            // waiting Dispense with Terminated, aborts the worker and leaves the error code as a
            // reply.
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
            catch
            { }
        }
        /// <summary>
        /// 初始化scm参数
        /// </summary>
        private void InitSCMParams()
        {
            // Sets the start values: the machine number returned to MN0, the two parameter slots
            // that RC reads and XC writes, and the default RP answer that a WP command replaces.
            machinenumber = "180619A+900001";
            scmparmdict = new Dictionary<string, string>();
            //添加剂参数组
            scmparmdict.Add("60", "0000");
            scmparmdict.Add("61", "0000");
            simultparam = "039160000FFFF1004106048340050110600000FFFF";
        }

        /// <summary>
        /// 执行指令
        /// </summary>
        private void ExecutCmds()
        {
            // Runs on the worker thread started by HandBYE. workmodel holds the value last set by
            // HandSYN, WM or PK, and the PipeClean mode is handled by ExhaustAir.
            switch (workmodel)
            {
                case (int)WorkModel.Dispense:
                    Dispense();
                    break;
                case (int)WorkModel.Calibrator:
                    Calibrator();
                    break;
                case (int)WorkModel.Purge:
                    Purge();
                    break;
                case (int)WorkModel.PipeClean:
                    ExhaustAir();
                    break;
                default:
                    BaseDisposal();
                    break;
            }
        }
        /// <summary>
        /// 分液指令  MR步骤：查询位置->回零->走吸  PB步骤：暂停-继续-查询位置
        /// </summary>
        private void Dispense()
        {
            // Replies are sent in this order: SSS06 when position checks are on, an optional wait
            // for ContinueCmd, the TP step rounds one second apart, then TaskDone, HandSuckBack
            // 500 ms later, and SSS07 two seconds after that when checks are on.
            Thread.Sleep(100);
            try
            {
                if (IsRun && checkcanpos)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));
                }
                if (dispenseztstate)
                {
                    // Blocks until ContinueCmd, AbortCmd or FeedbackError signals the event. A
                    // negative ReturnResult returns straight away with no further replies and
                    // skips the busystate assignment after the catch.
                    myautoreset.WaitOne();
                    if (myautoreset.ReturnResult < 0)
                    {
                        return;
                    }
                }
                var cmds = CreateBackStepCmds();
                while (IsRun && cmds.Count > 0)
                {
                    Thread.Sleep(1000);
                    // Each round is one list of TP commands from CreateBackStepCmds, sent 10 ms
                    // apart. Clearing IsRun stops both loops and also suppresses TaskDone.
                    var cmdlist = cmds.First();
                    cmds.RemoveAt(0);
                    while (IsRun && cmdlist.Count > 0)
                    {
                        lock (readqueue) ReadQueue.Enqueue(cmdlist.First());
                        cmdlist.RemoveAt(0);
                        Thread.Sleep(10);
                    }
                }
                if (IsRun)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                    Thread.Sleep(500);
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.HandSuckBack);
                    // Busy is cleared before the optional two-second SSS07 delay, so new commands
                    // are accepted during that wait. The assignment after the catch covers runs
                    // that end with an exception.
                    busystate = false;
                    if (checkcanpos)
                    {
                        Thread.Sleep(2000);
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));
                    }
                }
            }
            catch
            {
            }
            busystate = false;
        }
        /// <summary>
        /// 校准
        /// </summary>
        private void Calibrator()
        {
            // Sends the rounds the same way as Dispense, but with no SSS06 or SSS07 position
            // replies and no wait for ContinueCmd. TaskDone follows 50 ms after the last round.
            Thread.Sleep(100);
            try
            {
                var cmds = CreateBackStepCmds();
                while (IsRun && cmds.Count > 0)
                {
                    Thread.Sleep(1000);
                    var cmdlist = cmds.First();
                    cmds.RemoveAt(0);
                    while (IsRun && cmdlist.Count > 0)
                    {
                        lock (readqueue) ReadQueue.Enqueue(cmdlist.First());
                        cmdlist.RemoveAt(0);
                        Thread.Sleep(10);
                    }
                }
                if (IsRun)
                {
                    Thread.Sleep(50);
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                    Thread.Sleep(500);
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.HandSuckBack);
                }
            }
            catch
            {
            }
            busystate = false;
        }

        /// <summary>
        /// 吸空气、反吸、正吸
        /// </summary>
        private void Purge()
        {
            // Works like Dispense without the ContinueCmd wait. Busy stays set until the very end,
            // including during the SSS07 delay.
            Thread.Sleep(100);
            try
            {
                if (IsRun && checkcanpos)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));
                }
                var cmds = CreateBackStepCmds();
                while (IsRun && cmds.Count > 0)
                {
                    Thread.Sleep(1000);
                    var cmdlist = cmds.First();
                    cmds.RemoveAt(0);
                    while (IsRun && cmdlist.Count > 0)
                    {
                        lock (readqueue) ReadQueue.Enqueue(cmdlist.First());
                        cmdlist.RemoveAt(0);
                        Thread.Sleep(10);
                    }
                }
                if (IsRun)
                {
                    Thread.Sleep(50);
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                    Thread.Sleep(500);
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.HandSuckBack);
                    if (checkcanpos)
                    {
                        Thread.Sleep(2000);
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));
                    }
                }
            }
            catch
            {
            }
            busystate = false;
        }
        /// <summary>
        /// 排气
        /// </summary>
        private void ExhaustAir()
        {
            // Reads the execution queue directly instead of building TP rounds. Each PK command
            // produces SPK replies 100 ms apart, with the count taken from the two digits at index
            // 4, so PK0003 gives three. Any other stored command is discarded without a reply.
            Thread.Sleep(100);
            try
            {
                //查询位置状态
                if (IsRun && checkcanpos)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));
                }
                while (IsRun && ExeQueue.Count > 0)
                {
                    Thread.Sleep(100);
                    string curcmd;
                    lock (exequeue) curcmd = ExeQueue.Dequeue();
                    if (curcmd.StartsWith("PK"))
                    {
                        int backstep = int.Parse(curcmd.Substring(4, 2));
                        while (IsRun && backstep > 0)
                        {
                            backstep--;
                            lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SPK"));
                            Thread.Sleep(100);
                        }
                    }
                }
                if (IsRun)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if (checkcanpos)
                    {
                        Thread.Sleep(2000);
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS07"));
                    }
                }
            }
            catch
            {
            }
            busystate = false;
        }
        /// <summary>
        /// 查询、复位等基础指令
        /// </summary>
        private void BaseDisposal()
        {
            // Answers each stored command in order, 100 ms apart, then sends TaskDone. Each reply
            // is S followed by the command text unless a branch below says otherwise.
            Thread.Sleep(100);
            try
            {
                while (IsRun && ExeQueue.Count > 0)
                {
                    string curcmd;
                    lock (exequeue) curcmd = ExeQueue.Dequeue();
                    // RC reads a parameter slot: the two characters after RC select the key, and a
                    // key not in scmparmdict gets no reply at all.
                    if (curcmd.StartsWith("RC"))
                    {
                        string scm = curcmd.Substring(2, 2);
                        if (scmparmdict.ContainsKey(scm))
                        {
                            string retcmd = scmparmdict[scm];
                            lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + curcmd + retcmd)); 
                        }
                    }
                    else if (curcmd.StartsWith("RP"))
                    {
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SRP"+simultparam));
                    }
                    else if (curcmd.StartsWith("XC"))
                    {
                        // XC writes four characters into an existing slot; for example, XC600012
                        // stores 0012 under key 60. An unknown key is not added, but the echo is
                        // still sent.
                        string scm = curcmd.Substring(2, 2);
                        string param = curcmd.Substring(4, 4);
                        if (scmparmdict.ContainsKey(scm))
                        {
                            scmparmdict[scm] = param;
                        }
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + curcmd)); 
                    }
                    else if (curcmd.StartsWith("MN1"))
                    {
                        // MN1 replaces the machine number with everything after the prefix, and
                        // later MN0 queries return the new value.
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
            catch
            {
            }
            busystate = false;
        }

        /// <summary>
        /// 创建D命令 以及对应的P命令
        /// </summary>
        /// <returns></returns>
        private List<List<string>> CreateBackStepCmds()
        {
            // Pairs each GT with the DS that follows it. GT sets a three-character key, and the
            // next DS takes its seven-digit step count from index 4. A DS with no preceding key,
            // or for a key already seen, is ignored, and every DS clears the current key.
            List<List<string>> backStepList = new List<List<string>>();
            Dictionary<string,List<string>> backCmds = new Dictionary<string,List<string>>();
            string gt = "";
            while(ExeQueue.Count>0)
            {
                string curcmd;
                lock (exequeue) curcmd = ExeQueue.Dequeue();
                if (curcmd.StartsWith("GT"))
                {
                    gt = curcmd.Substring(2, 3);
                }
                else if (curcmd.StartsWith("DS"))
                {
                    if (!string.IsNullOrEmpty(gt) && !backCmds.ContainsKey(gt))
                    {
                        var curstep = int.Parse(curcmd.Substring(4, 7));
                        var stepresult = SpiltStep(curstep);
                        backCmds.Add(gt, stepresult);
                    }
                    gt = "";
                }
            }
            // Rounds are built column by column: round i holds the i-th value of every key that
            // has one, so keys with 3 slices and 1 slice give rounds of 2, 1 and 1 commands. With
            // no GT/DS pair the dictionary is empty, Max throws, and the caller's catch ends the
            // run without TaskDone.
            int maxcount = backCmds.Max(s => s.Value.Count);
            for (int i = 0; i < maxcount; i++)
            {
                List<string> backlist = new List<string>();
                foreach (var item in backCmds)
                {
                    if (item.Value.Count > i)
                    {
                        backlist.Add(CmdDefine.BuildVirtualCmd("TP" + item.Key + item.Value[i]));
                    }
                }
                backStepList.Add(backlist);
            }
            return backStepList;
        }
        /// <summary>
        /// 拆分入序列命令
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        private List<string> SpiltStep(int step)
        {
            // Produces running totals rather than increments. For 60000, v is 2 and r is 9000, so
            // the list is 0025500, 0051000, 0060000. An exact multiple adds no remainder entry,
            // and 0 gives an empty list.
            List<string> steplist = new List<string>();
            int v = step / MAXSTEP;
            int r = step % MAXSTEP;
            int spilstep = 0;
            for (int i = 0; i < v; i++)
            {
                //发送满值
                spilstep += MAXSTEP;
                steplist.Add(spilstep.ToString("D7"));
            }
            if (r > 0)
            {
                spilstep += r;
                steplist.Add(spilstep.ToString("D7"));
            }
            return steplist;
        }
    }
}
