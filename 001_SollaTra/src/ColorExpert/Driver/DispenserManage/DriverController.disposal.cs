/*
 * Interprets every reply the device sends while a task runs. portmanage_CmdReceived is the single
 * entry point: it handles the handshake replies (resend, ACK, buffer overflow, online probe,
 * parity failure), advances the outgoing queue on each ACK, and then passes the reply to the
 * Disposal method that matches DriverTask. Each Disposal method treats TaskDone, busy and power-on
 * replies, S-prefixed status replies and E-prefixed errors, which all go to ErrorDisposal;
 * completion sets DriverTask to NoTask, often on a background action after a dialog answered
 * through MyAutoReset. The flags jobdonestate, cmdbyestate and suckstate are shared between these
 * methods to skip late or repeated replies and to wait for two events in either order.
 * portmanage_CommunicateError turns port failures and timeouts into job, init or shutdown
 * failures.
 */
using SollaTra.ColorExpert.Driver.CommunicateManage;
using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.DispenserCommand;
using SollaTra.ColorExpert.Driver.JobAnalysis;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;
using SollaTra.Common.Utility;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace SollaTra.ColorExpert.Driver.DispenserManage
{
    /// <summary>
    /// 机器控制器 - 命令处理部分
    /// </summary>
    internal partial class DriverController
    {
        /// <summary>
        /// 处理中断任务
        /// </summary>
        private void AbortDisposal(string receivedcmd)
        {
            // A failed job-done with code Abort is raised only if the job had not been reported
            // done yet and the interrupted task was a real job rather than idle or driver init;
            // the reply text is not used, so AbortJob can pass null.
            if (!this.jobdonestate && this.forwardtask != TaskType.NoTask && this.forwardtask != TaskType.InitDriver)
            {
                this.OnDriverJobDone(new DriverJobDoneEventArgs(false, false, this.CurrentDriverJob, "Abort", "Abort Job", null));
            }
            // Going through the setter also clears jobdonestate, ready for the next task.
            this.DriverTask = TaskType.NoTask;
        }
        /// <summary>
        /// 处理驱动驱动机初始化
        /// </summary>
        private void InitDriverDisposal(string receivedcmd)
        {
            // TaskDone counts only after BYE has been sent; the version reply stored earlier then
            // decides between success and DispenserModelMismatch for the configured SCM program
            // type.
            if (receivedcmd == CmdDefine.TaskDone)
            {
                // The response timer is stopped even when TaskDone arrives before BYE and is
                // otherwise ignored.
                this.portmanage.SetTimer(false, 3);
                if (!this.cmdbyestate) return;
                if (DriverCommon.AnalysisVersionCmd(this.scmversioncmd, this.driverconfig.SCMProgramType))
                {
                    this.OnDriverInitDone();
                }
                else
                {
                    this.OnDriverInitDone(DriverExceptionKeys.DispenserModelMismatch);
                }
                return;
            }
            else if (receivedcmd == CmdDefine.HandBusy || receivedcmd == CmdDefine.TurnOnPower)
            {
                this.portmanage.SetTimer(false, 3);
                // Busy or power-on replies end init with the matching key; OnDriverInitDone with a
                // code closes the port and scale unless only the driver was being initialised.
                this.OnDriverInitDone(receivedcmd == CmdDefine.HandBusy ? DriverExceptionKeys.DispenserBusy : DriverMessageKeys.TurnOnPower);
                return;
            }
            // Status replies carry S at index 1 and a three-letter code taken by ConvertCmd; a
            // reply shorter than two characters throws here, and the catch in
            // portmanage_CmdReceived drops the task.
            if (receivedcmd.Substring(1, 1) == "S")
            {
                switch (DriverCommon.ConvertCmd(receivedcmd, 3))
                {
                    case "SVR":
                        // The raw version reply is kept for the TaskDone check and saved to
                        // configuration; the suck-back setting is recomputed because for some
                        // types it depends on the SCM version.
                        this.scmversioncmd = receivedcmd;
                        this.SetSCMVersion();
                        this.SetSuckBackMoto();
                        // If the version reply comes before BYE has been sent, a synthetic ACK is
                        // fed through the reply handler, which sends the next queued command.
                        if (!this.cmdbyestate) this.portmanage_CmdReceived(this, new CmdReceivedEventArgs(CmdDefine.HandACK));
                        break;
                    case "SRC":
                        // SRC during init stores the default start parameter parsed by
                        // Analysis1ACmd into configuration.
                        this.driverconfig.DefStartParameter = DriverCommon.Analysis1ACmd(receivedcmd);
                        break;
                    case "SMN":
                        // SMN carries the machine number; like SVR it advances the queue with a
                        // synthetic ACK while BYE is still pending.
                        this.DoSMNCmd(receivedcmd);
                        if (!this.cmdbyestate) this.portmanage_CmdReceived(this, new CmdReceivedEventArgs(CmdDefine.HandACK));
                        break;
                    case "SPC":
                        // SPC replies are parsed and uploaded as driver parameters in every task
                        // state that handles them.
                        this.DoSPCCmd(receivedcmd);
                        break;
                    default:
                        break;
                }
                return;
            }
            else if (receivedcmd.Substring(1, 1) == " ")
            {
                // A reply with a blank at index 1 is rewritten into the SVR form: its first
                // character, SVR, then SAN for replies of 15 characters or fewer, then everything
                // from index 2; it is then treated as a version reply, but without a synthetic
                // ACK.
                this.scmversioncmd = receivedcmd.Substring(0, 1) + "SVR" + (receivedcmd.Length > 15 ? "" : "SAN") + receivedcmd.Substring(2);
                this.SetSCMVersion();
                this.SetSuckBackMoto();
                return;
            }
            else if (receivedcmd.Substring(1, 1) == "E")
            {
                // Error replies stop the timer and go to ErrorDisposal, which reports an init
                // failure for the InitDriver task.
                this.portmanage.SetTimer(false, 3);
                this.ErrorDisposal(receivedcmd);
                return;
            }
        }
        /// <summary>
        /// 处理驱动驱动机关机
        /// </summary>
        private void ShutdownDriverDisposal(string receivedcmd)
        {
            // TaskDone after BYE completes the shutdown, and OnDriverShutDown(true) closes the
            // port and the scale.
            if (receivedcmd == CmdDefine.TaskDone)
            {
                this.portmanage.SetTimer(false, 3);
                if (!this.cmdbyestate) return;
                this.OnDriverShutDown(true);
                return;
            }
            else if (receivedcmd == CmdDefine.HandBusy || receivedcmd == CmdDefine.TurnOnPower)
            {
                this.portmanage.SetTimer(false, 3);
                // Busy or power-on replies report a failed shutdown, which restores the task that
                // was active before shutdown began and leaves the driver initialised.
                this.OnDriverShutDown(false, receivedcmd == CmdDefine.HandBusy ? DriverExceptionKeys.DispenserBusy : DriverMessageKeys.TurnOnPower);
                return;
            }
            if (receivedcmd.Substring(1, 1) == "S")
            {
                switch (DriverCommon.ConvertCmd(receivedcmd, 3))
                {
                    case "SSS":
                        var status = 0;
                        var postion = 0;
                        DriverCommon.AnalysisSensorCmd(receivedcmd, ref status, ref postion);
                        // Status 1 during shutdown shows an error notice with no text and drops
                        // the task to NoTask without a shutdown-done event.
                        switch (status)
                        {
                            case 1: //光电门遮挡：需要提示用户需要关门.
                                this.portmanage.SetTimer(false, 3);
                                if (this.DriverInformation != null)
                                    this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.NoButton, "", "", this.CurrentDriverJob));
                                this.DriverTask = TaskType.NoTask;
                                break;
                            // Status 22 at position 0 only shows the E46;E48 notice while shutdown
                            // keeps waiting for TaskDone.
                            case 22:
                                //撞止挡;
                                if (postion == 0 && this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E46;E48", "", this.CurrentDriverJob));
                                break;
                        }
                        break;
                    case "SPC":
                        this.DoSPCCmd(receivedcmd);
                        break;
                    default:
                        break;
                }
                return;
            }
            else if (receivedcmd.Substring(1, 1) == "E")
            {
                this.portmanage.SetTimer(false, 3);
                this.ErrorDisposal(receivedcmd);
                return;
            }
        }
        /// <summary>
        /// 处理配液命令
        /// </summary>
        private void DispenseDisposal(string receivedcmd)
        {
            // TaskDone ends the current sub-job; it is ignored before BYE has been sent or after
            // the job was already reported done.
            if (receivedcmd == CmdDefine.TaskDone)
            {
                this.portmanage.SetTimer(false, 3);
                if (!this.cmdbyestate || this.jobdonestate) return;
                var job = this.CurrentDriverJob as DispenseJob;
                // The remaining amounts are booked and reported before the job-done event, so
                // progress matches what the device finished.
                this.DoDispenseDoneAmount(job);
                // The last sub-job completes the whole job; an earlier sub-job is moved from
                // SubJobs to CacheSubJobs and the job returns to Waiting, so SubJobs[0] becomes
                // the next sub-job.
                if (job.SubJobs[0].IsLastSubJob)
                {
                    // The dispense counter moves once per job, at its last sub-job; without a
                    // suck-back motor IsSuckBackDone is set here because HandSuckBack replies are
                    // ignored in that case.
                    this.DoDispensedTimes();
                    if (!this.suckbackmoto) this.IsSuckBackDone = true;
                    this.OnDriverJobDone(new DriverJobDoneEventArgs(true, false, job));
                    CommUtility.WriteInfoLog(@"Track Log: The dispense completed event has been triggered.");
                    // The move-can dialog gets a Can Moved button only when CheckCanPostion is not
                    // 1; with can sensing, status 3 at a non-zero position reports the removal
                    // instead.
                    if (this.isdisplaycantips)
                    {
                        var dialogmessage = CommUtility.TranslateInformation(DriverMessageKeys.MoveGoCan);
                        if (this.DriverInformation != null) 
                            this.DriverInformation(this, new DriverInformationEventArgs(true, !(this.driverconfig.CheckCanPostion == 1), this.DispenserCode, NoticeType.MoveCan, this.driverconfig.CheckCanPostion == 1 ? ButtonType.NoButton : ButtonType.CanMovedButton, DriverMessageKeys.MoveGoCan, dialogmessage, job));
                        CommUtility.WriteInfoLog(@"Track Log: Indicates that the bucket removal event has been triggered.");
                    }
                    // Without can sensing the task is finished on a background action that first
                    // waits for the Can Moved answer when the dialog was shown; with sensing,
                    // status 3 at a non-zero position finishes it.
                    if (this.driverconfig.CheckCanPostion != 1)
                    {
                        DriverCommon.AsyncExecuteAction(() =>
                        {
                            if(this.isdisplaycantips)
                            {
                                this.myautoreset.WaitOne();
                                // A negative ReturnResult returns without changing DriverTask, so
                                // the task stays open.
                                if (this.myautoreset.ReturnResult < 0) return;
                            }
                            // The canister level check after a dispense runs only for standalone
                            // use (IsInterface 0) with CheckColorAfterDispense 1, and it only
                            // warns with an OK button.
                            if (DispensersConfig.Instance.IsInterface == 0 && DispensersConfig.Instance.CheckColorAfterDispense == 1)
                            {
                                var checklevel = DriverCommon.CheckCanisterLevel(this.driverconfig);
                                if (!string.IsNullOrEmpty(checklevel))
                                {
                                    var temp = this.DispenserCode + ":" + string.Format(CommUtility.TranslateInformation(DriverValidKeys.LowerThanWarn), checklevel);
                                    if (this.DriverInformation != null)
                                        this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.OkButton, DriverValidKeys.LowerThanWarn, temp, job));
                                }
                            }
                            if (!this.suckbackmoto)
                            {
                                this.DriverTask = TaskType.NoTask;
                                return;
                            }
                            // With a suck-back motor the task ends only after the suck-back reply
                            // too: TaskDone first gives 0+2=2 and the later reply makes 3; the
                            // reply first gives 1 and this line makes 3.
                            this.suckstate += 2;
                            if (this.suckstate == 3)
                            {
                                this.suckstate = 0;
                                this.DriverTask = TaskType.NoTask;
                            }
                        });
                    }
                }
                else
                {
                    // For an intermediate sub-job without can sensing the finished sub-job is
                    // cached once the suck-back step (if any) is also done, and laserstate is
                    // cleared so the next sub-job's ACK runs the laser step again.
                    if (this.driverconfig.CheckCanPostion != 1)
                    {
                        if (!this.suckbackmoto)
                        {
                            job.CacheSubJobs.Add(job.SubJobs[0]);
                            job.SubJobs.RemoveAt(0);
                            job.JobState = JobState.Waiting;
                            this.laserstate = false;
                            this.DriverTask = TaskType.NoTask;
                            return;
                        }
                        this.suckstate += 2;
                        if (this.suckstate == 3)
                        {
                            this.suckstate = 0;
                            job.CacheSubJobs.Add(job.SubJobs[0]);
                            job.SubJobs.RemoveAt(0);
                            job.JobState = JobState.Waiting;
                            this.laserstate = false;
                            this.DriverTask = TaskType.NoTask;
                            return;
                        }
                    }
                    else
                    {
                        // Sequence types with can sensing: a non-integrated job stops after each
                        // sub-job; jobdonestate is set first so that AbortDisposal raises no
                        // failure event, then an abort command is sent.
                        if (this.driverconfig.DispenserType == DispenserType.SingleSequenceDispense || this.driverconfig.DispenserType == DispenserType.DoubleSequenceDispense)
                        {
                            job.CacheSubJobs.Add(job.SubJobs[0]);
                            job.SubJobs.RemoveAt(0);
                            job.JobState = JobState.Waiting;
                            if (!job.Integrated)
                            {
                                this.jobdonestate = true;
                                this.AbortJob();
                                return;
                            }
                            // An integrated job only ends the task here, without an abort.
                            this.DriverTask = TaskType.NoTask;
                        }
                        else
                        {
                            // Other types with can sensing cache the sub-job directly, or join
                            // with the suck-back reply through suckstate first.
                            if (!this.suckbackmoto)
                            {
                                job.CacheSubJobs.Add(job.SubJobs[0]);
                                job.SubJobs.RemoveAt(0);
                                job.JobState = JobState.Waiting;
                                this.DriverTask = TaskType.NoTask;
                                return;
                            }
                            this.suckstate += 2;
                            if (this.suckstate == 3)
                            {
                                this.suckstate = 0;
                                job.CacheSubJobs.Add(job.SubJobs[0]);
                                job.SubJobs.RemoveAt(0);
                                job.JobState = JobState.Waiting;
                                this.DriverTask = TaskType.NoTask;
                            }
                        }
                    }
                }
                return;
            }
            else if (receivedcmd == CmdDefine.HandSuckBack)
            {
                // HandSuckBack counts only with a suck-back motor; it sets IsSuckBackDone and adds
                // 1 only from 0 or 2, so a repeated reply cannot add twice.
                if (this.suckbackmoto)
                {
                    this.portmanage.SetTimer(false, 3);
                    this.IsSuckBackDone = true;
                    if (this.suckstate == 0 || this.suckstate == 2) this.suckstate++;
                    if (this.suckstate == 3)
                    {
                        this.suckstate = 0;
                        var job = this.CurrentDriverJob as DispenseJob;
                        // For the last sub-job the job-done event was already raised at TaskDone,
                        // so only the task is closed here; other sub-jobs are cached as at
                        // TaskDone.
                        if (!job.SubJobs[0].IsLastSubJob)
                        {
                            job.CacheSubJobs.Add(job.SubJobs[0]);
                            job.SubJobs.RemoveAt(0);
                            job.JobState = JobState.Waiting;
                            this.laserstate = false;
                        }
                        this.DriverTask = TaskType.NoTask;
                    }
                }
                return;
            }
            else if (receivedcmd == CmdDefine.HandBusy || receivedcmd == CmdDefine.TurnOnPower)
            {
                this.portmanage.SetTimer(false, 3);
                // Busy or power-on handling can wait on a dialog, so it runs on a background
                // action instead of inside this handler.
                DriverCommon.AsyncExecuteAction(() =>
                {
                    this.DoBusyOrOnPower(receivedcmd == CmdDefine.HandBusy);
                });
                return;
            }
            else if (receivedcmd.Substring(1, 2) == "TP" || receivedcmd.Substring(1, 2) == "TB")
            {
                // TP and TB progress replies are turned into progress only when the scale does not
                // drive the dispense (WeighingEnable not 1, weighing shielded, or the service temp
                // configuration); otherwise STC replies carry the weights.
                if (this.driverconfig.WeighingEnable != 1 || this.shieldweight || Configuration.IsServiceTmpConfig)
                {
                    var dispenseprogress = DriverCommon.AnalysisBackStepCmd(receivedcmd, this.driverconfig, this.jobanalysis, this.CurrentDriverJob as DispenseJob);
                    if (this.DispenseProgress != null)
                        this.DispenseProgress(this, new DispenseProgressEventArgs(this.CurrentDriverJob as DispenseJob, dispenseprogress));
                }
            }
            else if (receivedcmd.Substring(1, 1) == "S")
            {
                switch (DriverCommon.ConvertCmd(receivedcmd, 3))
                {
                    case "SSS":
                        var status = 0;
                        var postion = 0;
                        DriverCommon.AnalysisSensorCmd(receivedcmd, ref status, ref postion);
                        switch (status)
                        {
                            case 1: //光电门遮挡：需要提示用户需要关门.
                                this.portmanage.SetTimer(false, 3);
                                // Status 1 ends the task when E12 is not in the retry list, or at
                                // position 0 when E11 is not, and only after the batch was fully
                                // sent or the job already finished.
                                if (((postion == 0 && !this.driverconfig.CheckReTryDispense("E11")) || !this.driverconfig.CheckReTryDispense("E12")) && (this.cmdbyestate || this.jobdonestate))
                                {
                                    if (this.DriverInformation != null)
                                        this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.NoButton, "", "", this.CurrentDriverJob));
                                    this.DriverTask = TaskType.NoTask;
                                }
                                break;
                            // Status 2 at position 0 only shows the E12 notice, and only when door
                            // tips are enabled.
                            case 2:
                                if (postion == 0 && this.driverconfig.ShowDoorOpendTips == 1)
                                    if (this.DriverInformation != null)
                                        this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E12", "", this.CurrentDriverJob));
                                break;
                            case 3:
                                // Status 3 at position 0 with can sensing shows the put-can
                                // notice, marks the can as in place and tares an external scale.
                                if (postion == 0)
                                {
                                    if (this.driverconfig.CheckCanPostion == 1)
                                    {
                                        if (this.DriverInformation != null)
                                            this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.PutCan, ButtonType.NoButton, DriverMessageKeys.PleasePutCan, "", this.CurrentDriverJob));
                                        this.canstate = true;
                                        this.DoThrowTare();
                                        // With prefill or product checking, the first sub-job or
                                        // an integrated job of a Dispense job waits for a barcode
                                        // scan: the timer is stopped and the method returns before
                                        // the laser step.
                                        if (this.driverconfig.PrefillCanChecked == 1 || this.driverconfig.ProductChecked == 1)
                                        {
                                            var job = this.CurrentDriverJob as DispenseJob;
                                            if(job.SubJobs[0].IsFirstSubJob || job.Integrated)
                                            {
                                                if (job.JobType == JobType.Dispense)
                                                {
                                                    this.portmanage.SetTimer(false, 3);
                                                    var dialogmessage = CommUtility.TranslateInformation(DriverMessageKeys.PleaseScanBarcode);
                                                    if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.CanPutButton, DriverMessageKeys.PleaseScanBarcode, dialogmessage, this.CurrentDriverJob));
                                                    return;
                                                }
                                            }
                                        }
                                        // Only non-sequence types go on through DoLaserPos here;
                                        // sequence types get no continue from this branch.
                                        if (this.driverconfig.DispenserType != DispenserType.SingleSequenceDispense && this.driverconfig.DispenserType != DispenserType.DoubleSequenceDispense)
                                            this.DoLaserPos();
                                    }
                                }
                                else
                                {
                                    // Status 3 at a non-zero position, with can sensing and the
                                    // last sub-job done, reports the can removal and finishes the
                                    // task on a background action, joining with the suck-back
                                    // reply through suckstate as at TaskDone.
                                    this.portmanage.SetTimer(false, 3);
                                    if (this.driverconfig.CheckCanPostion == 1 && this.jobdonestate && (this.CurrentDriverJob as DispenseJob).SubJobs[0].IsLastSubJob)
                                    {
                                        if (this.DriverInformation != null) 
                                            this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.MoveCan, ButtonType.NoButton, DriverMessageKeys.MoveGoCan, "", this.CurrentDriverJob));
                                        this.canstate = false;
                                        DriverCommon.AsyncExecuteAction(() =>
                                        {
                                            if (DispensersConfig.Instance.IsInterface == 0 && DispensersConfig.Instance.CheckColorAfterDispense == 1)
                                            {
                                                var checklevel = DriverCommon.CheckCanisterLevel(this.driverconfig);
                                                if (!string.IsNullOrEmpty(checklevel))
                                                {
                                                    var temp = this.DispenserCode + ":" + string.Format(CommUtility.TranslateInformation(DriverValidKeys.LowerThanWarn), checklevel);
                                                    if (this.DriverInformation != null)
                                                        this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.OkButton, DriverValidKeys.LowerThanWarn, temp, this.CurrentDriverJob));
                                                }
                                            }
                                            if (!this.suckbackmoto)
                                            {
                                                this.DriverTask = TaskType.NoTask;
                                                return;
                                            }
                                            this.suckstate += 2;
                                            if (this.suckstate == 3)
                                            {
                                                this.suckstate = 0;
                                                this.DriverTask = TaskType.NoTask;
                                            }
                                        });
                                    }
                                }
                                break;
                            case 4:
                                if (postion == 0)
                                {
                                    //计量杯提示
                                    if (this.DriverInformation != null)
                                        this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, DriverMessageKeys.PleasePutCanister + ";E22", "SSS08", this.CurrentDriverJob));
                                    // In the semiautomatic single-position double-car setup
                                    // without can sensing, the laser step runs once after BYE has
                                    // been sent; laserstate stops it from running twice for the
                                    // same sub-job.
                                    if (!this.laserstate && this.cmdbyestate && this.driverconfig.CheckCanPostion != 1 && this.driverconfig.SinglePosFlag == 1 && this.driverconfig.Semiautomatic == 1 && this.driverconfig.DispenserType == DispenserType.DoubleCarDispense)
                                    {
                                        this.laserstate = true;
                                        this.DoLaserPos();
                                    }
                                }
                                else
                                {
                                    if (this.DriverInformation != null)
                                        this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "SSS09", "SSS09", this.CurrentDriverJob));
                                    // The canister prompt appears only in that double-car setup
                                    // and when the bucket reminder is enabled or the service temp
                                    // configuration is in use; it names the first canister of
                                    // SubJobs[0] and, if another sub-job follows, that of
                                    // SubJobs[1].
                                    if (this.driverconfig.SinglePosFlag == 1 && this.driverconfig.Semiautomatic == 1 && this.driverconfig.DispenserType == DispenserType.DoubleCarDispense && (Configuration.IsServiceTmpConfig || MixingCabinetsConfig.Instance.ShowBucketReminder == 1))
                                    {
                                        var curjob = this.CurrentDriverJob as DispenseJob;
                                        var errortext = string.Format(CommUtility.TranslateInformation(DriverMessageKeys.PleasePutCanister), curjob.SubJobs[0].ColorIngredients[0].CanisterId);
                                        if (curjob.SubJobs.Count > 1) errortext += "\r\n" + string.Format(CommUtility.TranslateInformation(DriverMessageKeys.PrepareNextCanister), curjob.SubJobs[1].ColorIngredients[0].CanisterId);
                                        if (this.DriverInformation != null)
                                            this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.AbortButton, DriverMessageKeys.PleasePutCanister, errortext, this.CurrentDriverJob));
                                    }
                                }
                                break;
                            case 13:
                                //坛子望门
                                if (postion == 0 && this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E26", "", this.CurrentDriverJob));
                                break;
                            case 22:
                                //撞止挡
                                if (postion == 0 && this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E46;E48", "", this.CurrentDriverJob));
                                break;
                        }
                        break;
                    // SGT updates the position used by GetCurrentCanId and by the canister lookup
                    // for E41 errors.
                    case "SGT":
                        //SGT-90:返回设备当前动作的瓶子号,0表示当前无动作
                        this.jobanalysis.CurrentPosId = DriverCommon.AnalysisSGTCmd(receivedcmd, this.driverconfig);
                        break;
                    case "SVC":
                    case "SVI":
                        // SVC and SVI replies walk DispenseAnalysisInfos in order, one entry per
                        // reply; a negative index is set to 0 without reporting, and replies past
                        // the end are ignored. Example: with 3 entries, three replies report
                        // entries 0, 1 and 2.
                        if (this.jobanalysis.CurrentIndex < 0) { this.jobanalysis.CurrentIndex = 0; return; }
                        if (this.jobanalysis.CurrentIndex >= this.jobanalysis.DispenseAnalysisInfos.Count) return;
                        //反馈颜色瓶子的真实配液量
                        var analysisinfo = this.jobanalysis.DispenseAnalysisInfos[this.jobanalysis.CurrentIndex];
                        // The reported amount is the analysed CurrentAmount of that entry, booked
                        // to the ingredient found by task id and canister.
                        var ingred = DriverCommon.UpdateCurrentAmount(analysisinfo.TaskId, analysisinfo.CanisterId, analysisinfo.CurrentAmount, this.driverconfig, this.CurrentDriverJob as DispenseJob);
                        var dispenseprogress = new Dictionary<string, double>();
                        dispenseprogress.Add(ingred.DisplayComponentCode, analysisinfo.CurrentAmount);
                        if (this.DispenseProgress != null) this.DispenseProgress(this, new DispenseProgressEventArgs(this.CurrentDriverJob as DispenseJob, dispenseprogress));
                        this.jobanalysis.CurrentIndex++;
                        break;
                    case "SPC":
                        this.DoSPCCmd(receivedcmd);
                        break;
                    case "STC":
                        // STC replies drive weighing only with WeighingEnable 1, weighing not
                        // shielded and outside the service temp configuration; result key 1 tares
                        // and key 2 weighs, both on a background action because they wait for the
                        // scale.
                        if (this.driverconfig.WeighingEnable == 1 && !this.shieldweight && !Configuration.IsServiceTmpConfig)
                        {
                            DriverCommon.AsyncExecuteAction(() =>
                            {
                                var result = DriverCommon.AnalysisSTCCmd(receivedcmd, this.driverconfig, this.CurrentDriverJob as DispenseJob);
                                switch (result.Key)
                                {
                                    case 1:
                                        this.DoThrowTare(result.Value);
                                        break;
                                    case 2:
                                        this.DoScaleWeight(result.Value);
                                        break;
                                    default:
                                        CommUtility.WriteSystemLog("Analysis STC command error.");
                                        break;
                                }
                            });
                        }
                        break;
                    default:
                        break;
                }
                return;
            }
            else if (receivedcmd.Substring(1, 1) == "E")
            {
                // Errors stop the timer; ErrorDisposal then chooses between a dialog and a failed
                // job.
                this.portmanage.SetTimer(false, 3);
                this.ErrorDisposal(receivedcmd);
                return;
            }
        }
        /// <summary>
        /// 处理校色命令
        /// </summary>
        private void CalibratingDisposal(string receivedcmd)
        {
            // Calibration and verification finish on TaskDone after BYE with a success event, then
            // close the task, waiting for the suck-back reply through suckstate when a suck-back
            // motor is present.
            if (receivedcmd == CmdDefine.TaskDone)
            {
                this.portmanage.SetTimer(false, 3);
                if (!this.cmdbyestate || this.jobdonestate) return;
                // The job-done event comes before the suck-back wait, so jobdonestate is already
                // true while the suck-back reply is still awaited.
                this.OnDriverJobDone(new DriverJobDoneEventArgs(true, false, this.CurrentDriverJob));
                if (!this.suckbackmoto)
                {
                    this.DriverTask = TaskType.NoTask;
                    return;
                }
                this.suckstate += 2;
                if (this.suckstate == 3)
                {
                    this.suckstate = 0;
                    this.DriverTask = TaskType.NoTask;
                }
                return;
            }
            else if (receivedcmd == CmdDefine.HandSuckBack)
            {
                if (this.suckbackmoto)
                {
                    this.portmanage.SetTimer(false, 3);
                    // Adds 1 only from 0 or 2, so the order of TaskDone and suck-back does not
                    // matter and a repeated suck-back reply adds nothing.
                    if (this.suckstate == 0 || this.suckstate == 2) this.suckstate++;
                    if (this.suckstate == 3)
                    {
                        this.suckstate = 0;
                        this.DriverTask = TaskType.NoTask;
                    }
                }
                return;
            }
            else if (receivedcmd == CmdDefine.HandBusy || receivedcmd == CmdDefine.TurnOnPower)
            {
                this.portmanage.SetTimer(false, 3);
                DriverCommon.AsyncExecuteAction(() =>
                {
                    this.DoBusyOrOnPower(receivedcmd == CmdDefine.HandBusy);
                });
                return;
            }
            else if (receivedcmd.Substring(1, 1) == "S")
            {
                switch (DriverCommon.ConvertCmd(receivedcmd, 3))
                {
                    case "SSS":
                        var status = 0;
                        var postion = 0;
                        DriverCommon.AnalysisSensorCmd(receivedcmd, ref status, ref postion);
                        switch (status)
                        {
                            case 1: //光电门遮挡：需要提示用户需要关门.
                                this.portmanage.SetTimer(false, 3);
                                // Status 1 ends the task only after the batch was fully sent or
                                // the job had finished.
                                if (this.cmdbyestate || this.jobdonestate)
                                {
                                    if (this.DriverInformation != null)
                                        this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.NoButton, "", "", this.CurrentDriverJob));
                                    this.DriverTask = TaskType.NoTask;
                                }
                                break;
                            case 2:
                                if (postion == 0 && this.driverconfig.ShowDoorOpendTips == 1)
                                    if (this.DriverInformation != null)
                                        this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E12", "", this.CurrentDriverJob));
                                break;
                            case 4:
                                if (postion == 0)
                                {
                                    if (this.DriverInformation != null)
                                        this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, DriverMessageKeys.PleasePutCanister + ";E22", "SSS08", this.CurrentDriverJob));
                                }
                                else
                                {
                                    // In the semiautomatic single-position double-car setup, a
                                    // non-zero position asks for the job's canister by id.
                                    if (this.driverconfig.SinglePosFlag == 1 && this.driverconfig.Semiautomatic == 1 && this.driverconfig.DispenserType == DispenserType.DoubleCarDispense)
                                    {
                                        var errortext = string.Format(CommUtility.TranslateInformation(DriverMessageKeys.PleasePutCanister), (this.CurrentDriverJob as CalibratorJob).CanisterId);
                                        if (this.DriverInformation != null)
                                            this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, DriverMessageKeys.PleasePutCanister, errortext, this.CurrentDriverJob));
                                    }
                                }
                                break;
                            case 13:
                                if (postion == 0 && this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E26", "", this.CurrentDriverJob));
                                break;
                            case 22:
                                if (postion == 0 && this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E46;E48", "", this.CurrentDriverJob));
                                break;
                        }
                        break;
                    case "SGT":
                        //SGT-90:返回设备当前动作的瓶子号,0表示当前无动作
                        var calpos = DriverCommon.AnalysisSGTCmd(receivedcmd, this.driverconfig);
                        // The position is kept for the canister lookup on E41 errors during
                        // calibration.
                        this.jobanalysis.CurrentPosId = calpos;
                        break;
                    case "SPC":
                        DoSPCCmd(receivedcmd);
                        break;
                    default:
                        break;
                }
                return;
            }
            else if (receivedcmd.Substring(1, 1) == "E")
            {
                this.portmanage.SetTimer(false, 3);
                this.ErrorDisposal(receivedcmd);
                return;
            }
        }
        /// <summary>
        /// 处理清洗命令
        /// </summary>
        private void PurgeDisposal(string receivedcmd)
        {
            if (receivedcmd == CmdDefine.TaskDone)
            {
                this.portmanage.SetTimer(false, 3);
                // Ignored before BYE or after a job-done event for this purge.
                if (!this.cmdbyestate || this.jobdonestate) return;
                // On success the canister amounts are updated from the purge analysis, and the
                // last-dispense time is saved for each channel whose canister and position were
                // purged.
                DriverCommon.UpdateCurrentAmounts(this.jobanalysis.PurgeAnalysisInfos, this.driverconfig);
                var canisters = this.driverconfig.Channels.ChannelSet.Where(s => this.jobanalysis.PurgeAnalysisInfos.Exists(p => p.CanisterId == s.CanisterId && p.PosId == s.Pos)).ToList();
                this.driverconfig.Channels.SaveLastDispenseTimes(canisters, DateTime.Now);
                var successp = new DriverJobDoneEventArgs(true, false, this.CurrentDriverJob);
                // The purge analysis list travels with the success event as ExtraPrams.
                successp.ExtraPrams = this.jobanalysis.PurgeAnalysisInfos;
                this.OnDriverJobDone(successp);
                // The move-can dialog for purges depends on DisplayPutOrMoveDialog only, not on
                // the dispense job's can-tips setting.
                if (DispensersConfig.Instance.DisplayPutOrMoveDialog == 1)
                {
                    var dialogmessage = CommUtility.TranslateInformation(DriverMessageKeys.MoveGoCan);
                    if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, !(this.driverconfig.CheckCanPostion == 1), this.DispenserCode, NoticeType.MoveCan, this.driverconfig.CheckCanPostion == 1 ? ButtonType.NoButton : ButtonType.CanMovedButton, DriverMessageKeys.MoveGoCan, dialogmessage, this.CurrentDriverJob));
                }
                // Without can sensing the task ends on a background action after the dialog
                // answer, joining with the suck-back reply; with sensing, status 3 at a non-zero
                // position ends it.
                if (this.driverconfig.CheckCanPostion != 1)
                {
                    DriverCommon.AsyncExecuteAction(() =>
                    {
                        if (DispensersConfig.Instance.DisplayPutOrMoveDialog == 1)
                        {
                            this.myautoreset.WaitOne();
                            if (this.myautoreset.ReturnResult < 0) return;
                        }
                        if (!this.suckbackmoto)
                        {
                            this.DriverTask = TaskType.NoTask;
                            return;
                        }
                        this.suckstate += 2;
                        if (this.suckstate == 3)
                        {
                            this.suckstate = 0;
                            this.DriverTask = TaskType.NoTask;
                        }
                    });
                }
                return;
            }
            else if (receivedcmd == CmdDefine.HandSuckBack)
            {
                if (this.suckbackmoto)
                {
                    this.portmanage.SetTimer(false, 3);
                    if (this.suckstate == 0 || this.suckstate == 2) this.suckstate++;
                    if (this.suckstate == 3)
                    {
                        this.suckstate = 0;
                        this.DriverTask = TaskType.NoTask;
                    }
                }
                return;
            }
            else if (receivedcmd == CmdDefine.HandBusy || receivedcmd == CmdDefine.TurnOnPower)
            {
                this.portmanage.SetTimer(false, 3);
                DriverCommon.AsyncExecuteAction(() =>
                {
                    this.DoBusyOrOnPower(receivedcmd == CmdDefine.HandBusy);
                });
                return;
            }
            else if (receivedcmd.Substring(1, 1) == "S")
            {
                switch (DriverCommon.ConvertCmd(receivedcmd, 3))
                {
                    case "SSS":
                        var status = 0;
                        var postion = 0;
                        DriverCommon.AnalysisSensorCmd(receivedcmd, ref status, ref postion);
                        switch (status)
                        {
                            case 1: //光电门遮挡：需要提示用户需要关门.
                                this.portmanage.SetTimer(false, 3);
                                // Status 1 ends the task only after the batch was fully sent or
                                // the job finished.
                                if (this.cmdbyestate || this.jobdonestate)
                                {
                                    if (this.DriverInformation != null)
                                        this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.NoButton, "", "", this.CurrentDriverJob));
                                    this.DriverTask = TaskType.NoTask;
                                }
                                break;
                            case 2:
                                if (postion == 0 && this.driverconfig.ShowDoorOpendTips == 1)
                                    if (this.DriverInformation != null)
                                        this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E12", "", this.CurrentDriverJob));
                                break;
                            case 3:
                                if (postion == 0)
                                {
                                    if (this.driverconfig.CheckCanPostion == 1)
                                    {
                                        if (this.DriverInformation != null) 
                                            this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.PutCan, ButtonType.NoButton, DriverMessageKeys.PleasePutCan, "", this.CurrentDriverJob));
                                        this.canstate = true;
                                    }
                                }
                                else
                                {
                                    this.portmanage.SetTimer(false, 3);
                                    // Can removal finishes the purge only when the device senses
                                    // the can position; it then joins with the suck-back reply
                                    // through suckstate.
                                    if (this.driverconfig.CheckCanPostion != 1) break;
                                    if (this.DriverInformation != null) 
                                        this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.MoveCan, ButtonType.NoButton, DriverMessageKeys.MoveGoCan, "", this.CurrentDriverJob));
                                    this.canstate = false;
                                    if (!this.suckbackmoto)
                                    {
                                        this.DriverTask = TaskType.NoTask;
                                        break;
                                    }
                                    this.suckstate += 2;
                                    if (this.suckstate == 3)
                                    {
                                        this.suckstate = 0;
                                        this.DriverTask = TaskType.NoTask;
                                    }
                                }
                                break;
                            case 13:
                                if (postion == 0 && this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E26", "", this.CurrentDriverJob));
                                break;
                            case 22:
                                if (postion == 0 && this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E46;E48", "", this.CurrentDriverJob));
                                break;
                        }
                        break;
                    case "SGT":
                        //SGT-90:返回设备当前动作的瓶子号,0表示当前无动作
                        var purgepos = DriverCommon.AnalysisSGTCmd(receivedcmd, this.driverconfig);
                        this.jobanalysis.CurrentPosId = purgepos;
                        break;
                    case "SPC":
                        DoSPCCmd(receivedcmd);
                        break;
                    default:
                        break;
                }
                return;
            }
            else if (receivedcmd.Substring(1, 1) == "E")
            {
                this.portmanage.SetTimer(false, 3);
                this.ErrorDisposal(receivedcmd);
                return;
            }
        }
        /// <summary>
        /// 处理吹气命令
        /// </summary>
        private void ExhaustAirDisposal(string receivedcmd)
        {
            // Exhaust air has no suck-back step: completion waits only for the move-can dialog
            // when it is shown.
            if (receivedcmd == CmdDefine.TaskDone)
            {
                this.portmanage.SetTimer(false, 3);
                if (!this.cmdbyestate || this.jobdonestate) return;
                this.OnDriverJobDone(new DriverJobDoneEventArgs(true, false, this.CurrentDriverJob));
                if (DispensersConfig.Instance.DisplayPutOrMoveDialog == 1)
                {
                    var dialogmessage = CommUtility.TranslateInformation(DriverMessageKeys.MoveGoCan);
                    if (this.DriverInformation != null) 
                        this.DriverInformation(this, new DriverInformationEventArgs(true, !(this.driverconfig.CheckCanPostion == 1), this.DispenserCode, NoticeType.MoveCan, this.driverconfig.CheckCanPostion == 1 ? ButtonType.NoButton : ButtonType.CanMovedButton, DriverMessageKeys.MoveGoCan, dialogmessage, this.CurrentDriverJob));
                }
                // Without can sensing the task is closed on a background action; with sensing, can
                // removal closes it.
                if (this.driverconfig.CheckCanPostion != 1)
                {
                    DriverCommon.AsyncExecuteAction(() =>
                    {
                        if (DispensersConfig.Instance.DisplayPutOrMoveDialog == 1)
                        {
                            this.myautoreset.WaitOne();
                            if (this.myautoreset.ReturnResult < 0) return;
                        }
                        this.DriverTask = TaskType.NoTask;
                    });
                }
                return; 
            }
            else if (receivedcmd == CmdDefine.HandBusy || receivedcmd == CmdDefine.TurnOnPower)
            {
                this.portmanage.SetTimer(false, 3);
                DriverCommon.AsyncExecuteAction(() =>
                {
                    this.DoBusyOrOnPower(receivedcmd == CmdDefine.HandBusy);
                });
                return;
            }
            else if (receivedcmd.Substring(1, 1) == "S")
            {
                switch (DriverCommon.ConvertCmd(receivedcmd, 3))
                {
                    case "SSS":
                        var status = 0;
                        var postion = 0;
                        DriverCommon.AnalysisSensorCmd(receivedcmd, ref status, ref postion);
                        switch (status)
                        {
                            case 1: //光电门遮挡：需要提示用户需要关门.
                                this.portmanage.SetTimer(false, 3);
                                if (this.cmdbyestate || this.jobdonestate)
                                {
                                    if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.NoButton, "", "", this.CurrentDriverJob));
                                    this.DriverTask = TaskType.NoTask;
                                }
                                break;
                            case 2:
                                if (postion == 0 && this.driverconfig.ShowDoorOpendTips == 1)
                                    if (this.DriverInformation != null)
                                        this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E12", "", this.CurrentDriverJob));
                                break;
                            case 3:
                                if (postion == 0)
                                {
                                    if (this.driverconfig.CheckCanPostion == 1)
                                    {
                                        if (this.DriverInformation != null) 
                                            this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.PutCan, ButtonType.NoButton, DriverMessageKeys.PleasePutCan, "", this.CurrentDriverJob));
                                        this.canstate = true;
                                    }
                                }
                                else
                                {
                                    this.portmanage.SetTimer(false, 3);
                                    if (this.driverconfig.CheckCanPostion != 1) break;
                                    if (this.DriverInformation != null) 
                                        this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.MoveCan, ButtonType.NoButton, DriverMessageKeys.MoveGoCan, "", this.CurrentDriverJob));
                                    this.canstate = false;
                                    // With can sensing, can removal ends the task directly after
                                    // the move-can notice.
                                    this.DriverTask = TaskType.NoTask;
                                }
                                break;
                            case 13:
                                if (postion == 0 && this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E26", "", this.CurrentDriverJob));
                                break;
                            case 22:
                                if (postion == 0 && this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E46;E48", "", this.CurrentDriverJob));
                                break;
                        }
                        break;
                    case "SPC":
                        DoSPCCmd(receivedcmd);
                        break;
                    default:
                        break;
                }
                return;
            }
            else if (receivedcmd.Substring(1, 1) == "E")
            {
                this.portmanage.SetTimer(false, 3);
                this.ErrorDisposal(receivedcmd);
                return;
            }
        }
        /// <summary>
        /// 处理基础命令
        /// </summary>
        private void BaseDisposal(string receivedcmd)
        {
            //送检完成
            if (receivedcmd == CmdDefine.TaskDone)
            {
                this.portmanage.SetTimer(false, 3);
                // The timer is stopped even for an early TaskDone; the completion then runs on a
                // background action because it can wait on a dialog.
                if (!this.cmdbyestate || this.jobdonestate) return;
                //大回调
                DriverCommon.AsyncExecuteAction(() =>
                {
                    // If the task was already cleared, for example by a door-blocked status, only
                    // NoTask is set again and no event is raised.
                    if (this.DriverTask != TaskType.NoTask)
                    {
                        // Remembers a finished adding-color move so that door errors while that
                        // move stays open are not treated as failures.
                        this.addingcolorflag = this.DriverTask == TaskType.MoveToPosition && this.CurrentDriverJob.JobType == JobType.AddingColor;
                        // Moves other than rush cleansing, and opening the humidor, are reported
                        // as blocking: the task stays open until the caller answers through
                        // MyAutoReset.
                        var isblock = (this.DriverTask == TaskType.MoveToPosition && this.CurrentDriverJob.JobType != JobType.RushCleansing) || (this.DriverTask == TaskType.OCHumidor && this.CurrentDriverJob.JobType == JobType.OpenHumidor);
                        this.OnDriverJobDone(new DriverJobDoneEventArgs(true, isblock, this.CurrentDriverJob));
                        if (isblock)
                        {
                            this.myautoreset.WaitOne();
                            if (this.myautoreset.ReturnResult < 0) return;
                        }
                    }
                    this.DriverTask = TaskType.NoTask;
                });
                return;
            }
            else if (receivedcmd == CmdDefine.HandBusy || receivedcmd == CmdDefine.TurnOnPower)
            {
                this.portmanage.SetTimer(false, 3);
                // Busy or power-on with no task or no job only resets the task; otherwise the
                // background handler reports it.
                if (this.DriverTask == TaskType.NoTask || this.CurrentDriverJob == null)
                {
                    this.DriverTask = TaskType.NoTask;
                    return;
                }
                DriverCommon.AsyncExecuteAction(() =>
                {
                    this.DoBusyOrOnPower(receivedcmd == CmdDefine.HandBusy);
                });
                return;
            }
            else if (receivedcmd.Substring(1, 1) == "S")
            {
                switch (DriverCommon.ConvertCmd(receivedcmd, 3))
                {
                    case "SSS":
                        var status = 0;
                        var postion = 0;
                        DriverCommon.AnalysisSensorCmd(receivedcmd, ref status, ref postion);
                        switch (status)
                        {
                            case 1: //光电门遮挡：需要提示用户需要关门.
                                this.portmanage.SetTimer(false, 3);
                                // Status 1 ends the task when the batch was sent, the job was done
                                // or no task is set, except while a finished adding-color move is
                                // still open.
                                if ((this.cmdbyestate || this.jobdonestate || this.DriverTask == TaskType.NoTask) && (!this.jobdonestate || !this.addingcolorflag || this.DriverTask != TaskType.MoveToPosition || this.CurrentDriverJob.JobType != JobType.AddingColor))
                                {
                                    if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.NoButton, "", "", this.CurrentDriverJob));
                                    this.DriverTask = TaskType.NoTask;
                                }
                                break;
                            case 2:
                                if (postion == 0 && this.driverconfig.ShowDoorOpendTips == 1)
                                    if (this.DriverInformation != null)
                                        this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E12", "", this.CurrentDriverJob));
                                break;
                            case 5:
                                // Statuses 5 and 6 are used only during a move-to-position whose
                                // batch has been sent and which has not finished.
                                if (this.DriverTask != TaskType.MoveToPosition || !this.cmdbyestate || this.jobdonestate) break;
                                // Position 0 shows the ready-to-add-color dialog with an Abort
                                // button; other positions ask for the job's first canister and to
                                // close only the door.
                                if (postion == 0)
                                {
                                    var passmsg = CommUtility.TranslateInformation(DriverMessageKeys.ReadyToAddColorPaste);
                                    if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.AbortButton, DriverMessageKeys.ReadyToAddColorPaste, passmsg, this.CurrentDriverJob));
                                }
                                else
                                {
                                    if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, DriverMessageKeys.ReadyToAddColorPaste + ";E22", "", this.CurrentDriverJob));
                                    var putmsg = string.Format(CommUtility.TranslateInformation(DriverMessageKeys.PleasePutCanister), (this.CurrentDriverJob as MaintenanceJob).CanisterIds[0])
                                        + "\r\n" + CommUtility.TranslateInformation(DriverMessageKeys.PleaseOnlyCloseDoor);
                                    if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, DriverMessageKeys.PleasePutCanister, putmsg, this.CurrentDriverJob));
                                }
                                break;
                            case 6:
                                // Status 6 at position 0 shows the put-canister notice for that
                                // same unfinished move.
                                if (this.DriverTask != TaskType.MoveToPosition || !this.cmdbyestate || this.jobdonestate || postion != 0) break;
                                if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, DriverMessageKeys.PleasePutCanister, "", this.CurrentDriverJob));
                                break;
                            case 13:
                                //坛子望门
                                if (postion == 0 && this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E26", "", this.CurrentDriverJob));
                                break;
                            case 22:
                                //撞止挡
                                if (postion == 0 && this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E46;E48", "", this.CurrentDriverJob));
                                break;
                            default:
                                break;
                        }
                        break;
                    case "SGT":
                        //SGT-90:返回设备当前动作的瓶子号,0表示当前无动作
                        var curpos = DriverCommon.AnalysisSGTCmd(receivedcmd, this.driverconfig);
                        this.jobanalysis.CurrentPosId = curpos;
                        break;
                    case "SPC":
                        DoSPCCmd(receivedcmd);
                        break;
                    default:
                        break;
                }
                return;
            }
            else if (receivedcmd.Substring(1, 1) == "E")
            {
                this.portmanage.SetTimer(false, 3);
                this.ErrorDisposal(receivedcmd);
                return;
            }
        }
        /// <summary>
        /// 处理驱动参数命令
        /// </summary>
        private void DispenserParamDisposal(string receivedcmd)
        {
            if (receivedcmd == CmdDefine.TaskDone)
            {
                // Parameter jobs count TaskDone replies: a write job with SimultDriverCmd sends
                // that command after the first TaskDone and finishes on the second, with the timer
                // left running meanwhile.
                if (!this.cmdbyestate || this.jobdonestate) return;
                this.getdonecmdcount++;
                var driverparamjob = this.CurrentDriverJob as DriverParamJob;
                if (driverparamjob.JobType == JobType.WriteDriverParam && this.getdonecmdcount == 1 && !string.IsNullOrEmpty(driverparamjob.SimultDriverCmd))
                {
                    this.currentcmd = driverparamjob.SimultDriverCmd;
                    CommUtility.WriteDebugLog(CommUtility.CreateCmdLog(this.DispenserCode, this.DriverTask, true, this.currentcmd));
                    this.portmanage.SendCmd(this.currentcmd);
                    return;
                }
                this.portmanage.SetTimer(false, 3);
                this.OnDriverJobDone(new DriverJobDoneEventArgs(true, false, driverparamjob));
                this.DriverTask = TaskType.NoTask;
                return;
            }
            else if (receivedcmd == CmdDefine.HandBusy || receivedcmd == CmdDefine.TurnOnPower)
            {
                this.portmanage.SetTimer(false, 3);
                // Busy or power-on after the job was already reported done is ignored beyond
                // stopping the timer.
                if (this.jobdonestate) return;
                DriverCommon.AsyncExecuteAction(() =>
                {
                    this.DoBusyOrOnPower(receivedcmd == CmdDefine.HandBusy);
                });
                return;
            }
            else if (receivedcmd.Substring(1, 1) == "S")
            {
                // Read replies SRC, SRP and SRD are parsed into the current parameter job.
                var prama = this.CurrentDriverJob as DriverParamJob;
                switch (DriverCommon.ConvertCmd(receivedcmd, 3))
                {
                    case "SSS":
                        var status = 0;
                        var postion = 0;
                        DriverCommon.AnalysisSensorCmd(receivedcmd, ref status, ref postion);
                        switch (status)
                        {
                            case 1:
                                this.portmanage.SetTimer(false, 3);
                                if (this.cmdbyestate || this.jobdonestate)
                                {
                                    if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.NoButton, "", "", this.CurrentDriverJob));
                                    this.DriverTask = TaskType.NoTask;
                                }
                                break;
                            case 22:
                                //撞止挡
                                if (postion == 0 && this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "E46;E48", "", this.CurrentDriverJob));
                                break;
                            default:
                                break;
                        }
                        break;
                    case "SRC":
                        DriverCommon.AnalysisSRCCmd(receivedcmd, prama);
                        break;
                    case "SRP":
                        DriverCommon.AnalysisSRPCmd(receivedcmd, prama);
                        break;
                    case "SRD":
                        DriverCommon.AnalysisSRDCmd(receivedcmd, prama);
                        break;
                    case "SPC":
                        DoSPCCmd(receivedcmd);
                        break;
                    default:
                        break;
                }
                return;
            }
            else if (receivedcmd.Substring(1, 1) == "E")
            {
                this.portmanage.SetTimer(false, 3);
                this.ErrorDisposal(receivedcmd);
                return;
            }
        }
        /// <summary>
        /// 处理错误命令
        /// </summary>
        private void ErrorDisposal(string receivedcmd)
        {
            var errorcode = "";
            var errordeviceno = "";
            var errortext = "";
            // AnalysisErrorCmd fills the error code, a second code compared below with EVA, ERC
            // and EXC, and the message text.
            DriverCommon.AnalysisErrorCmd(this.driverconfig, receivedcmd, ref errorcode, ref errordeviceno, ref errortext);
            //E21:开门过程中，出液阀继续滴液引起的误检测;
            var iscompare = errorcode == "E21";
            // E21 is handled as E12 from here on, but iscompare keeps it out of the door-tip
            // branch and out of the abort during init.
            errorcode = iscompare ? "E12" : errorcode;
            // When driver data upload is on, every error is uploaded with the machine number and
            // current task before any filtering.
            if (DispensersConfig.Instance.UploadDriverData == 1)
            {
                if (this.UploadDriverError != null)
                    this.UploadDriverError(this, new UploadDriverErrorEventArgs(this.DispenserCode,this.machinenumber,errorcode,errortext,this.DriverTask));
            }
            if (errorcode == "E12" && !iscompare)
            {
                // A real E12 is dropped unless door tips are enabled, and also while a finished
                // job still holds its task; outside init it is only shown with an OK button, and
                // during init it falls through to the init failure below.
                if (this.driverconfig.ShowDoorOpendTips != 1 || (this.jobdonestate && this.DriverTask != TaskType.NoTask)) return;
                if (this.DriverTask != TaskType.InitDriver)
                {
                    if(this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.OkButton, errorcode,errortext, this.CurrentDriverJob));
                    return;
                }
            }
            // These codes only show a dialog and do not end the task, except during init or
            // shutdown, where they fall through to the failure handling below.
            if (errorcode == "E20" || errorcode == "E23" || errorcode == "E26" || errorcode == "E46" || errorcode == "E48")
            {
                if (this.DriverTask != TaskType.InitDriver && this.DriverTask != TaskType.ShutdownDriver)
                {
                    if (!this.jobdonestate || this.DriverTask == TaskType.NoTask)
                    {
                        var buttontype = ButtonType.OkButton;
                        // Button per code: E20 gets Continue, E23 and E26 OK, E46 and E48 none.
                        switch (errorcode)
                        {
                            case "E20":
                                buttontype = ButtonType.ContinueButton;
                                break;
                            case "E23":
                            case "E26":
                                buttontype = ButtonType.OkButton;
                                break;
                            case "E46":
                            case "E48":
                                buttontype = ButtonType.NoButton;
                                break;
                            default:
                                break;
                        }
                        if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.ErrorMsg, buttontype, errorcode, errortext, this.CurrentDriverJob));
                    }
                    return;
                }
            }
            // With no task, or a finished job outside init and shutdown, no job can fail, so the
            // error is shown with an Abort button; E11, E12 and E19 are dropped while a finished
            // adding-color move is open.
            if (this.DriverTask == TaskType.NoTask || (this.jobdonestate && this.DriverTask != TaskType.InitDriver && this.DriverTask != TaskType.ShutdownDriver))
            {
                if ((errorcode == "E11" || errorcode == "E12" || errorcode == "E19") && (this.addingcolorflag && this.DriverTask == TaskType.MoveToPosition && this.CurrentDriverJob != null && this.CurrentDriverJob.JobType == JobType.AddingColor)) return;
                // The job is attached only when a task is set.
                if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.AbortButton, errorcode, errortext, this.DriverTask != TaskType.NoTask ? this.CurrentDriverJob : null));
                return;
            }
            // While a continue is pending, the error belongs to the task that was continued.
            var taskname = this.DriverTask == TaskType.Continue ? this.forwardtask : this.DriverTask;
            switch (taskname)
            {
                case TaskType.InitDriver:
                    // A real E12 or E46 during init also sends an abort before the init failure is
                    // reported.
                    if ((errorcode == "E12" && !iscompare) || errorcode == "E46") this.AbortJob();
                    this.OnDriverInitDone(errorcode, errortext);
                    break;
                case TaskType.ShutdownDriver:
                    this.OnDriverShutDown(errorcode == "E46", errorcode, errortext);
                    break;
                case TaskType.Dispense:
                    // E18 and E19 after the batch was sent but with the can not confirmed ask for
                    // the can or a closed door instead of failing; the dialog is left out when can
                    // tips are hidden.
                    if ((errorcode == "E18" || errorcode == "E19") && this.cmdbyestate && !this.canstate)
                    {
                        if (this.isdisplaycantips)
                        {
                            var errortextp = CommUtility.TranslateInformation(errorcode == "E18" ? DriverMessageKeys.PleasePutCan : DriverMessageKeys.PleaseCloseDoor);
                            if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.PutCan, ButtonType.AbortButton, DriverMessageKeys.PleasePutCan, errortextp, this.CurrentDriverJob));
                        }
                        break;
                    }else if(errorcode == "E17" || errorcode == "E38")
                    {
                        // E17 and E38 offer Continue and keep the dispense open.
                        if (this.DriverInformation != null) 
                            this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.ContinueButton, errorcode,errortext, this.CurrentDriverJob));
                        break;
                    }
                    else if (errorcode == "E22")
                    {
                        // E22 hides the previous prompt notice, then formats its text with the
                        // first canister of the current sub-job.
                        if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(false, false, this.DispenserCode, NoticeType.GenericMsg, ButtonType.NoButton, "SSS09", "SSS09", this.CurrentDriverJob));
                        errortext = string.Format(errortext, (this.CurrentDriverJob as DispenseJob).SubJobs[0].ColorIngredients[0].CanisterId);
                        if (this.DriverInformation != null) 
                            this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.AbortButton, errorcode, errortext, this.CurrentDriverJob));
                        break;
                    }
                    var errorp = new DriverJobDoneEventArgs(false, false, this.CurrentDriverJob, errorcode, errortext, null);
                    // For E41 from EVA the canister at the last reported position is attached to
                    // the failure.
                    if (errorcode == "E41" && errordeviceno == "EVA")
                    {
                        errorp.ExtraPrams = DriverCommon.GetCanisterIdByPos(this.driverconfig, this.jobanalysis.CurrentPosId);
                    }
                    this.OnDriverJobDone(errorp);
                    break;
                case TaskType.Calibrating:
                case TaskType.Verifying:
                    if (errorcode == "E22")
                    {
                        // E22 text is filled with the calibration job's canister and shown with
                        // Abort; every other code fails the job.
                        errortext = string.Format(errortext, (this.CurrentDriverJob as CalibratorJob).CanisterId);
                        if (this.DriverInformation != null) 
                            this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.AbortButton, errorcode, errortext, this.CurrentDriverJob));
                    }
                    else
                    {
                        var errorpp = new DriverJobDoneEventArgs(false, false, this.CurrentDriverJob, errorcode, errortext, null);
                        if (errordeviceno == "EVA" && errorcode == "E41")
                        {
                            errorpp.ExtraPrams = DriverCommon.GetCanisterIdByPos(this.driverconfig, this.jobanalysis.CurrentPosId);
                        }
                        this.OnDriverJobDone(errorpp);
                    }
                    break;
                case TaskType.Purge:
                case TaskType.ExhaustAir:
                    // Purge and exhaust air treat E18 and E19 like a dispense, but the prompt
                    // depends on DisplayPutOrMoveDialog.
                    if ((errorcode == "E18" || errorcode == "E19") && this.cmdbyestate && !this.canstate)
                    {
                        if (DispensersConfig.Instance.DisplayPutOrMoveDialog != 1) break;
                        var errortextp = CommUtility.TranslateInformation(errorcode == "E18" ? DriverMessageKeys.PleasePutCan : DriverMessageKeys.PleaseCloseDoor);
                        if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.PutCan, ButtonType.AbortButton, DriverMessageKeys.PleasePutCan, errortextp, this.CurrentDriverJob));
                        break;
                    }
                    this.OnDriverJobDone(new DriverJobDoneEventArgs(false, false, this.CurrentDriverJob, errorcode, errortext, null));
                    break;
                case TaskType.MoveToPosition:
                    if(errorcode == "E22")
                    {
                        // E22 during a move names the job's first canister and asks to close only
                        // the door; other codes fail the move.
                        errortext = string.Format(errortext, (this.CurrentDriverJob as MaintenanceJob).CanisterIds[0])
                            + "\r\n" + CommUtility.TranslateInformation(DriverMessageKeys.PleaseOnlyCloseDoor);
                        if (this.DriverInformation != null)
                            this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.AbortButton, errorcode, errortext, this.CurrentDriverJob));
                    }
                    else
                        this.OnDriverJobDone(new DriverJobDoneEventArgs(false, false, this.CurrentDriverJob, errorcode, errortext, null));
                    break;
                case TaskType.BackFlow:
                case TaskType.InnerExhaustAir:
                case TaskType.Agitate:
                case TaskType.OCHumidor:
                case TaskType.SingleDebug:
                case TaskType.ExhaustWind:
                    this.OnDriverJobDone(new DriverJobDoneEventArgs(false, false, this.CurrentDriverJob, errorcode, errortext, null));
                    break;
                case TaskType.DriverParam:
                    // ERC and EXC errors during parameter jobs are parsed into the job and restart
                    // the response timer instead of failing it; the last argument is true for ERC
                    // and false for EXC.
                    if(errordeviceno == "ERC")
                    {
                        DriverCommon.AnalysisERCEXCCmd(receivedcmd, this.CurrentDriverJob as DriverParamJob, true);
                        this.portmanage.SetTimer(true, this.driverconfig.NoResponseTimeout * 60);
                    }
                    else if(errordeviceno == "EXC")
                    {
                        DriverCommon.AnalysisERCEXCCmd(receivedcmd, this.CurrentDriverJob as DriverParamJob, false);
                        this.portmanage.SetTimer(true, this.driverconfig.NoResponseTimeout * 60);
                    }
                    else
                        this.OnDriverJobDone(new DriverJobDoneEventArgs(false, false, this.CurrentDriverJob, errorcode, errortext, null));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 接受命令
        /// </summary>
        private void portmanage_CmdReceived(object sender, CmdReceivedEventArgs e)
        {
            try
            {
                // Every reply is logged first, including SYN, which is then dropped.
                CommUtility.WriteDebugLog(CommUtility.CreateCmdLog(this.DispenserCode, this.DriverTask, false, e.ReceivedCmd));
                if (e.ReceivedCmd == CmdDefine.HandSYN) return;
                // Any reply other than SYN shows the link is alive, so a pending online probe from
                // the communication-error handler is cleared.
                this.checkonlineflag = false;
                // A resend request repeats currentcmd without touching the queue.
                if (e.ReceivedCmd == CmdDefine.HandResend)
                {
                    CommUtility.WriteDebugLog(CommUtility.CreateCmdLog(this.DispenserCode, this.DriverTask, true, this.currentcmd));
                    this.portmanage.SendCmd(this.currentcmd);
                    return;
                }
                switch (this.DriverTask)
                {
                    // While IsOnline waits, each reply sends the next online-check command; an
                    // empty queue sets isonlineflag to 1 and ends its wait loop.
                    case TaskType.Online:
                        if (this.sendcmdqueue.Count <= 0)
                        {
                            this.isonlineflag = 1;
                        }
                        else
                        {
                            this.currentcmd = this.sendcmdqueue.Dequeue();
                            CommUtility.WriteDebugLog(CommUtility.CreateCmdLog(this.DispenserCode, this.DriverTask, true, this.currentcmd));
                            this.portmanage.SendCmd(this.currentcmd);
                        }
                        return;
                    case TaskType.Abort:
                        // With AbortACK 1 the abort finishes on the device reply; otherwise
                        // AbortJob finished it when sending, and replies in Abort state are
                        // dropped.
                        if (this.driverconfig.AbortACK == 1) this.AbortDisposal(e.ReceivedCmd);
                        return;
                    case TaskType.Continue:
                        // With AbortACK 1 the reply to a continue restores the interrupted task
                        // and restarts the timer; an ACK ends handling here, any other reply goes
                        // on under the restored task.
                        if (this.driverconfig.AbortACK == 1)
                        {
                            this.DriverTask = this.forwardtask;
                            this.portmanage.SetTimer(true, this.driverconfig.NoResponseTimeout * 60);
                        }
                        if (e.ReceivedCmd == CmdDefine.HandACK) return;
                        break;
                    default:
                        break;
                }
                if (e.ReceivedCmd == CmdDefine.HandACK)
                {
                    switch (this.DriverTask)
                    {
                        case TaskType.Agitate:
                        case TaskType.ExhaustWind:
                            // On non-sequence types, an ACK for agitate or exhaust wind that
                            // arrives with an empty queue, which is the ACK to BYE, is passed to
                            // BaseDisposal as TaskDone.
                            if (this.sendcmdqueue.Count <= 0 && this.driverconfig.DispenserType != DispenserType.SingleSequenceDispense && this.driverconfig.DispenserType != DispenserType.DoubleSequenceDispense)
                            {
                                this.BaseDisposal(CmdDefine.TaskDone);
                            }
                            break;
                        default:
                            if (this.cmdbyestate)
                            {
                                // flagvalue marks a dispense on a non-sequence type outside the
                                // semiautomatic single-position double-car setup. After BYE its
                                // timer gets 10 with can sensing, otherwise 60 times
                                // NoResponseTimeout; without can sensing the laser step starts
                                // once.
                                var flagvalue = (this.DriverTask == TaskType.Dispense && this.driverconfig.DispenserType != DispenserType.SingleSequenceDispense && this.driverconfig.DispenserType != DispenserType.DoubleSequenceDispense && (this.driverconfig.SinglePosFlag != 1 || this.driverconfig.Semiautomatic != 1 || this.driverconfig.DispenserType != DispenserType.DoubleCarDispense));
                                this.portmanage.SetTimer(true, flagvalue && this.driverconfig.CheckCanPostion == 1 ? 10 : this.driverconfig.NoResponseTimeout * 60);
                                if (!this.laserstate && flagvalue && this.driverconfig.CheckCanPostion != 1)
                                {
                                    this.laserstate = true;
                                    DoLaserPos();
                                }
                                // Once the batch has been sent the job counts as executing.
                                if(this.CurrentDriverJob != null) this.CurrentDriverJob.JobState = JobState.Executive;
                            }
                            break;
                    }
                    // Each ACK releases the next queued command; cmdbyestate becomes true exactly
                    // when that command is BYE.
                    if (this.sendcmdqueue.Count > 0)
                    {
                        this.currentcmd = this.sendcmdqueue.Dequeue();
                        this.cmdbyestate = this.currentcmd == CmdDefine.HandBYE;
                        CommUtility.WriteDebugLog(CommUtility.CreateCmdLog(this.DispenserCode, this.DriverTask, true, this.currentcmd));
                        this.portmanage.SendCmd(this.currentcmd);
                    }
                    return;
                }
                else if (e.ReceivedCmd == CmdDefine.HandDOF)
                {
                    //竖槽坛子号超过90个
                    var errormessage = CommUtility.TranslateInformation(DriverExceptionKeys.BufferOverflowrError);
                    // A buffer overflow fails init or shutdown directly; for jobs a blocking
                    // failure is raised on a background action, and the task closes after the
                    // answer.
                    switch (this.DriverTask)
                    {
                        case TaskType.InitDriver:
                            this.OnDriverInitDone(DriverExceptionKeys.BufferOverflowrError, errormessage);
                            break;
                        case TaskType.ShutdownDriver:
                            this.OnDriverShutDown(false, DriverExceptionKeys.BufferOverflowrError, errormessage);
                            break;
                        default:
                            DriverCommon.AsyncExecuteAction(() =>
                            {
                                if (!this.jobdonestate && this.DriverTask != TaskType.NoTask && this.CurrentDriverJob != null)
                                {
                                    this.OnDriverJobDone(new DriverJobDoneEventArgs(false, true, this.CurrentDriverJob, DriverExceptionKeys.BufferOverflowrError, errormessage, null));
                                    this.myautoreset.WaitOne();
                                    if (this.myautoreset.ReturnResult < 0) return;
                                }
                                this.DriverTask = TaskType.NoTask;
                            });
                            break;
                    }
                    return;
                }
                else if (e.ReceivedCmd == CmdDefine.HandIsOnline)
                {
                    // Reply to the HandIfOnline probe: the device is alive, so the timer is
                    // restarted and the job keeps running.
                    this.portmanage.SetTimer(true, this.driverconfig.NoResponseTimeout * 60);
                    return;
                }
                else if (e.ReceivedCmd.Length > 3 && this.driverconfig.CheckParityBit == 1)
                {
                    // Replies longer than 3 characters are parity-checked when CheckParityBit is
                    // 1, passing whether the type is a sequence type; a failure fails init,
                    // shutdown or an open job, or shows an error when no job is open.
                    if (CmdDefine.CheckParityBit(e.ReceivedCmd, this.driverconfig.DispenserType == DispenserType.SingleSequenceDispense || this.driverconfig.DispenserType == DispenserType.DoubleSequenceDispense) == false)
                    {
                        var errormessage = CommUtility.TranslateInformation(DriverExceptionKeys.CmdCheckError);
                        switch (this.DriverTask)
                        {
                            case TaskType.InitDriver:
                                this.OnDriverInitDone(DriverExceptionKeys.CmdCheckError, errormessage);
                                break;
                            case TaskType.ShutdownDriver:
                                this.OnDriverShutDown(false, DriverExceptionKeys.CmdCheckError, errormessage);
                                break;
                            default:
                                DriverCommon.AsyncExecuteAction(() =>
                                {
                                    if (!this.jobdonestate && this.DriverTask != TaskType.NoTask && this.CurrentDriverJob != null)
                                    {
                                        this.OnDriverJobDone(new DriverJobDoneEventArgs(false, true, this.CurrentDriverJob, DriverExceptionKeys.CmdCheckError, errormessage, null));
                                        this.myautoreset.WaitOne();
                                        if (this.myautoreset.ReturnResult < 0) return;
                                    }
                                    else
                                    {
                                        if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, true, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.OkButton, DriverExceptionKeys.CmdCheckError, errormessage, this.CurrentDriverJob));
                                        if (this.DriverTask != TaskType.NoTask)
                                        {
                                            this.myautoreset.WaitOne();
                                            if (this.myautoreset.ReturnResult < 0) return;
                                        }
                                    }
                                    this.DriverTask = TaskType.NoTask;
                                });
                                break;
                        }
                        return;
                    }
                }
                // After BYE every reply restarts the response timer before dispatch; TaskDone and
                // errors then stop it inside the Disposal methods.
                if (this.cmdbyestate) this.portmanage.SetTimer(true, this.driverconfig.NoResponseTimeout * 60);
                // Dispatch by current task; NoTask and the simpler maintenance tasks share
                // BaseDisposal, and any other task ignores the reply.
                switch (this.DriverTask)
                {
                    case TaskType.InitDriver:
                        InitDriverDisposal(e.ReceivedCmd);
                        break;
                    case TaskType.ShutdownDriver:
                        ShutdownDriverDisposal(e.ReceivedCmd);
                        break;
                    case TaskType.Dispense:
                        DispenseDisposal(e.ReceivedCmd);
                        break;
                    case TaskType.Calibrating:
                    case TaskType.Verifying:
                        CalibratingDisposal(e.ReceivedCmd);
                        break;
                    case TaskType.Purge:
                        PurgeDisposal(e.ReceivedCmd);
                        break;
                    case TaskType.ExhaustAir:
                        ExhaustAirDisposal(e.ReceivedCmd);
                        break;
                    case TaskType.NoTask:
                    case TaskType.BackFlow:
                    case TaskType.InnerExhaustAir:
                    case TaskType.Agitate:
                    case TaskType.MoveToPosition:
                    case TaskType.OCHumidor:
                    case TaskType.SingleDebug:
                    case TaskType.ExhaustWind:
                    case TaskType.DispensePrepare:
                        BaseDisposal(e.ReceivedCmd);
                        break;
                    case TaskType.DriverParam:
                        DispenserParamDisposal(e.ReceivedCmd);
                        break;
                    default:
                        break;
                }
            }
            catch(Exception ex)
            {
                // Any exception while handling a reply stops the timer and drops the task without
                // a job-done event.
                this.portmanage.SetTimer(false, 3);
                CommUtility.WriteErrorLog(ex);
                this.DriverTask = TaskType.NoTask;
            }
        }
        /// <summary>
        /// 通讯错误
        /// </summary>
        private void portmanage_CommunicateError(object sender, CommunicateErrorEventArgs e)
        {
            string errormessage;
            try
            {
                // The error code also serves as the language key for its message.
                errormessage = CommUtility.TranslateInformation(e.ErrorCode);
                var drivertask = this.DriverTask;
                switch (drivertask)
                {
                    case TaskType.Online:
                        // During the online check, if the failed command was the abort, AbortACK
                        // is not 1 and the error is not a write error, a synthetic ACK moves on
                        // through the online queue; otherwise the IsOnline wait ends with -1.
                        if (this.sendcmdqueue.Count > 0 && this.driverconfig.AbortACK != 1 && this.currentcmd == CmdDefine.AbortCmd && e.ErrorCode != DriverExceptionKeys.WritePortError)
                        {
                            this.portmanage_CmdReceived(this, new CmdReceivedEventArgs(CmdDefine.HandACK));
                            return;
                        }
                        this.isonlineflag = -1;
                        return;
                    case TaskType.InitDriver:
                        this.OnDriverInitDone(e.ErrorCode, errormessage);
                        return;
                    case TaskType.ShutdownDriver:
                        this.OnDriverShutDown(false, e.ErrorCode, errormessage);
                        return;
                    // A failure during abort or continue fails an unfinished job with a blocking
                    // event and closes the task after the answer.
                    case TaskType.Abort:
                    case TaskType.Continue:
                        DriverCommon.AsyncExecuteAction(() =>
                        {
                            this.checkonlineflag = false;
                            if (!this.jobdonestate && this.CurrentDriverJob != null)
                            {
                                this.OnDriverJobDone(new DriverJobDoneEventArgs(false, true, this.CurrentDriverJob, e.ErrorCode, errormessage, null));
                                this.myautoreset.WaitOne();
                                if (this.myautoreset.ReturnResult < 0) return;
                            }
                            this.DriverTask = TaskType.NoTask;
                        });
                        return;
                    // Errors while idle are ignored.
                    case TaskType.NoTask:
                        return;
                    default:
                        DriverCommon.AsyncExecuteAction(() =>
                        {
                            if (!this.jobdonestate && this.CurrentDriverJob != null)
                            {
                                // After BYE on non-sequence types, the first non-write error sends
                                // HandIfOnline instead of failing; a later reply clears
                                // checkonlineflag and HandIsOnline restarts the timer, so a second
                                // error with the probe unanswered fails the job.
                                if (this.cmdbyestate && !this.checkonlineflag && e.ErrorCode != DriverExceptionKeys.WritePortError && this.driverconfig.DispenserType != DispenserType.SingleSequenceDispense && this.driverconfig.DispenserType != DispenserType.DoubleSequenceDispense)
                                {
                                    this.checkonlineflag = true;
                                    this.currentcmd = CmdDefine.HandIfOnline;
                                    CommUtility.WriteDebugLog(CommUtility.CreateCmdLog(this.DispenserCode, this.DriverTask, true, this.currentcmd));
                                    this.portmanage.SendCmd(this.currentcmd);
                                    return;
                                }
                                this.OnDriverJobDone(new DriverJobDoneEventArgs(false, true, this.CurrentDriverJob, e.ErrorCode, errormessage, null));
                                this.myautoreset.WaitOne();
                                if (this.myautoreset.ReturnResult < 0)
                                {
                                    this.checkonlineflag = false;
                                    return;
                                }
                            }
                            this.checkonlineflag = false;
                            this.DriverTask = TaskType.NoTask;
                        });
                        break;
                }
            }
            catch(Exception ex)
            {
                // Exceptions here drop the task without an event.
                CommUtility.WriteErrorLog(ex);
                this.DriverTask = TaskType.NoTask;
            }
        }
    }
}
