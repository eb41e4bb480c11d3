/*
 * Raises the controller's events and runs the completion and helper steps shared by the reply
 * handlers and task methods. Every job-done path goes through OnDriverJobDone with event
 * arguments, which marks the job done, drops a cached repair and clears the queue before
 * notifying; the blocking variants then wait on MyAutoReset and close the task only when
 * ReturnResult is not negative. Init and shutdown completion close the ports as needed and set
 * DriverInitState. The remaining helpers parse SMN and SPC replies, pace scale reads, check scale
 * range and cup capacity, and run the maintenance reminder.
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
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace SollaTra.ColorExpert.Driver.DispenserManage
{
    /// <summary>
    /// 机器控制器 - 事件处理部分
    /// </summary>
    internal partial class DriverController
    {
        /// <summary>
        /// 驱动机初始化完成
        /// </summary>
        /// <param name="isinit">初始化状态</param>
        private void OnDriverInitDone(bool isinit = true)
        {
            // Clearing the queue first keeps a late ACK from sending leftovers of the init batch.
            this.sendcmdqueue.Clear();
            this.DriverTask = TaskType.NoTask;
            // This overload reports success in the event; isinit only decides DriverInitState,
            // which stays false when InitDispenser ran without opening ports.
            this.DriverInitState = isinit;
            if (this.DriverInitDone != null)
                this.DriverInitDone(this, new DriverInitDoneEventArgs(this.DispenserCode,true));
        }
        /// <summary>
        /// 驱动机初始化失败
        /// </summary>
        /// <param name="errorcode">失败编码</param>
        private void OnDriverInitDone(string errorcode, string errormessage = null)
        {
            // After a full init or connect failure the port and scale are closed and the driver is
            // marked uninitialised; InitDriver alone keeps the connection and DriverInitState.
            if (!this.onlyinitdriver)
            {
                if (this.portmanage != null) this.portmanage.Close();
                if (this.scalemanage != null) this.scalemanage.CloseScale();
                this.DriverInitState = false;
            }
            this.sendcmdqueue.Clear();
            this.DriverTask = TaskType.NoTask;
            // An explicit message is used as given; otherwise the code is translated.
            var errortext = string.IsNullOrEmpty(errormessage) ? CommUtility.TranslateInformation(errorcode) : errormessage;
            if (this.DriverInitDone != null)
                this.DriverInitDone(this, new DriverInitDoneEventArgs(this.DispenserCode, false, errorcode, errortext));
        }
        /// <summary>
        /// 驱动机下断电完成
        /// </summary>
        /// <param name="success">是否成功</param>
        private void OnDriverShutDown(bool success, string errorcode = null, string errormessage = null)
        {
            if (success)
            {
                this.portmanage.Close();
                if (this.scalemanage != null) this.scalemanage.CloseScale();
            }
            this.sendcmdqueue.Clear();
            // A failed shutdown restores the task that was running before and leaves the driver
            // initialised.
            this.DriverTask = success ? TaskType.NoTask : this.forwardtask;
            this.DriverInitState = !success;
            var errortext = success ? null : (string.IsNullOrEmpty(errormessage) ? CommUtility.TranslateInformation(errorcode) : errormessage);
            if (this.DriverShutDownDone != null)
                this.DriverShutDownDone(this, new DriverShutDownDoneEventArgs(this.DispenserCode,success, errorcode, errortext));
        }
        /// <summary>
        /// 驱动机各类任务完成
        /// </summary>
        /// <param name="isblock">是否阻塞等待</param>
        private void OnDriverJobDone(bool isblock, object extparams = null)
        {
            var jobdonearguments = new DriverJobDoneEventArgs(true, isblock, this.CurrentDriverJob);
            jobdonearguments.ExtraPrams = extparams;
            this.OnDriverJobDone(jobdonearguments);
            // With isblock the method waits for the caller's answer; a negative ReturnResult
            // leaves the task open.
            if (isblock)
            {
                this.myautoreset.WaitOne();
                if (this.myautoreset.ReturnResult < 0) return;
            }
            this.DriverTask = TaskType.NoTask;
        }
        /// <summary>
        /// 驱动机各类任务完成 - 失败
        /// </summary>
        private void OnDriverJobDone(string errorcode, Exception ex)
        {
            // The error code is translated for the text and the failure is raised as blocking, so
            // this call waits on MyAutoReset.
            var errortext = CommUtility.TranslateInformation(errorcode);
            this.OnDriverJobDone(new DriverJobDoneEventArgs(false, true, this.CurrentDriverJob, errorcode, errortext, ex));
            this.myautoreset.WaitOne();
            if (this.myautoreset.ReturnResult < 0) return;
            this.DriverTask = TaskType.NoTask;
        }
        /// <summary>
        /// 驱动机各类任务完成 - 失败
        /// </summary>
        private void OnDriverJobDone(string errorcode, string errortext, Exception ex)
        {
            this.OnDriverJobDone(new DriverJobDoneEventArgs(false, true, this.CurrentDriverJob, errorcode, errortext, ex));
            this.myautoreset.WaitOne();
            if (this.myautoreset.ReturnResult < 0) return;
            this.DriverTask = TaskType.NoTask;
        }
        /// <summary>
        /// 驱动机各类任务完成
        /// </summary>
        /// <param name="eventargs">成功消息</param>
        private void OnDriverJobDone(DriverJobDoneEventArgs eventargs)
        {
            // jobdonestate makes later TaskDone replies for this job no-ops, repairparam is
            // dropped so BeginContinueJob sends a plain continue, and the queue is cleared so no
            // further commands go out.
            this.jobdonestate = true;
            this.repairparam = null;
            this.sendcmdqueue.Clear();
            if (this.DriverJobDone != null) this.DriverJobDone(this, eventargs);
        }
        /// <summary>
        /// 驱动机的Busy状态
        /// </summary>
        /// <param name="isbusy">是否Busy状态</param>
        private void DoBusyOrOnPower(bool isbusy)
        {
            var errorcode = isbusy ? LanguageKeys.DriverExceptionKeys.DispenserBusy : LanguageKeys.DriverMessageKeys.TurnOnPower;
            // An open job fails with a blocking event; otherwise only an OK dialog is shown, and
            // the task waits for the answer when one is set.
            if (!this.jobdonestate && this.DriverTask != TaskType.NoTask)
            {
                this.OnDriverJobDone(new DriverJobDoneEventArgs(false, true, this.CurrentDriverJob, errorcode, CommUtility.TranslateInformation(errorcode), null));
                this.myautoreset.WaitOne();
                if (this.myautoreset.ReturnResult < 0) return;
            }
            else
            {
                if (this.DriverInformation != null)
                    this.DriverInformation(this, new DriverInformationEventArgs(true, true, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.OkButton, errorcode, CommUtility.TranslateInformation(errorcode), this.CurrentDriverJob));
                if (this.DriverTask != TaskType.NoTask)
                {
                    this.myautoreset.WaitOne();
                    if (this.myautoreset.ReturnResult < 0) return;
                }
            }
            this.DriverTask = TaskType.NoTask;
        }
        /// <summary>
        /// SMN命令处理
        /// </summary>
        private void DoSMNCmd(string smncmd)
        {
            try
            {
                // Only 21-character SMN replies carry a machine number: the 14 characters from
                // index 4 are stored unless they end with the character checked here.
                if (smncmd.Length == 21)
                {
                    var temp = smncmd.Substring(4, 14);
                    if(!temp.EndsWith("ÿ")) this.machinenumber = temp;
                }
            }
            catch(Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// SPC命令处理
        /// </summary>
        private void DoSPCCmd(string spccmd)
        {
            try
            {
                var ingreds = DriverCommon.AnalysisSPCCmd(spccmd);
                if (this.UploadDriverParams != null) this.UploadDriverParams(this, new UploadDriverParamsEventArgs(this.DispenserCode, this.machinenumber, ingreds));
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }
        /// <summary>
        /// 延迟读取天平
        /// </summary>
        private void DoScaleDelayed(int time)
        {
            // Waits up to time seconds in 100 ms steps and stops early when the task leaves
            // Dispense, for example after an abort. Example: time 3 gives at most 30 sleeps.
            var sum = time * 10;
            var index = 0;
            while (index < sum && this.DriverTask == TaskType.Dispense)
            {
                index++;
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// 检查量程
        /// </summary>
        private bool CheckScaleRange(double tarevalue, DispenseJob job, out string errorcode, out string errortext)
        {
            var ischecked = false;
            errorcode = "";
            errortext = "";
            if (job != null)
            {
                //天平量程检查
                var maxweight = Math.Round(CalibratorConfig.Instance.ScaleMaxWeight - tarevalue, 3);
                // Headroom is the scale maximum minus the current tare reading; the total sums
                // PreferredWeighing, or amount times density, over all sub-jobs. Example: 1000 g
                // maximum and 300 g tare leave 700 g, so a 750 g job fails.
                var total = Math.Round(job.SubJobs.SelectMany(s => s.ColorIngredients).Sum(s => (s.PreferredWeighing > 0 ? s.PreferredWeighing : s.PreferredAmount * s.Density)), 3);
                ischecked = total > maxweight;
                if (ischecked)
                {
                    errorcode = DriverExceptionKeys.ScaleRangeFailed;
                    errortext = CommUtility.TranslateInformation(errorcode) + " [" + total.ConvertDoubleToStringWithCurent() + "g/" + maxweight.ConvertDoubleToStringWithCurent() + "g]";
                }
                else if (this.cupcapacity > 0)
                {
                    //检查杯子容量
                    var cupweight = job.ExtendedAttributes != null && job.ExtendedAttributes.ContainsKey("CupWeight") ? job.ExtendedAttributes["CupWeight"].ConvertStringToDoubleWithEn() : 0;
                    // Cup volume is the analysed amounts plus the tare reading above the job's
                    // CupWeight. Example: 400 plus (300 − 100) gives 600, over a capacity of 500.
                    // The total is kept for the repair check in ContinueJob.
                    this.totalvolume = Math.Round(this.jobanalysis.DispenseAnalysisInfos.Sum(s => s.PreferredAmount) + (tarevalue > cupweight ? tarevalue - cupweight : 0), 3);
                    ischecked = this.totalvolume > this.cupcapacity;
                    if (ischecked)
                    {
                        errorcode = DriverExceptionKeys.SpillCheckingFailed;
                        errortext = CommUtility.TranslateInformation(errorcode) + " [" + totalvolume.ConvertDoubleToStringWithCurent() + "ml/" + cupcapacity.ConvertDoubleToStringWithCurent() + "ml]";
                    }
                }
            }
            return ischecked;
        }
        /// <summary>
        /// 维护提示
        /// </summary>
        private void MaintenanceNotify()
        {
            try
            {
                //提示人工维护设备
                var maintenanceremind = DriverCommon.GetMaintenanceRemind(this.driverconfig);
                // An empty key means no reminder is due; the dispense counter is reset either way.
                if (!string.IsNullOrEmpty(maintenanceremind.Key))
                {
                    CommUtility.WriteInfoLog(@"Notify user maintenance dispenser. [" + this.DispenserCode + "]");
                    // The device is notified before and after the dialog only when initialised,
                    // idle and NotifyDispenser is 1.
                    if (this.DriverInitState && this.DriverTask == TaskType.NoTask && this.driverconfig.NotifyDispenser == 1)
                    {
                        this.currentcmd = CmdDefine.NotifyMaintenance(0);
                        CommUtility.WriteDebugLog(CommUtility.CreateCmdLog(this.DispenserCode,this.DriverTask, true, this.currentcmd));
                        this.portmanage.SendCmd(this.currentcmd);
                    }
                    if (this.DriverInformation != null)
                        this.DriverInformation(this, new DriverInformationEventArgs(true, true, false, DispensersConfig.Instance.LockedDuration, this.DispenserCode, NoticeType.GenericMsg, ButtonType.OkButton, maintenanceremind.Key, maintenanceremind.Value, null));
                    // Blocks until the reminder dialog is answered, whatever the answer.
                    this.myautoreset.WaitOne();
                    if (this.DriverInitState && this.DriverTask == TaskType.NoTask && this.driverconfig.NotifyDispenser == 1)
                    {
                        this.currentcmd = CmdDefine.NotifyMaintenance(1);
                        CommUtility.WriteDebugLog(CommUtility.CreateCmdLog(this.DispenserCode, this.DriverTask, true, this.currentcmd));
                        this.portmanage.SendCmd(this.currentcmd);
                    }
                }
                // The dispense counter restarts after every call, whether or not a reminder was
                // due.
                this.driverconfig.DispensedTimes = 0;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }
    }
}
