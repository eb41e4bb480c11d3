/*
 * Simulates a dispensing device over two string queues: the caller puts commands into the write
 * queue and reads every reply from the read queue. DriverRun polls the write queue every 10 ms. It
 * answers handshake and control commands at once, and it sets flags for the setting commands.
 * Other commands are stored in ExeQueue and acknowledged. HandBYE starts a background thread that
 * runs one routine, chosen by workmodel, over the stored commands and streams timed replies,
 * ending with TaskDone. The mode flags, busystate and myautoreset are shared between the polling
 * loop and that thread. Dispense waits on myautoreset until ContinueCmd or AbortCmd releases it.
 */
using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


namespace SollaTra.ColorExpert.Driver.VirtualDispenserManage
{
    internal class SingleSimultVirtualDriver:IVirtualDriver
    {
        /// <summary>
        /// Largest step count sent in one TP reply; SpiltStep breaks longer moves into chunks of
        /// this size.
        /// </summary>
        private const int MAXSTEP = 20000;
        private Queue<string> writequeue;
        private Queue<string> readqueue;
        /// <summary>
        /// Commands accepted while idle and kept here until HandBYE starts a routine that drains
        /// them.
        /// </summary>
        private Queue<string> exequeue;
        public bool IsRun { get; set; }
        /// <summary>
        /// Each queue property locks only while the field is read; the lock does not cover later
        /// use, so callers wrap Dequeue and Enqueue in their own lock on the field.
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
        /// <summary>
        /// Set while a routine runs. While it is true, new queued commands get HandBusy instead of
        /// HandACK. Each routine clears it at its end.
        /// </summary>
        private bool busystate;
        /// <summary>
        /// Cleared by PB03; when false, Dispense, Purge and ExhaustAir skip the SSS06 and SSS07
        /// messages.
        /// </summary>
        private bool checkcanpos = true;
        /// <summary>
        /// Set by an MR command. The next HandBYE then discards the stored commands instead of
        /// running them.
        /// </summary>
        private bool agitationstate;
        private bool suckbackstate;
        /// <summary>
        /// Set by HandSYN and cleared by ContinueCmd. While it is true, Dispense blocks after SSS06
        /// until myautoreset is signalled.
        /// </summary>
        private bool dispenseztstate;
        /// <summary>
        /// Selects the routine in ExecutCmds. WM and PK change it, and HandSYN puts it back to
        /// BaseCommand.
        /// </summary>
        private int workmodel = (int)WorkModel.BaseCommand;
        private string machinenumber;
        Thread execmdthread;
        MyAutoResetEvent myautoreset;
        public SingleSimultVirtualDriver(Queue<string> writequeue, Queue<string> readqueue)
        {
            this.writequeue = writequeue;
            this.readqueue = readqueue;
            this.exequeue = new Queue<string>();
            myautoreset = new MyAutoResetEvent();
            busystate = false;
            checkcanpos = true;
            suckbackstate = false;
            workmodel = (int)WorkModel.BaseCommand;
            IsRun = false;
            InitSCMParams();

        }

