/*
 * Simulates a dispensing device over two string queues. DriverRun polls the write queue for framed
 * host commands and answers each one through the read queue. While the simulator is not busy, it
 * collects work commands in a private execution queue. A closing command marks the simulator busy
 * and starts a background thread, whose routine is chosen by the current work mode; that routine
 * drains the execution queue, emits timed step, status and done replies, and clears the busy flag
 * at its end. Sync, abort, continue and error feedback reset or steer the running thread through
 * shared flags and an auto-reset event. Whenever more than one queue is locked, the order is
 * write, read, execution.
 */
using SollaTra.ColorExpert.Driver.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SollaTra.ColorExpert.Driver.VirtualDispenserManage
{
    /// <summary>
    /// Implements IVirtualDriver; DriverRun loops only while IsRun is true, so the host sets IsRun
    /// before calling it and clears it to stop both the loop and any worker routine.
    /// </summary>
    class DoubleCarVirtualDriver:IVirtualDriver
    {
        /// <summary>
        /// Largest step count one TP reply advances by; SpiltStep splits longer moves into
        /// cumulative chunks of this size.
        /// </summary>
        private const int MAXSTEP = 15000;
        #region Define variables
        /// <summary>
        /// When true, cup status replies SSS06 and SSS07 bracket dispense, purge and exhaust runs;
        /// a PB03 command clears it and HandSYN restores it.
        /// </summary>
        bool checkcanpos = true;
        /// <summary>
        /// Chooses which routine ExecutCmds runs; WM sets it, PK switches it to exhaust mode, and
        /// HandSYN resets it to BaseDisposal.
        /// </summary>
        private int workmodel = (int)BlenderModel.BaseDisposal;
        Queue<string> writequeue;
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
        Queue<string> readqueue;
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
        /// <summary>
        /// Every reply goes through here, so each write to the shared read queue happens under its
        /// lock.
        /// </summary>
        private void EnqueueReply(string reply)
        {
            lock (readqueue)
            {
                readqueue.Enqueue(reply);
            }
        }
        Queue<string> exequeue;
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
        /// <summary>
        /// True from HandBYE until the worker routine ends; while it is set, ordinary commands are
        /// refused with HandBusy and not queued.
        /// </summary>
        bool busystate;
        /// <summary>
        /// Set by MR or EW; the next HandBYE then discards the queued work instead of starting a
        /// thread.
        /// </summary>
        bool agitationstate;
        /// <summary>
        /// When true, Dispense waits on myautoreset before sending steps; HandSYN sets it, while
        /// ContinueCmd and JS clear it.
        /// </summary>
        bool dispenseztstate = false;
        /// <summary>
        /// Set by an SP command for the next run; it makes CreateBackStepCmds wrap steps in
        /// STC1/STC2 pairs and makes Dispense pause at each of them.
        /// </summary>
        bool isspcmd = false;
        /// <summary>
        /// True while Dispense is paused after an STC reply; ContinueCmd or JS clears it so the
        /// replay resumes.
        /// </summary>
        bool spstate = false;
        string machinenumber;
        string sequenceparams;
        public bool IsRun { get; set; }
        System.Threading.Thread execmdthread;
        Common.MyAutoResetEvent myautoreset;
        Dictionary<string, string> scmparmdict;
        #endregion
        #region Define methods
        /// <summary>
        /// Both queues are shared with the caller: commands are taken from writequeue and replies
        /// are added to readqueue.
        /// </summary>
        public DoubleCarVirtualDriver(Queue<string> writequeue, Queue<string> readqueue)
        {
            this.writequeue = writequeue;
            this.readqueue = readqueue;
            exequeue = new Queue<string>();
            myautoreset = new Common.MyAutoResetEvent();
            busystate = false;
            checkcanpos = true;
            isspcmd = false;
            spstate = false;
            workmodel = (int)BlenderModel.BaseDisposal;
            IsRun = false;
            InitSCMParams();
        }
        public void DriverRun()
        {
            while (IsRun)
            {
                try
                {
                    // Holding all three locks for one command keeps FeedbackError, which takes
                    // them in the same order, from interleaving with it.
                    lock (writequeue) lock (readqueue) lock (exequeue)
                    if (WriteQueue.Count > 0)
                    {
                        string cmdstr = WriteQueue.Dequeue();
                        if (cmdstr == CmdDefine.HandSYN)
                        {
                            // Sync resets every mode flag to its default, stops any running worker
                            // and reports idle.
                            checkcanpos = true;
                            dispenseztstate = true;
                            isspcmd = false;
                            spstate = false;
                            workmodel = (int)BlenderModel.BaseDisposal;
                            if (execmdthread != null)
                            {
                                execmdthread.Abort();
                                execmdthread = null;
                            }
                            busystate = false;
                            EnqueueReply(CmdDefine.HandACK);
                        }
                        else if (cmdstr == CmdDefine.AbortCmd)
                        {
                            // Signals Terminated to the event Dispense waits on, then drops all
                            // pending commands and stops the worker.
                            ExeQueue.Clear();
                            WriteQueue.Clear();
                            myautoreset.Set(WorkState.Terminated);
                            if (execmdthread != null)
                            {
                                execmdthread.Abort();
                                execmdthread = null;
                            }
                            EnqueueReply(CmdDefine.HandACK);
                            busystate = false;
                        }
                        else if (cmdstr == CmdDefine.ContinueCmd)
                        {
                            // Clears both kinds of Dispense pause: the wait on myautoreset and the
                            // STC spin on spstate.
                            dispenseztstate = false;
                            spstate = false;
                            myautoreset.Set(WorkState.Continue);
                            EnqueueReply(CmdDefine.HandACK);
                        }
                        else if (cmdstr == CmdDefine.HandIfOnline)
                        {
                            EnqueueReply(CmdDefine.HandIsOnline);
                        }
                        else if (cmdstr == CmdDefine.HandBYE)
                        {
                            // Busy is set before the run starts, so commands arriving during the
                            // run get HandBusy.
                            busystate = true;
                            EnqueueReply(CmdDefine.HandACK);
                            // After an MR or EW command, the queued work is discarded and nothing
                            // runs, so the driver returns to idle at once.
                            if (agitationstate)
                            {
                                ExeQueue.Clear();
                                agitationstate = false;
                                busystate = false;
                                continue;
                            }
                            execmdthread = new System.Threading.Thread(ExecutCmds) { IsBackground = true };
                            execmdthread.Start();
                        }
                        else
                        {
                            // Strips the first character and the last three, so a 10-character
                            // frame yields a 6-character command body.
                            string tmpcmd = cmdstr.Substring(1, cmdstr.Length - 4);
                            // VR, MN0 and JS are answered even while busy, and are never queued.
                            if (tmpcmd.StartsWith("VR"))
                            {
                                EnqueueReply(CmdDefine.BuildVirtualCmd("SVRSANAZ00M030000"));
                                continue;
                            }
                            if (tmpcmd.StartsWith("MN0"))
                            {
                                EnqueueReply(CmdDefine.BuildVirtualCmd("SMN" + machinenumber));
                                continue;
                            }
                            if (tmpcmd.StartsWith("JS"))
                            {
                                // JS puts an STC1/STC2 pair at the head of the pending dispense
                                // replies and releases any pause.
                                SetRepairCmd(tmpcmd);
                                dispenseztstate = false;
                                spstate = false;
                                myautoreset.Set(WorkState.Continue);
                                EnqueueReply(CmdDefine.HandACK);
                                continue;
                            }
                            // Setting commands only change flags; all other commands are queued
                            // for the worker, and every accepted command gets HandACK.
                            if (!busystate)
                            {
                                if (tmpcmd == "PB03")
                                {
                                    checkcanpos = false;
                                }
                                else if (tmpcmd.StartsWith("MR"))
                                {
                                    agitationstate = true;
                                }
                                else if (tmpcmd.StartsWith("EW"))
                                {
                                    agitationstate = true;
                                }
                                else if (tmpcmd.StartsWith("WM"))
                                {
                                    // The two digits after WM give the mode number, e.g. WM03
                                    // gives 3.
                                    workmodel = int.Parse(tmpcmd.Substring(2, 2));
                                }
                                else if (tmpcmd.StartsWith("SP"))
                                {
                                    isspcmd = true;
                                }
                                else
                                {
                                    if (tmpcmd.StartsWith("PK"))
                                    {
                                        // PK is queued as well as switching the mode, because
                                        // ExhaustAir reads its repeat count from the queued
                                        // command.
                                        workmodel = (int)BlenderModel.ExhaustAir;
                                    }
                                    ExeQueue.Enqueue(tmpcmd);
                                }
                                EnqueueReply(CmdDefine.HandACK);
                            }
                            else
                            {
                                EnqueueReply(CmdDefine.HandBusy);
                            }
                        }
                    }
                }
                catch
                {
                }
                // Polls every 10 ms; an exception from a command that is too short to slice is
                // swallowed and the loop goes on.
                System.Threading.Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Can be called from another thread, because it takes the same three locks in the same
        /// order as DriverRun.
        /// </summary>
        public void FeedbackError(string errorcode)
        {
            // Same cleanup as an abort, but the reply is the given error code instead of HandACK.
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
                EnqueueReply(CmdDefine.BuildVirtualCmd(errorcode));
            }
            catch
            {
            }
        }
        /// <summary>
        /// Seeds the values that RC and RD read and that XC, WD and MN1 overwrite; XC updates only
        /// keys present here, so this key set fixes which parameters exist.
        /// </summary>
        private void InitSCMParams()
        {
            machinenumber = "180619AC100001";
            sequenceparams = "060000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000";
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
            scmparmdict.Add("27", "0000");
            scmparmdict.Add("28", "0000");
            scmparmdict.Add("29", "0000");
            scmparmdict.Add("2A", "0005");
            scmparmdict.Add("2B", "0008");
            scmparmdict.Add("2C", "002D");
            scmparmdict.Add("2D", "FFFF");
            scmparmdict.Add("2E", "FFFF");
            scmparmdict.Add("2F", "FFFF");
            scmparmdict.Add("30", "FFFF");
            scmparmdict.Add("31", "FFFF");
            scmparmdict.Add("32", "FFFF");
            scmparmdict.Add("33", "FFFF");
            scmparmdict.Add("34", "FFFF");
            scmparmdict.Add("35", "0001");
            scmparmdict.Add("36", "000A");
            scmparmdict.Add("37", "024E");
            scmparmdict.Add("38", "0000");
            scmparmdict.Add("39", "0000");
            scmparmdict.Add("3A", "0008");
            scmparmdict.Add("3B", "0008");
            scmparmdict.Add("3C", "07D0");
            scmparmdict.Add("3D", "0001");
            scmparmdict.Add("3E", "0000");
        }
        /// <summary>
        /// Runs on the worker thread and reads the mode once at start; each routine clears
        /// busystate when it finishes.
        /// </summary>
        private void ExecutCmds()
        {
            switch (workmodel)
            {
                case (int)BlenderModel.Dispense:
                    Dispense();
                    break;
                case (int)BlenderModel.Calibrator:
                    Calibrator();
                    break;
                case (int)BlenderModel.Purge:
                    Purge();
                    break;
                case (int)BlenderModel.ExhaustAir:
                    ExhaustAir();
                    break;
                default:
                    BaseDisposal();
                    break;
            }
        }
        /// <summary>
        /// Kept as a field so that SetRepairCmd, on the DriverRun thread, can insert into the list
        /// Dispense is still sending.
        /// </summary>
        List<string> dispensecmds;
        private void Dispense()
        {
            System.Threading.Thread.Sleep(100);
            try
            {
                if (IsRun)
                {
                    // Counted before CreateBackStepCmds drains the queue; when there is exactly
                    // one GT command, an extra SSS09 is sent, then SSS08 two seconds later.
                    int beforehandquantity = ExeQueue.Count(e => e.StartsWith("GT"));
                    if (beforehandquantity == 1)
                    {
                        EnqueueReply(CmdDefine.BuildVirtualCmd("SSS09"));
                        System.Threading.Thread.Sleep(2000);
                        EnqueueReply(CmdDefine.BuildVirtualCmd("SSS08"));
                    }
                    if (checkcanpos)
                    {
                        //入杯
                        System.Threading.Thread.Sleep(50);
                        EnqueueReply(CmdDefine.BuildVirtualCmd("SSS06"));
                    }
                }
                if (dispenseztstate)
                {
                    // A negative ReturnResult ends the run here without sending any step replies.
                    myautoreset.WaitOne();
                    if (myautoreset.ReturnResult < 0)
                    {
                        return;
                    }
                }
                // Steps are sent one per second and taken from the head, so pairs inserted by
                // SetRepairCmd are sent next.
                dispensecmds = CreateBackStepCmds();
                while (IsRun && dispensecmds.Count > 0)
                {
                    System.Threading.Thread.Sleep(1000);
                    string backcmd = dispensecmds.First();
                    EnqueueReply(backcmd);
                    dispensecmds.RemoveAt(0);
                    // In SP mode, STC1 and STC2 both start a pause; the loop spins until
                    // ContinueCmd or JS clears spstate, isspcmd is cleared, or IsRun turns false.
                    if (isspcmd && backcmd.Substring(1, 3).StartsWith("STC"))
                    {
                        spstate = true;
                        while (IsRun && isspcmd && spstate)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }
                if (IsRun)
                {
                    // TaskDone goes out before the cup-out status, and the SP flags are cleared so
                    // the next run has no pauses.
                    EnqueueReply(CmdDefine.TaskDone);
                    busystate = false;
                    isspcmd = false;
                    spstate = false;
                    if (checkcanpos)
                    {
                        System.Threading.Thread.Sleep(2000);
                        //出杯
                        EnqueueReply(CmdDefine.BuildVirtualCmd("SSS07"));
                    }
                }
            }
            catch
            {
            }
            busystate = false;
        }
        /// <summary>
        /// Replays steps like Dispense, but without cup status, the SSS09/SSS08 prelude or SP
        /// pauses.
        /// </summary>
        private void Calibrator()
        {
            System.Threading.Thread.Sleep(100);
            try
            {
                List<string> calibratorcmds = CreateBackStepCmds();
                while (IsRun && calibratorcmds.Count > 0)
                {
                    System.Threading.Thread.Sleep(1000);
                    string backcmd = calibratorcmds.First();
                    EnqueueReply(backcmd);
                    calibratorcmds.RemoveAt(0);
                }
                if (IsRun)
                {
                    System.Threading.Thread.Sleep(50);
                    EnqueueReply(CmdDefine.TaskDone);
                }
            }
            catch
            {
            }
            busystate = false;
        }
        /// <summary>
        /// Replays steps framed by cup-in and cup-out statuses when checkcanpos is set.
        /// </summary>
        private void Purge()
        {
            System.Threading.Thread.Sleep(100);
            try
            {
                if (IsRun && checkcanpos)
                {
                    //缸子到位
                    EnqueueReply(CmdDefine.BuildVirtualCmd("SSS06"));
                }
                List<string> purgecmds = CreateBackStepCmds();
                while (IsRun && purgecmds.Count > 0)
                {
                    System.Threading.Thread.Sleep(1000);
                    string backcmd = purgecmds.First();
                    EnqueueReply(backcmd);
                    purgecmds.RemoveAt(0);
                }
                if (IsRun)
                {
                    System.Threading.Thread.Sleep(50);
                    EnqueueReply(CmdDefine.TaskDone);
                    if (checkcanpos)
                    {
                        System.Threading.Thread.Sleep(2000);
                        EnqueueReply(CmdDefine.BuildVirtualCmd("SSS07"));
                    }
                }
            }
            catch
            {
            }
            busystate = false;
        }
        /// <summary>
        /// Reads queued commands directly: only PK commands produce output, and the others are
        /// dropped.
        /// </summary>
        private void ExhaustAir()
        {
            System.Threading.Thread.Sleep(100);
            try
            {
                if (IsRun && checkcanpos)
                {
                    //缸子到位
                    EnqueueReply(CmdDefine.BuildVirtualCmd("SSS06"));
                }
                while (IsRun && ExeQueue.Count > 0)
                {
                    System.Threading.Thread.Sleep(100);
                    string subcmd;
                    lock (exequeue) subcmd = ExeQueue.Dequeue();
                    if (subcmd.StartsWith("PK"))
                    {
                        // Two digits at offset 4 give the repeat count, e.g. PK0003 yields three
                        // SPK replies 100 ms apart.
                        int count = int.Parse(subcmd.Substring(4, 2));
                        while (IsRun && count > 0)
                        {
                            count--;
                            EnqueueReply(CmdDefine.BuildVirtualCmd("SPK"));
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }
                if (IsRun)
                {
                    EnqueueReply(CmdDefine.TaskDone);
                    if (checkcanpos)
                    {
                        System.Threading.Thread.Sleep(2000);
                        EnqueueReply(CmdDefine.BuildVirtualCmd("SSS07"));
                    }
                }
            }
            catch
            {
            }
            busystate = false;
        }
        /// <summary>
        /// Answers parameter and generic commands from the queue one per 100 ms, then sends
        /// TaskDone.
        /// </summary>
        private void BaseDisposal()
        {
            System.Threading.Thread.Sleep(100);
            try
            {
                while (IsRun && ExeQueue.Count > 0)
                {
                    string subcmd;
                    lock (exequeue) subcmd = ExeQueue.Dequeue();
                    if (subcmd.StartsWith("RC"))
                    {
                        // RC2A returns SRC2A followed by the stored value 0005; a key missing from
                        // the table gets no reply at all.
                        string scmpos = subcmd.Substring(2, 2);
                        if (scmparmdict.ContainsKey(scmpos))
                        {
                            string scmvalue = scmparmdict[scmpos];
                            EnqueueReply(CmdDefine.BuildVirtualCmd("S" + subcmd + scmvalue));
                        }
                    }
                    else if (subcmd.StartsWith("RD"))
                    {
                        EnqueueReply(CmdDefine.BuildVirtualCmd("S" + subcmd + sequenceparams));
                    }
                    else if (subcmd.StartsWith("XC"))
                    {
                        string scmpos = subcmd.Substring(2, 2);
                        string scmvalue = subcmd.Substring(4, 4);
                        if (scmparmdict.ContainsKey(scmpos))
                        {
                            // For example, XC2A0010 stores 0010 under 2A; unknown keys are not
                            // added, but the command is still echoed.
                            scmparmdict[scmpos] = scmvalue;
                        }
                        EnqueueReply(CmdDefine.BuildVirtualCmd("S" + subcmd));
                    }
                    else if (subcmd.StartsWith("WD"))
                    {
                        // Everything after WD becomes the payload that later RD commands return.
                        sequenceparams = subcmd.Substring(2);
                        EnqueueReply(CmdDefine.BuildVirtualCmd("S" + subcmd));
                    }
                    else if (subcmd.StartsWith("MN1"))
                    {
                        machinenumber = subcmd.Substring(3);
                        EnqueueReply(CmdDefine.BuildVirtualCmd("SMN"));
                    }
                    else
                    {
                        EnqueueReply(CmdDefine.BuildVirtualCmd("S" + subcmd));
                    }
                    System.Threading.Thread.Sleep(100);
                }
                if (IsRun)
                {
                    EnqueueReply(CmdDefine.TaskDone);
                }
            }
            catch
            {
            }
            busystate = false;
        }
        /// <summary>
        /// Turns queued DN/GT/DS commands into TP step replies and discards any other command. DN
        /// sets a two-character suffix that is kept for later groups; GT sets the position, adding
        /// a direction character when GT is five characters or fewer; DS supplies a seven-digit
        /// step count at offset 4. E.g. DN07, GT123 and DS..0040000 give TP12073 followed by
        /// 0015000, 0030000 and 0040000.
        /// </summary>
        private List<string> CreateBackStepCmds()
        {
            List<string> backstepcmds = new List<string>();
            string tieqi = "";
            string gongweistr = "";
            string prodirectstr = "";
            while (ExeQueue.Count > 0)
            {
                string lsubcmd;
                lock (exequeue) lsubcmd = ExeQueue.Dequeue();
                if (lsubcmd.StartsWith("DN"))
                {
                    tieqi = lsubcmd.Substring(2, 2);
                    continue;
                }
                else if (lsubcmd.StartsWith("GT"))
                {
                    gongweistr = lsubcmd.Substring(2, (lsubcmd.Length > 5 ? 3 : 2)) + tieqi;
                    prodirectstr = (lsubcmd.Length > 5) ? "" : (lsubcmd.Substring(4, 1));
                    continue;
                }
                else if (lsubcmd.StartsWith("DS"))
                {
                    // A DS with no preceding GT produces nothing; position and direction are
                    // cleared after each DS, but the DN suffix is not.
                    if (!string.IsNullOrEmpty(gongweistr))
                    {
                        int stepcount = int.Parse(lsubcmd.Substring(4, 7));
                        List<string> lsteps = SpiltStep(stepcount);
                        if (isspcmd)
                        {
                            // In SP mode, consecutive groups at the same position share one pair:
                            // the previous STC2 is removed instead of adding a new STC1.
                            if (backstepcmds.Count>0&&backstepcmds.Last().Contains("STC2"+gongweistr))//上一组动作不需要回溯
                            {
                                backstepcmds.RemoveAt(backstepcmds.Count - 1);
                            }
                            else
                            {
                                backstepcmds.Add(CmdDefine.BuildVirtualCmd("STC1" + gongweistr));
                            }
                        }
                        foreach (string bstep in lsteps)
                        {
                            backstepcmds.Add(CmdDefine.BuildVirtualCmd("TP" + gongweistr + prodirectstr + bstep));
                        }
                        if (isspcmd)
                        {
                            backstepcmds.Add(CmdDefine.BuildVirtualCmd("STC2" + gongweistr));
                        }
                    }
                    //清除旧的配置信息
                    gongweistr = "";
                    prodirectstr = "";
                    continue;
                }
            }
            return backstepcmds;
        }
        /// <summary>
        /// Returns cumulative targets, not increments: 40000 gives 0015000, 0030000 and 0040000;
        /// 30000 gives two entries; 0 gives an empty list, so no TP reply.
        /// </summary>
        private List<string> SpiltStep(int step)
        {
            List<string> ls = new List<string>();
            int spcount = step / MAXSTEP;
            int spsurplus = step % MAXSTEP;
            int curstep = 0;
            for (int i = 0; i < spcount; i++)
            {
                curstep = curstep + MAXSTEP;
                string bs = curstep.ToString("D7");
                ls.Add(bs);
            }
            if (spsurplus > 0)
            {
                curstep = curstep + spsurplus;
                string bs = curstep.ToString("D7");
                ls.Add(bs);
            }
            return ls;
        }
        /// <summary>
        /// Does nothing before the first Dispense run; the position is three characters when the
        /// command is longer than 20, else two.
        /// </summary>
        private void SetRepairCmd(string cmdstr)
        {
            if(dispensecmds==null)
            {
                return;
            }
            string gongweistr = cmdstr.Substring(2, cmdstr.Length > 20 ? 3 : 2);
            // Inserted in reverse, so STC1 ends up first at the head of the list.
            dispensecmds.Insert(0, CmdDefine.BuildVirtualCmd("STC2" + gongweistr));
            dispensecmds.Insert(0, CmdDefine.BuildVirtualCmd("STC1" + gongweistr));
        }
        #endregion
    }
}
