/*
 * Starts each kind of task. Every Do...Job method sets DriverTask and CurrentDriverJob, validates
 * the job with the job analysis or the configuration, asks the command builder for device commands
 * and hands them to StartSendCmds, which wraps them in SYN, optional limit and version commands
 * and BYE and sends the first; the rest go out one per ACK in portmanage_CmdReceived. Failures
 * before sending are reported through the blocking OnDriverJobDone variants, and some jobs first
 * wait on MyAutoReset for a dialog answer. AbortJob and the ContinueJob overloads send single
 * commands while keeping the interrupted task in forwardtask, and IsOnline sends the online-check
 * batch and waits for its result.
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
using System.Threading;

namespace SollaTra.ColorExpert.Driver.DispenserManage
{
    /// <summary>
    /// 机器控制器 - 任务部分
    /// </summary>
    internal partial class DriverController
    {
        /// <summary>
        /// 中断任务
        /// </summary>
        private void AbortJob()
        {
            try
            {
                // Nothing is aborted when idle, and a second abort while one is pending is
                // ignored.
                if (this.DriverTask == TaskType.Abort || this.DriverTask == TaskType.NoTask)
                {
                    return;
                }
                CommUtility.WriteInfoLog(@"Start Abort Job [" + this.DispenserCode + "]");
                this.forwardtask = this.DriverTask;
                // Writes the field directly so jobdonestate is kept; AbortDisposal uses it to
                // decide whether to report the abort as a failure.
                this.drivertask = TaskType.Abort;
                this.cmdbyestate = false;
                this.repairparam = null;
                // If the job is still in the Preproces state, this flag makes the next
                // StartSendCmds drop its batch instead of sending it.
                this.jobabortstate = this.CurrentDriverJob != null && this.CurrentDriverJob.JobState == JobState.Preproces;
                // Pending commands are dropped and the scale is stopped before the abort command
                // goes out.
                this.sendcmdqueue.Clear();
                if (this.scalemanage != null) this.scalemanage.StopScale();
                this.currentcmd = this.drivercommand.Abort();
                CommUtility.WriteDebugLog(CommUtility.CreateCmdLog(this.DispenserCode, this.DriverTask, true, this.currentcmd));
                // Without abort acknowledgement a successful send finishes the abort at once; with
                // AbortACK 1 the device reply finishes it in portmanage_CmdReceived.
                if (this.portmanage.SendCmd(this.currentcmd) && this.driverconfig.AbortACK != 1)
                {
                    this.portmanage.SetTimer(false, 3);
                    this.AbortDisposal(null);
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.DriverTask = TaskType.NoTask;
            }
        }
        /// <summary>
        /// 继续任务
        /// </summary>
        private void ContinueJob()
        {
            try
            {
                // A continue already waiting for its reply is not sent twice.
                if(this.DriverTask == TaskType.Continue)
                {
                    return;
                }
                CommUtility.WriteInfoLog(@"Start Continue Job [" + this.DispenserCode + "]");
                this.forwardtask = this.DriverTask;
                this.DriverTask = TaskType.Continue;
                this.repairparam = null;
                this.currentcmd = this.drivercommand.Continue();
                CommUtility.WriteDebugLog(CommUtility.CreateCmdLog(this.DispenserCode, this.DriverTask, true, this.currentcmd));
                // Without acknowledgement a successful send returns at once to the interrupted
                // task and restarts the timer; with AbortACK 1 the reply does this.
                if (this.portmanage.SendCmd(this.currentcmd) && this.driverconfig.AbortACK != 1)
                {
                    this.DriverTask = this.forwardtask;
                    this.portmanage.SetTimer(true, this.driverconfig.NoResponseTimeout*60);
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                // On an exception the interrupted task is restored.
                this.DriverTask = this.forwardtask;
            }
        }
        /// <summary>
        /// 继续任务并补液
        /// </summary>
        private void ContinueJob(int canisterid, double repairamount, bool smallnozzlerepair)
        {
            try
            {
                if (this.DriverTask == TaskType.Continue)
                {
                    return;
                }
                // A repair that would overflow the cup asks first: the first call shows a Continue
                // dialog and sets spillchecking, the next call sends the repair anyway. Example:
                // total 480, repair 30 and capacity 500 give 510 and a warning.
                if (!this.spillchecking && this.cupcapacity > 0 && this.totalvolume + repairamount > this.cupcapacity)
                {
                    this.spillchecking = true;
                    var errorcode = DriverExceptionKeys.SpillCheckingFailed;
                    var errortext = CommUtility.TranslateInformation(errorcode) + " (" + (this.totalvolume + repairamount).ConvertDoubleToStringWithCurent() + "ml/" + cupcapacity.ConvertDoubleToStringWithCurent() + "ml)";
                    if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.ContinueButton, errorcode, errortext, this.CurrentDriverJob));
                    CommUtility.WriteInfoLog(@"Track Log: " + errortext);
                    return;
                }
                CommUtility.WriteInfoLog(@"Start Continue And Repair Job [" + this.DispenserCode + "]");
                this.forwardtask = this.DriverTask;
                this.DriverTask = TaskType.Continue;
                this.repairparam = null;
                this.spillchecking = false;
                // The repair volume is added to the running total used by this check for later
                // repairs.
                this.totalvolume += repairamount;
                this.currentcmd = this.drivercommand.ContinueRepair(canisterid, repairamount, smallnozzlerepair);
                CommUtility.WriteDebugLog(CommUtility.CreateCmdLog(this.DispenserCode, this.DriverTask, true, this.currentcmd));
                if (this.portmanage.SendCmd(this.currentcmd) && this.driverconfig.AbortACK != 1)
                {
                    this.DriverTask = this.forwardtask;
                    this.portmanage.SetTimer(true, this.driverconfig.NoResponseTimeout * 60);
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.DriverTask = this.forwardtask;
            }
        }
        /// <summary>
        /// 检查在线状态
        /// </summary>
        private bool IsOnline()
        {
            bool ischeck = false;
            try
            {
                // A second check while one is running returns false at once.
                if (this.DriverTask == TaskType.Online)
                {
                    return false;
                }
                CommUtility.WriteInfoLog(@"Start Check Driver Online [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.Online;
                this.CurrentDriverJob = null;
                this.cmdbyestate = false;
                this.isonlineflag = 0;
                var cmds = this.drivercommand.CheckOnline();
                this.sendcmdqueue.Clear();
                foreach(var cmd in cmds)
                {
                    this.sendcmdqueue.Enqueue(cmd);
                }
                // Only the first check command is sent here; portmanage_CmdReceived sends the rest
                // one per reply.
                this.currentcmd = this.sendcmdqueue.Dequeue();
                CommUtility.WriteDebugLog(CommUtility.CreateCmdLog(this.DispenserCode, this.DriverTask, true, this.currentcmd));
                ischeck = this.portmanage.SendCmd(this.currentcmd);
                if (ischeck)
                {
                    while (this.isonlineflag == 0) Thread.Sleep(100);
                    // The wait above ends only when a reply drains the queue (1) or a
                    // communication error sets -1; the check succeeds only for 1.
                    ischeck = this.isonlineflag == 1;
                }
                this.DriverTask = TaskType.NoTask;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.DriverTask = TaskType.NoTask;
            }
            return ischeck;
        }
        /// <summary>
        /// 驱动驱动机初始化
        /// </summary>
        private void DriverInit()
        {
            try
            {
                if (this.DriverTask == TaskType.InitDriver)
                {
                    return;
                }
                CommUtility.WriteInfoLog(@"Start Init Driver [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.InitDriver;
                this.CurrentDriverJob = null;
                // The version reply is collected afresh during init and checked when TaskDone
                // arrives.
                this.scmversioncmd = "";
                this.jobabortstate = false;
                var cmds = this.drivercommand.InitDriver();
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverInitDone(DriverExceptionKeys.DispenserInitError);
            }
        }
        /// <summary>
        /// 驱动驱动机关机
        /// </summary>
        private void DriverShutDown()
        {
            try
            {
                if (this.DriverTask == TaskType.ShutdownDriver)
                {
                    return;
                }
                CommUtility.WriteInfoLog(@"Start ShutDown Driver [" + this.DispenserCode + "]");
                this.forwardtask = this.DriverTask;
                this.DriverTask = TaskType.ShutdownDriver;
                var cmds = this.drivercommand.StartShutdown();
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverShutDown(false, DriverExceptionKeys.ShutDownError);
            }
        }
        /// <summary>
        /// 执行预处理工作
        /// </summary>
        private void DoDispensePrepareJob(DispensePrepareJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start Prepare Dispense Action [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.DispensePrepare;
                this.CurrentDriverJob = job;
                if (!this.jobanalysis.AnalysisPrepareJob(job))
                {
                    // A job the analysis rejects completes as success without sending anything.
                    this.OnDriverJobDone(false);
                    return;
                }
                var cmds = this.drivercommand.PrepareCmds(job);
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone("", ex);
            }
        }
        /// <summary>
        /// 执行配液工作
        /// </summary>
        private void DoDispenseJob(DispenseJob job)
        {
            try
            {

                // When the planned count is reached, the maintenance reminder runs and blocks
                // before the job starts.
                if (this.driverconfig.PlannedDispenseTimes > 0 && this.driverconfig.DispensedTimes >= this.driverconfig.PlannedDispenseTimes)
                {
                    this.MaintenanceNotify();
                }
                CommUtility.WriteInfoLog(@"Start Dispense [" + this.DispenserCode + "]");
                this.cmdbyestate = false;
                this.DriverTask = TaskType.Dispense;
                this.CurrentDriverJob = job;
                // With a punch installed and enabled, the first sub-job waits for the punch
                // dialog: a negative answer leaves the task open, 0 ends the job as done without
                // dispensing.
                if (this.driverconfig.PunchInstalled == 1 && this.driverconfig.IsPunch == 1 && job.SubJobs[0].IsFirstSubJob)
                {
                    if (this.DriverInformation != null)
                        this.DriverInformation(this, new DriverInformationEventArgs(true, true, this.DispenserCode, NoticeType.Punch, ButtonType.OkButton, "", "", this.CurrentDriverJob));
                    this.myautoreset.WaitOne();
                    if (this.myautoreset.ReturnResult < 0) return;
                    if (this.myautoreset.ReturnResult == 0)
                    {
                        this.OnDriverJobDone(false);
                        return;
                    }
                }
                var result = this.jobanalysis.AnalysisDispenseJob(job);
                var warn = DriverCommon.CheckDispenseJob(this.driverconfig, job, this.jobanalysis.DispenseAnalysisInfos);
                // A warning from CheckDispenseJob is reported before a failed analysis is.
                if (!string.IsNullOrEmpty(warn.Key))
                {
                    this.OnDriverJobDone(warn.Key, string.Format(CommUtility.TranslateInformation(warn.Key), warn.Value), null);
                    return;
                }
                if (!result)
                {
                    this.OnDriverJobDone(DriverExceptionKeys.DispenseingError, null);
                    return;
                }
                // In the semiautomatic double-car setup, canister ids of the later sub-jobs are
                // resolved from configuration when the first sub-job starts.
                if (this.driverconfig.Semiautomatic == 1 && this.driverconfig.DispenserType == DispenserType.DoubleCarDispense && job.SubJobs[0].IsFirstSubJob)
                {
                    for (int i = 1; i < job.SubJobs.Count; i++)
                    {
                        for (int j = 0; j < job.SubJobs[i].ColorIngredients.Count; j++)
                        {
                            job.SubJobs[i].ColorIngredients[j].CanisterId = PublicUtility.FindCansterId(job.SubJobs[i].ColorIngredients[j], this.driverconfig);
                        }
                    }
                }
                // An empty progress event marks the start of the dispense.
                if (this.DispenseProgress != null)
                    this.DispenseProgress(this, new DispenseProgressEventArgs(job, new Dictionary<string, double>()));
                var cmds = this.drivercommand.DispenseCmds(job, this.jobanalysis.DispenseAnalysisInfos);
                // RetryRepair set to "1" skips the scan and put-can prompts below.
                var isnotretry = job.ExtendedAttributes == null || !job.ExtendedAttributes.ContainsKey("RetryRepair") || job.ExtendedAttributes["RetryRepair"] != "1";
                this.isdisplaycantips = (DispensersConfig.Instance.DisplayPutOrMoveDialog == 1 && (job.ExtendedAttributes == null || !job.ExtendedAttributes.ContainsKey("HiddenCanTips") || job.ExtendedAttributes["HiddenCanTips"] != "1"));
                this.shieldweight = job.ExtendedAttributes != null && job.ExtendedAttributes.ContainsKey("ShieldWeight") && job.ExtendedAttributes["ShieldWeight"] == "1";
                // Cup capacity checking is active only with WeighingEnable 1, PreRepairEnable 1,
                // weighing not shielded and a CupCapacity attribute; otherwise 0 turns it off.
                this.cupcapacity = this.driverconfig.WeighingEnable == 1 && this.driverconfig.PreRepairEnable == 1 && !this.shieldweight && job.ExtendedAttributes != null && job.ExtendedAttributes.ContainsKey("CupCapacity") ? job.ExtendedAttributes["CupCapacity"].ConvertStringToDoubleWithEn() : 0;
                // Per-job state read by the reply handlers is reset here, before any command is
                // sent.
                this.canstate = false;
                this.laserstate = false;
                this.isredtarevalue = false;
                this.spillchecking = false;
                this.suckstate = 0;
                this.totalvolume = 0;
                this.IsSuckBackDone = false;
                this.repairparam = null;
                //单瓶扫码
                if (isnotretry && this.driverconfig.PrefillCanChecked == 2 && job.JobType == JobType.Dispense && job.SubJobs[0].IsFirstSubJob)
                {
                    // Per-bucket barcode scanning (PrefillCanChecked 2) happens before the put-can
                    // prompt, only for the first sub-job of a Dispense job; only a negative answer
                    // stops here.
                    var dialogmessage = CommUtility.TranslateInformation(DriverMessageKeys.PleaseScanBarcode);
                    if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, true, this.DispenserCode, NoticeType.GenericMsg, ButtonType.CanPutButton, DriverMessageKeys.PleaseScanBarcode, dialogmessage, this.CurrentDriverJob));
                    this.myautoreset.WaitOne();
                    if (this.myautoreset.ReturnResult < 0) return;
                }
                //提示放桶操作
                if (isnotretry && this.isdisplaycantips && this.driverconfig.CheckCanPostion != 1 && (job.SubJobs[0].IsFirstSubJob || job.Integrated))
                {
                    // Without can sensing, the put-can prompt shows for the first sub-job or an
                    // integrated job; confirming marks the can as in place and tares an external
                    // scale.
                    var dialogmessage = CommUtility.TranslateInformation(DriverMessageKeys.PleasePutCan);
                    if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, true, this.DispenserCode, NoticeType.PutCan, ButtonType.CanPutButton, DriverMessageKeys.PleasePutCan, dialogmessage, this.CurrentDriverJob));
                    this.myautoreset.WaitOne();
                    if (this.myautoreset.ReturnResult < 0) return;
                    this.canstate = true;
                    this.DoThrowTare();
                }
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.DispenseingError,ex);
            }
        }
        /// <summary>
        /// 执行校色工作
        /// </summary>
        private void DoCalibratorJob(CalibratorJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start Calibrating [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.Calibrating;
                this.CurrentDriverJob = job;
                if (!this.jobanalysis.AnalysisCalibratorJob(job))
                {
                    this.OnDriverJobDone(DriverExceptionKeys.CalibrationError, null);
                    return;
                }
                // The analysis results are written back onto the job, so the caller sees the
                // channel, steps and speeds used.
                job.ChannelId = this.jobanalysis.CalibratorAnalysisInfo.ChannelId;
                job.RequenstStep = this.jobanalysis.CalibratorAnalysisInfo.Step;
                job.UpSpeed = this.jobanalysis.CalibratorAnalysisInfo.UpSpeed;
                job.DownSpeed = this.jobanalysis.CalibratorAnalysisInfo.DownSpeed;
                this.suckstate = 0;
                var cmds = this.drivercommand.CalibrationCmds(job, this.jobanalysis.CalibratorAnalysisInfo);
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.CalibrationError,ex);
            }
        }
        /// <summary>
        /// 执行批量校色工作
        /// </summary>
        private void DoMultiCalibratorJob(MultiCalibratorJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start Calibrating [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.Calibrating;
                this.CurrentDriverJob = job;
                this.suckstate = 0;
                var cmds = new List<string>();
                // The multi job is split into single calibration jobs keyed like CalParamDict; any
                // failed analysis stops the whole batch before sending.
                var caljobdict = CommUtility.ConvertToCalJobs(job);
                if (caljobdict.Count <= 0)
                {
                    this.OnDriverJobDone(DriverExceptionKeys.CalibrationError, null);
                    return;
                }
                foreach (var kvpairs in caljobdict)
                {
                    if (!this.jobanalysis.AnalysisCalibratorJob(kvpairs.Value))
                    {
                        this.OnDriverJobDone(DriverExceptionKeys.CalibrationError, null);
                        return;
                    }
                    job.CalParamDict[kvpairs.Key].ChannelId = this.jobanalysis.CalibratorAnalysisInfo.ChannelId;
                    job.CalParamDict[kvpairs.Key].RequenstStep = this.jobanalysis.CalibratorAnalysisInfo.Step;
                    job.CalParamDict[kvpairs.Key].UpSpeed = this.jobanalysis.CalibratorAnalysisInfo.UpSpeed;
                    job.CalParamDict[kvpairs.Key].DownSpeed = this.jobanalysis.CalibratorAnalysisInfo.DownSpeed;
                    cmds.AddRange(this.drivercommand.CalibrationCmds(kvpairs.Value, this.jobanalysis.CalibratorAnalysisInfo));
                }
                // A final MultiCalibrator command follows the commands of all entries.
                cmds.Add(CmdDefine.MultiCalibrator);
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.CalibrationError, ex);
            }
        }
        /// <summary>
        /// 执行验色工作
        /// </summary>
        private void DoVerifyJob(CalibratorJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start Verifying [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.Verifying;
                this.CurrentDriverJob = job;
                if (!this.jobanalysis.AnalysisVerifyJob(job))
                {
                    this.OnDriverJobDone(DriverExceptionKeys.VerifyError, null);
                    return;
                }
                // The channel comes from the first analysed entry, and the requested steps are the
                // sum over the entries on that channel.
                job.ChannelId = this.jobanalysis.DispenseAnalysisInfos[0].ChannelId;
                job.RequenstStep = this.jobanalysis.DispenseAnalysisInfos.Where(s => s.ChannelId == job.ChannelId).Sum(s => s.DispenserSteps);
                this.suckstate = 0;
                var cmds = this.drivercommand.VerificationCmds(job, this.jobanalysis.DispenseAnalysisInfos);
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.VerifyError, ex);
            }
        }
        /// <summary>
        /// 执行批量验色工作
        /// </summary>
        private void DoMultiVerifyJob(MultiCalibratorJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start Verifying [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.Verifying;
                this.CurrentDriverJob = job;
                this.suckstate = 0;
                var cmds = new List<string>();
                var caljobdict = CommUtility.ConvertToCalJobs(job);
                if (caljobdict.Count <= 0)
                {
                    this.OnDriverJobDone(DriverExceptionKeys.VerifyError, null);
                    return;
                }
                foreach (var kvpairs in caljobdict)
                {
                    if (!this.jobanalysis.AnalysisVerifyJob(kvpairs.Value))
                    {
                        this.OnDriverJobDone(DriverExceptionKeys.VerifyError, null);
                        return;
                    }
                    job.CalParamDict[kvpairs.Key].ChannelId = this.jobanalysis.DispenseAnalysisInfos[0].ChannelId;
                    // The step total here covers every analysed entry of this sub-job.
                    job.CalParamDict[kvpairs.Key].RequenstStep = this.jobanalysis.DispenseAnalysisInfos.Sum(s => s.DispenserSteps);
                    cmds.AddRange(this.drivercommand.VerificationCmds(kvpairs.Value, this.jobanalysis.DispenseAnalysisInfos));
                }
                cmds.Add(CmdDefine.MultiCalibrator);
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.VerifyError, ex);
            }
        }
        /// <summary>
        /// 执行清洗工作
        /// </summary>
        private void DoPurgeJob(MaintenanceJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start Purge [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.Purge;
                this.CurrentDriverJob = job;
                if (this.driverconfig.Purge != 1)
                {
                    // With purging disabled the job completes as success with an empty purge list.
                    this.OnDriverJobDone(false, new List<PurgeAnalysisInfo>());
                    return;
                }
                if (!this.jobanalysis.AnalysisPurgeJob(job))
                {
                    this.OnDriverJobDone(DriverValidKeys.CanisterNoClean, null);
                    return;
                }
                var warn = DriverCommon.CheckPurgeJob(this.driverconfig, this.jobanalysis.PurgeAnalysisInfos);
                if (!string.IsNullOrEmpty(warn.Key))
                {
                    this.OnDriverJobDone(warn.Key, string.Format(CommUtility.TranslateInformation(warn.Key), warn.Value), null);
                    return;
                }
                var cmds = this.drivercommand.PurgeCmds(job, this.jobanalysis.PurgeAnalysisInfos);
                this.canstate = false;
                this.suckstate = 0;
                // Without can sensing and with dialogs on, the put-can prompt must be confirmed
                // before sending; confirming sets canstate, so E18 and E19 later fail the purge
                // instead of prompting.
                if (this.driverconfig.CheckCanPostion != 1 && DispensersConfig.Instance.DisplayPutOrMoveDialog == 1)
                {
                    var dialogmessage = CommUtility.TranslateInformation(DriverMessageKeys.PleasePutCan);
                    if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, true, this.DispenserCode, NoticeType.PutCan, ButtonType.CanPutButton, DriverMessageKeys.PleasePutCan, dialogmessage, this.CurrentDriverJob));
                    this.myautoreset.WaitOne();
                    if (this.myautoreset.ReturnResult < 0) return;
                    this.canstate = true;
                }
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.PurgeError,ex);
            }
        }
        /// <summary>
        /// 执行回流工作
        /// </summary>
        private void DoBackFlowJob(MaintenanceJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start BackFlow [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.BackFlow;
                this.CurrentDriverJob = job;
                // BackFlow 0 completes the job as success without commands.
                if (this.driverconfig.BackFlow == 0)
                {
                    this.OnDriverJobDone(false);
                    return;
                }
                // An empty canister list is accepted only for the semiautomatic double-car setup.
                if (job.CanisterIds.Length == 0)
                {
                    if (this.driverconfig.DispenserType != DispenserType.DoubleCarDispense || this.driverconfig.Semiautomatic != 1)
                    {
                        this.OnDriverJobDone(DriverExceptionKeys.BackFlowError, null);
                        return;
                    }
                }
                var cmds = this.drivercommand.Recirculation(job);
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.BackFlowError,ex);
            }
        }
        /// <summary>
        /// 执行外吹气工作
        /// </summary>
        private void DoExhaustAirJob(MaintenanceJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start ExhaustAir [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.ExhaustAir;
                this.CurrentDriverJob = job;
                if (this.driverconfig.ExhaustAir != 1)
                {
                    this.OnDriverJobDone(false);
                    return;
                }
                // A non-positive count takes the configured exhausting-air times.
                job.ExhaustAirTimes = job.ExhaustAirTimes <= 0 ? this.driverconfig.Channels.ExhaustingAirTimes : job.ExhaustAirTimes;
                if (job.CanisterIds == null || job.CanisterIds.Length == 0)
                {
                    this.OnDriverJobDone(DriverExceptionKeys.ExhaustError,null);
                    return;
                }
                var cmds = this.drivercommand.ExhaustingAir(job);
                this.canstate = false;
                if (this.driverconfig.CheckCanPostion != 1 && DispensersConfig.Instance.DisplayPutOrMoveDialog == 1)
                {
                    var dialogmessage = CommUtility.TranslateInformation(DriverMessageKeys.PleasePutCan);
                    if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, true, this.DispenserCode, NoticeType.PutCan, ButtonType.CanPutButton, DriverMessageKeys.PleasePutCan, dialogmessage, this.CurrentDriverJob));
                    this.myautoreset.WaitOne();
                    if (this.myautoreset.ReturnResult < 0) return;
                    this.canstate = true;
                }
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.ExhaustError,ex);
            }
        }
        /// <summary>
        /// 执行内吹气工作
        /// </summary>
        private void DoInnerExhaustAirJob(MaintenanceJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start InnerExhaustAir [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.InnerExhaustAir;
                this.CurrentDriverJob = job;
                if (this.driverconfig.InnerExhaustAir != 1)
                {
                    this.OnDriverJobDone(false);
                    return;
                }
                if (job.CanisterIds == null || job.CanisterIds.Length == 0)
                {
                    this.OnDriverJobDone(DriverExceptionKeys.ExhaustError,null);
                    return;
                }
                var cmds = this.drivercommand.InnerExhaustingAir(job);
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.ExhaustError,ex);
            }
        }
        /// <summary>
        /// 执行摇晃电机工作
        /// </summary>
        private void DoAgitateJob(MaintenanceJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start Or Stop Agitate [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.Agitate;
                this.CurrentDriverJob = job;
                var cmds = this.drivercommand.Agitation(job);
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.StartAgitationError,ex);
            }
        }
        /// <summary>
        /// 执行吹风工作
        /// </summary>
        private void DoExhaustWindJob(MaintenanceJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start Or Stop Exhaust Wind [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.ExhaustWind;
                this.CurrentDriverJob = job;
                if (this.driverconfig.ExhaustWind != 1)
                {
                    this.OnDriverJobDone(false);
                    return;
                }
                var cmds = this.drivercommand.ExhaustWind(job);
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone("",ex);
            }
        }
        /// <summary>
        /// 执行MoveToPosition
        /// </summary>
        private void DoMoveToPositionJob(MaintenanceJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start Move To Position [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.MoveToPosition;
                this.CurrentDriverJob = job;
                this.addingcolorflag = false;
                if (job.JobType == JobType.AddingColor)
                {
                    var warn = DriverCommon.CheckAddingColorJob(this.driverconfig, job);
                    if (!string.IsNullOrEmpty(warn))
                    {
                        this.OnDriverJobDone(DriverValidKeys.CanisterColorantNull, string.Format(CommUtility.TranslateInformation(DriverValidKeys.CanisterColorantNull), warn), null);
                        return;
                    }
                    // Adding color on simultaneous types or semiautomatic double-car setups sends
                    // nothing: the flag is set and a blocking success event waits for the caller.
                    if (this.driverconfig.DispenserType == DispenserType.SingleSimultDispense || this.driverconfig.DispenserType == DispenserType.DoubleSimultDispense || this.driverconfig.DispenserType == DispenserType.DiffSimultDispense || this.driverconfig.DispenserType == DispenserType.MixedSimultDispense || (this.driverconfig.DispenserType == DispenserType.DoubleCarDispense && (this.driverconfig.Semiautomatic == 1 || this.driverconfig.Semiautomatic == 2)))
                    {
                        this.addingcolorflag = true;
                        this.OnDriverJobDone(true);
                        return;
                    }
                }
                if (job.CanisterIds == null || job.CanisterIds.Length == 0)
                {
                    this.OnDriverJobDone(DriverExceptionKeys.MoveToFillPosError,null);
                    return;
                }
                var cmds = this.drivercommand.MoveToPosition(job);
                // With scan adding color on, an adding-color job waits for a barcode scan; only a
                // positive answer continues, and the unlock command is appended last.
                if (Configuration.IsScanAddingColor || this.driverconfig.ScanAddingColor == 1)
                {
                    if (job.JobType == JobType.AddingColor)
                    {
                        var dialogmessage = CommUtility.TranslateInformation(DriverMessageKeys.PleaseScanBarcode);
                        if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, true, this.DispenserCode, NoticeType.GenericMsg, ButtonType.CanPutButton, DriverMessageKeys.PleaseScanBarcode, dialogmessage, this.CurrentDriverJob));
                        this.myautoreset.WaitOne();
                        if (this.myautoreset.ReturnResult <= 0) return;
                        cmds.Add(CmdDefine.AddColorUnlock);
                    }
                }
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.MoveToFillPosError,ex);
            }
        }
        /// <summary>
        /// 执行开关防爆柜任务
        /// </summary>
        private void DoOCHumidorJob(MaintenanceJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start Open Or Close Humidor [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.OCHumidor;
                this.CurrentDriverJob = job;
                var cmds = this.drivercommand.ControlHumidor(job);
                // An empty command list fails the job with OpenHumidorError.
                if (cmds.Count <= 0)
                {
                    this.OnDriverJobDone(DriverExceptionKeys.OpenHumidorError,null);
                    return;
                }
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.OpenHumidorError, ex);
            }
        }
        /// <summary>
        /// 执行调试任务
        /// </summary>
        private void DoDebugJob(SingleDebugJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start Single Debug [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.SingleDebug;
                this.CurrentDriverJob = job;
                var cmds = new List<string>();
                var debugtype = job.DebugType;
                switch (debugtype)
                {
                    case DebugType.InitializeValve:
                        cmds.Add(CmdDefine.InitializeValve);
                        break;
                    case DebugType.InitializeStepMotor:
                        cmds.Add(CmdDefine.InitializeStepMotor);
                        break;
                    case DebugType.InitializeGrail:
                        cmds.Add(CmdDefine.InitializeGrail);
                        break;
                    case DebugType.OpenValve:
                        cmds.Add(CmdDefine.OpenValve);
                        break;
                    case DebugType.CloseValve:
                        cmds.Add(CmdDefine.CloseValve);
                        break;
                    case DebugType.StepMotorAscend:
                        cmds.Add(CmdDefine.StepMotorAscend(job.UpSpeed, job.UpSetp));
                        break;
                    case DebugType.StepMotorDescend:
                        cmds.Add(CmdDefine.StepMotorDescend(job.DownSpeed, job.DownStep));
                        break;
                    case DebugType.GrailCircumrotate:
                        // Car and diff sequence types turn by RoundCount rounds, at least 1; the
                        // other types use the single rotate command.
                        if (this.driverconfig.DispenserType == DispenserType.DoubleCarDispense || this.driverconfig.DispenserType == DispenserType.DiffSequenceDispense)
                            cmds.Add(CmdDefine.GrailTurnRound(job.RoundCount > 0 ? job.RoundCount : 1, job.TaskAllowBreak));
                        else
                            cmds.Add(CmdDefine.GrailCircumrotate);
                        break;
                    case DebugType.CanisterToPosition:
                        // -1 means no valid position, leaving the list empty so the job fails
                        // below.
                        var posid = DriverCommon.CheckCanisterToPositionJob(this.driverconfig, job);
                        if (posid != -1)
                        {
                            // Car and diff sequence types get the work mode command before the
                            // move.
                            if (this.driverconfig.DispenserType == DispenserType.DoubleCarDispense || this.driverconfig.DispenserType == DispenserType.DiffSequenceDispense)
                                cmds.Add(CmdDefine.WorksModel(14));
                            cmds.Add(CmdDefine.CanisterToPosition(posid));
                        }
                        break;
                    case DebugType.CanisterToEmptyPosition:
                        cmds.Add(CmdDefine.CanisterToEmptyPosition);
                        break;
                    case DebugType.PressingBarrel:
                        cmds.Add(CmdDefine.PressOrLoosenBucket(1));
                        break;
                    case DebugType.LoosenBucket:
                        cmds.Add(CmdDefine.PressOrLoosenBucket(0));
                        break;

                    default:
                        break;
                }
                if (cmds.Count <= 0)
                {
                    this.OnDriverJobDone(DriverExceptionKeys.DebugDispenserError,null);
                    return;
                }
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.DebugDispenserError,ex);
            }
        }
        /// <summary>
        /// 执行读驱动参数任务
        /// </summary>
        private void DoDriverParamJob(DriverParamJob job)
        {
            try
            {
                CommUtility.WriteInfoLog(@"Start Red Or Write Driver Params [" + this.DispenserCode + "]");
                this.DriverTask = TaskType.DriverParam;
                this.CurrentDriverJob = job;
                var cmds = job.JobType == JobType.ReadDriverParam ? this.drivercommand.ReadDispenserParam(job) : this.drivercommand.WriteDispenserParam(job);
                if (cmds.Count <= 0)
                {
                    this.OnDriverJobDone(false);
                    return;
                }
                // The TaskDone counter is reset for write jobs, which can need a second TaskDone.
                if (job.JobType == JobType.WriteDriverParam)
                    this.getdonecmdcount = 0;
                this.StartSendCmds(cmds);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverJobDone(DriverExceptionKeys.DispenserParamError,ex);
            }
        }

        /// <summary>
        /// 发送命令集
        /// </summary>
        private bool StartSendCmds(List<string> cmds)
        {
            // Batch order: SYN, SuspendBackFlow for double sequence with a limit code, the limit
            // code command, the version check when CheckVersion is 1, the job commands, BYE.
            // Example: two job commands on double sequence with a limit code and CheckVersion 1
            // give 7 entries.
            this.cmdbyestate = false;
            this.sendcmdqueue.Clear();
            this.sendcmdqueue.Enqueue(this.drivercommand.HandSyn());
            if (!string.IsNullOrEmpty(this.auniquecode))
            {
                if (this.driverconfig.DispenserType == DispenserType.DoubleSequenceDispense)
                {
                    this.sendcmdqueue.Enqueue(CmdDefine.SuspendBackFlow);
                }
                this.sendcmdqueue.Enqueue(CmdDefine.LimitComputerCommond(this.auniquecode));
            }
            if (this.driverconfig.CheckVersion == 1)
            {
                this.sendcmdqueue.Enqueue(CmdDefine.CheckSoftVersionCommond("3000"));
            }
            cmds.ForEach(s =>
            {
                this.sendcmdqueue.Enqueue(s);
            });
            this.sendcmdqueue.Enqueue(this.drivercommand.HandBye());
            // An abort requested during preprocessing drops the batch: nothing is sent and false
            // is returned.
            if (this.jobabortstate)
            {
                this.jobabortstate = false;
                return false;
            }
            // Only the first command is sent now; each ACK sends the next.
            this.currentcmd = this.sendcmdqueue.Dequeue();
            CommUtility.WriteDebugLog(CommUtility.CreateCmdLog(this.DispenserCode, this.DriverTask, true, this.currentcmd));
            var result = this.portmanage.SendCmd(this.currentcmd);
            // The job is marked as communicating after the first send, whatever the send result.
            if (this.CurrentDriverJob != null) this.CurrentDriverJob.JobState = JobState.Communicate;
            this.jobabortstate = false;
            return result;
        }
    }
}