        /// <summary>
        /// Takes the three queue locks in the order write, read, exe, the same order FeedbackError
        /// uses. Each pass handles at most one command and then sleeps 10 ms. A `continue` skips
        /// that sleep, so the next command is read at once. An exception drops the current command
        /// and the loop goes on.
        /// </summary>
        public void DriverRun()
        {
            while (IsRun)
            {
                try
                {
                    lock (writequeue) lock (readqueue) lock (exequeue)
                    if (WriteQueue.Count > 0)
                    {
                        string cmd = WriteQueue.Dequeue();

                        // Handshake reset: restores the default flags, stops any running routine
                        // thread and acknowledges. Because dispenseztstate becomes true, the next
                        // Dispense waits for ContinueCmd.
                        if (cmd == CmdDefine.HandSYN)
                        {
                            checkcanpos = true;
                            suckbackstate = true;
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
                        else if (cmd == CmdDefine.AbortCmd)
                        {
                            // Clears pending and stored commands and signals Terminated, so a
                            // Dispense blocked in WaitOne returns early. The routine thread is
                            // then stopped and the device is marked idle.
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
                            // Releases a Dispense waiting in WaitOne and stops later dispenses
                            // from waiting again until HandSYN sets the flag once more.
                            dispenseztstate = false;
                            myautoreset.Set(WorkState.Continue);
                            ReadQueue.Enqueue(CmdDefine.HandACK);

                        }
                        else if (cmd == CmdDefine.HandIfOnline)
                        {
                            ReadQueue.Enqueue(CmdDefine.HandIsOnline);
                        }
                        else if (cmd == CmdDefine.HandBYE)
                        {
                            // Marks the device busy before acknowledging, so commands that arrive
                            // while the thread runs are refused.
                            busystate = true;
                            ReadQueue.Enqueue(CmdDefine.HandACK);
                            // Agitation run: the stored commands are dropped with no TaskDone, and
                            // the device goes idle at once.
                            if (agitationstate)
                            {
                                ExeQueue.Clear();
                                agitationstate = false;
                                busystate = false;
                                continue;
                            }
                            execmdthread = new Thread(ExecutCmds);
                            execmdthread.IsBackground = true;
                            execmdthread.Start();
                        }
                        else
                        {
                            // Drops the first character and the last three characters of the
                            // frame. For example, a 10-character command yields the 6 characters
                            // at positions 1 to 6.
                            string processcmd = cmd.Substring(1, cmd.Length - 4);
                            if(processcmd.StartsWith("WP"))
                            {
                                busystate = true;
                                // Keeps the frame minus its first three characters and last three
                                // characters as the parameter block that later RP queries return.
                                // The reply is ACK then TaskDone at once, whether or not the
                                // device is busy.
                                simultparam = cmd.Substring(3, cmd.Length - 6);
                                ReadQueue.Enqueue(CmdDefine.HandACK);
                                ReadQueue.Enqueue(CmdDefine.TaskDone);
                                busystate = false;
                                continue;
                            }
                            // VR and MN0 queries are answered directly, even while busy, with no
                            // ACK.
                            if (processcmd.StartsWith("VR"))
                            {
                                ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SVRSANAT00M030000"));
                                continue;
                            }
                            if (processcmd.StartsWith("MN0"))
                            {
                                ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SMN" +machinenumber));
                                continue;
                            }
                            // Setting commands change flags only and are never stored. For WM, the
                            // two digits after "WM" become the work model, so "WM03" gives 3.
                            if (!busystate)
                            {
                                if (processcmd == "PB03")
                                {
                                    checkcanpos = false;
                                }
                                else if (processcmd.StartsWith("MR"))
                                {
                                    agitationstate = true;
                                }
                                else if (processcmd.StartsWith("HX"))
                                {
                                    suckbackstate = true;
                                }
                                else if (processcmd.StartsWith("WM"))
                                {
                                    workmodel = int.Parse(processcmd.Substring(2, 2));
                                }
                                else
                                {
                                    // PK is stored and also switches the mode, so the following
                                    // HandBYE runs ExhaustAir.
                                    if (processcmd.StartsWith("PK"))
                                    {
                                        workmodel = (int)WorkModel.PipeClean;
                                    }
                                    ExeQueue.Enqueue(processcmd);
                                }
                                ReadQueue.Enqueue(CmdDefine.HandACK);
                            }
                            else
                            {
                                ReadQueue.Enqueue(CmdDefine.HandBusy);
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
        /// Performs the same teardown as AbortCmd, but replies with the given error code instead of
        /// HandACK.
        /// </summary>
        public void FeedbackError(string errorcode)
        {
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
            {

            }
        }

        /// <summary>
        /// Register values keyed by a two-character index. Only "60" and "61" exist, so RC and XC
        /// commands for other indices are not applied.
        /// </summary>
        private Dictionary<string, string> scmparmdict;
        /// <summary>
        /// Parameter block returned by RP, replaced by each WP command.
        /// </summary>
        private string simultparam;
        private void InitSCMParams()
        {
            machinenumber = "180619AH100001";
            scmparmdict = new Dictionary<string, string>();
            scmparmdict.Add("60", "0000");
            scmparmdict.Add("61", "0000");
            simultparam = "039160000FFFF1004106048340050110600000FFFF";

        }

        /// <summary>
        /// Runs on the background thread started by HandBYE. The workmodel value read at start
        /// picks one routine. Values other than the four listed fall back to BaseDisposal.
        /// </summary>
        private void ExecutCmds()
        {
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
        /// Flow: SSS06 if positions are checked, then an optional wait for ContinueCmd, then TP
        /// rounds 1 s apart, TaskDone, optional suck-back, and finally SSS07 after 2 s. A negative
        /// wait result returns before anything more is sent and skips the final busystate reset.
        /// </summary>
        private void Dispense()
        {
            Thread.Sleep(100);
            try
            {
                if (IsRun && checkcanpos)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));
                }
                if (dispenseztstate)
                {
                    myautoreset.WaitOne();
                    if (myautoreset.ReturnResult < 0)
                        return;
                }
                // Each inner list is one round. All channels' commands in a round are sent 10 ms
                // apart, and clearing IsRun stops the stream between commands.
                var totalcmds = CreateBackStepCmds();
                while (IsRun && totalcmds.Count > 0)
                {
                    Thread.Sleep(1000);
                    var exeexecmds = totalcmds.First();
                    totalcmds.RemoveAt(0);
                    while (IsRun && exeexecmds.Count > 0)
                    {
                        lock (readqueue) ReadQueue.Enqueue(exeexecmds.First());
                        exeexecmds.RemoveAt(0);
                        Thread.Sleep(10);
                    }
                }
                if (IsRun)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if (suckbackstate)
                    {
                        Thread.Sleep(500);
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.HandSuckBack);
                    }
                    // Cleared before the 2 s SSS07 delay, so new commands are accepted while that
                    // last message is pending.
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
        /// Same round streaming as Dispense, with no SSS06 or SSS07 messages and no Continue wait.
        /// </summary>
        private void Calibrator()
        {
            Thread.Sleep(100);
            try
            {
                var totalcmds = CreateBackStepCmds();
                while (IsRun && totalcmds.Count > 0)
                {
                    Thread.Sleep(1000);
                    var exeexecmds = totalcmds.First();
                    totalcmds.RemoveAt(0);
                    while (IsRun && exeexecmds.Count > 0)
                    {
                        lock (readqueue) ReadQueue.Enqueue(exeexecmds.First());
                        exeexecmds.RemoveAt(0);
                        Thread.Sleep(10);
                    }
                }
                if (IsRun)
                {
                    Thread.Sleep(50);
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if (suckbackstate)
                    {
                        Thread.Sleep(500);
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.HandSuckBack);
                    }
                }
            }
            catch
            {

            }
            busystate = false;
        }

        /// <summary>
        /// Same as Dispense, without the Continue wait.
        /// </summary>
        private void Purge()
        {
            Thread.Sleep(100);
            try
            {
                if (IsRun && checkcanpos)
                {
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SSS06"));
                }
                var totalcmds = CreateBackStepCmds();
                while (IsRun && totalcmds.Count > 0)
                {
                    Thread.Sleep(1000);
                    var exeexecmds = totalcmds.First();
                    totalcmds.RemoveAt(0);
                    while (IsRun && exeexecmds.Count > 0)
                    {
                        lock (readqueue) ReadQueue.Enqueue(exeexecmds.First());
                        exeexecmds.RemoveAt(0);
                        Thread.Sleep(10);
                    }
                }
                if (IsRun)
                {
                    Thread.Sleep(50);
                    lock (readqueue) ReadQueue.Enqueue(CmdDefine.TaskDone);
                    if (suckbackstate)
                    {
                        Thread.Sleep(500);
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.HandSuckBack);
                    }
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
        /// Only PK commands produce output. The two digits at positions 4 and 5 give the count of
        /// SPK replies, so "PK0003" sends three, 100 ms apart. Other stored commands are dequeued
        /// and ignored.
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
                while (IsRun && ExeQueue.Count > 0)
                {
                    Thread.Sleep(100);
                    string execmd;
                    lock (exequeue) execmd = ExeQueue.Dequeue();
                    if (execmd.StartsWith("PK"))
                    {
                        int pkcount = int.Parse(execmd.Substring(4, 2));
                        while (IsRun && (pkcount--) > 0)
                        {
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
        /// Replies to each stored command in order, 100 ms apart, then sends TaskDone.
        /// </summary>
        private void BaseDisposal()
        {
            Thread.Sleep(100);
            try
            {
                while (IsRun && ExeQueue.Count > 0)
                {
                    string execmd;
                    lock (exequeue) execmd = ExeQueue.Dequeue();
                    // RC reads the register named by characters 2 and 3, and an unknown index gets
                    // no reply. XC writes the four characters at positions 4 to 7, but only to a
                    // register that already exists, and echoes the command in both cases.
                    if (execmd.StartsWith("RC"))
                    {
                        string cmdindex = execmd.Substring(2, 2);
                        if (scmparmdict.ContainsKey(cmdindex))
                        {
                            var result = scmparmdict[cmdindex];
                            lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + execmd + result));
                        }
                    }
                    else if(execmd.StartsWith("RP"))
                    {
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SRP" +simultparam));
                    }
                    else if (execmd.StartsWith("XC"))
                    {
                        string cmdindex = execmd.Substring(2, 2);
                        string cmdparm = execmd.Substring(4, 4);
                        if (scmparmdict.ContainsKey(cmdindex))
                        {
                            scmparmdict[cmdindex] =cmdparm;
                        }
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + execmd));
                    }
                    else if (execmd.StartsWith("MN1"))
                    {
                        // Everything after "MN1" becomes the number that later MN0 queries return.
                        machinenumber = execmd.Substring(3);
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("SMN"));
                    }
                    else
                    {
                        lock (readqueue) ReadQueue.Enqueue(CmdDefine.BuildVirtualCmd("S" + execmd));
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
        /// Drains ExeQueue into per-channel move lists. A GT command names the channel with
        /// characters 2 and 3, and the next DS gives a seven-digit step count from position 4. A DS
        /// with no preceding GT, or for a channel already seen, is ignored. For example, GT01 with
        /// 45000 and GT02 with 15000 give rounds [TP01 0020000, TP02 0015000], [TP01 0040000],
        /// [TP01 0045000]. With no valid pair, Max throws on the empty dictionary, and the calling
        /// routine ends without TaskDone.
        /// </summary>
        private List<List<string>> CreateBackStepCmds()
        {
            List<List<string>> result = new List<List<string>>();
            Dictionary<string, List<string>> tempcmds = new Dictionary<string, List<string>>();
            string tempcmd = "";
            while (ExeQueue.Count > 0)
            {
                string strcmd;
                lock (exequeue) strcmd = ExeQueue.Dequeue();
                if (strcmd.StartsWith("GT"))
                {
                    tempcmd = strcmd.Substring(2, 2);
                }
                else if (strcmd.StartsWith("DS"))
                {
                    if (!String.IsNullOrEmpty(tempcmd)&& !tempcmds.ContainsKey(tempcmd))
                    {
                        Int32 stepnum = int.Parse(strcmd.Substring(4, 7));
                        var dscmds = SpiltStep(stepnum);
                        tempcmds.Add(tempcmd, dscmds);
                    }
                    // Resets after every DS, so each DS needs its own GT before it.
                    tempcmd = "";
                }
            }
            int maxcmdcount = tempcmds.Max(s => s.Value.Count);
            for (int i = 0; i < maxcmdcount; i++)
            {
                List<string> execcmds = new List<string>();
                foreach (var item in tempcmds)
                {
                    if (item.Value.Count > i)
                    {
                        execcmds.Add(CmdDefine.BuildVirtualCmd("TP" + item.Key + item.Value[i]));
                    }
                }
                result.Add(execcmds);
            }
            return result;
        }

        /// <summary>
        /// Returns cumulative positions in MAXSTEP chunks, each zero-padded to seven digits. For
        /// example, 45000 gives 0020000, 0040000 and 0045000, and 40000 gives 0020000 and 0040000.
        /// Zero gives an empty list, so that channel adds nothing to any round.
        /// </summary>
        private List<string> SpiltStep(Int32 step)
        {
            List<string> backsteps = new List<string>();
            Int32 fullback = step / MAXSTEP;
            Int32 lastback = step % MAXSTEP;
            int backsteptemp = 0;
            for (int i = 0; i < fullback; i++)
            {
                backsteptemp = backsteptemp + MAXSTEP;
                backsteps.Add(backsteptemp.ToString("D7"));
            }
            if (lastback > 0)
            {
                backsteptemp = backsteptemp + lastback;
                backsteps.Add(backsteptemp.ToString("D7"));
            }
            return backsteps;
        }


    }
}
