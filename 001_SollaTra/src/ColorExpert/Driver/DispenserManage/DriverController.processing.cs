/*
 * Holds two steps of a dispense: DoLaserPos decides whether to pause on a continue dialog or
 * resume the device, and DoDispenseDoneAmount books what is left at TaskDone. Sequence and car
 * types read the amounts from the current sub-job's ingredients, the others from the job analysis;
 * both feed progress events, last-dispense times and the optional parameter upload.
 * DoDispensedTimes counts finished jobs towards the planned maintenance interval.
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
    /// 机器控制器 - 业务处理部分
    /// </summary>
    internal partial class DriverController
    {
        /// <summary>
        /// 添加定位线
        /// </summary>
        private void DoLaserPos()
        {
            // The dialog appears only for the first sub-job when DisplayLaserPosDialog is 1, with
            // the timer stopped while it waits; otherwise the device continues at once.
            if (this.driverconfig.DisplayLaserPosDialog == 1 && (this.CurrentDriverJob as DispenseJob).SubJobs[0].IsFirstSubJob)
            {
                this.portmanage.SetTimer(false, 3);
                var dialogmessage = CommUtility.TranslateInformation(DriverMessageKeys.ContinueDispenseing);
                if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.ContinueJob, ButtonType.ContinueButton, DriverMessageKeys.ContinueDispenseing, dialogmessage, this.CurrentDriverJob));
                return;
            }
            this.ContinueJob();
        }
        /// <summary>
        /// 配料完成事件通知
        /// </summary>
        private void DoDispenseDoneAmount(DispenseJob job)
        {
            var dispenseprogress = new Dictionary<string, double>();
            if (this.driverconfig.DispenserType == DispenserType.SingleSequenceDispense || this.driverconfig.DispenserType == DispenserType.DoubleSequenceDispense || this.driverconfig.DispenserType == DispenserType.DoubleCarDispense || this.driverconfig.DispenserType == DispenserType.DiffSequenceDispense)
            {
                foreach (var ingred in job.SubJobs[0].ColorIngredients)
                {
                    // Only ingredients whose dispensed amount differs from the preferred one are
                    // booked, with the difference: preferred 5 and dispensed 3 book 2.
                    if (ingred.DispensedAmount != ingred.PreferredAmount)
                    {
                        var currentdensity = ingred.PreferredAmount - ingred.DispensedAmount;
                        DriverCommon.UpdateCurrentAmount(ingred.TaskId, ingred.CanisterId, currentdensity, this.driverconfig, job);
                        if (!dispenseprogress.ContainsKey(ingred.DisplayComponentCode))
                        {
                            dispenseprogress.Add(ingred.DisplayComponentCode, currentdensity);
                        }
                        else
                        {
                            // Ingredients sharing a display code add up into one progress entry.
                            dispenseprogress[ingred.DisplayComponentCode] += currentdensity;
                        }
                    }
                }
                // The last-dispense time is saved for every channel holding one of this sub-job's
                // canisters.
                var canisters = this.driverconfig.Channels.ChannelSet.Where(s => job.SubJobs[0].ColorIngredients.Exists(c => c.CanisterId == s.CanisterId)).ToList();
                this.driverconfig.Channels.SaveLastDispenseTimes(canisters, DateTime.Now);
            }
            else
            {
                foreach (var analysisinfo in this.jobanalysis.DispenseAnalysisInfos)
                {
                    if (analysisinfo.PreferredAmount != analysisinfo.DispenserAmount)
                    {
                        var currentdensity = analysisinfo.PreferredAmount - analysisinfo.DispenserAmount;
                        var ingred = DriverCommon.UpdateCurrentAmount(analysisinfo.TaskId, analysisinfo.CanisterId, currentdensity, this.driverconfig, job);
                        // Keys combine task id and display code, so the same colorant in different
                        // tasks stays separate.
                        var key = CommUtility.ZuHeComponentCode(analysisinfo.TaskId, ingred.DisplayComponentCode);
                        if (!dispenseprogress.ContainsKey(key))
                        {
                            dispenseprogress.Add(key, currentdensity);
                        }
                        else
                        {
                            dispenseprogress[key] += currentdensity;
                        }
                    }
                }
                var canisters = this.driverconfig.Channels.ChannelSet.Where(s => this.jobanalysis.DispenseAnalysisInfos.Exists(d => d.CanisterId == s.CanisterId && d.PosId == s.Pos)).ToList();
                this.driverconfig.Channels.SaveLastDispenseTimes(canisters, DateTime.Now);
            }
            // No progress event is raised when nothing was left to book.
            if (dispenseprogress.Count > 0)
            {
                if (this.DispenseProgress != null) this.DispenseProgress(this, new DispenseProgressEventArgs(job, dispenseprogress));
            }
            if (DispensersConfig.Instance.UploadDriverData == 1)
            {
                List<ColorIngredient> ingreds = null;
                if (this.driverconfig.DispenserType == DispenserType.SingleSequenceDispense || this.driverconfig.DispenserType == DispenserType.DoubleSequenceDispense || this.driverconfig.DispenserType == DispenserType.DoubleCarDispense || this.driverconfig.DispenserType == DispenserType.DiffSequenceDispense)
                {
                    // The uploaded copies use ComponentCode as DisplayComponentCode.
                    ingreds = job.SubJobs[0].ColorIngredients.Select(s => new ColorIngredient() { CanisterId = s.CanisterId, PosId = s.PosId, ComponentCode = s.ComponentCode, DisplayComponentCode = s.ComponentCode, DispensedAmount = s.DispensedAmount }).ToList();
                }
                else
                {
                    ingreds = this.jobanalysis.DispenseAnalysisInfos.Select(s => new ColorIngredient() { CanisterId = s.CanisterId, PosId = s.PosId, ComponentCode = s.ComponentCode, DisplayComponentCode = s.ComponentCode, DispensedAmount = s.DispenserAmount }).ToList();
                }
                if (this.UploadDriverParams != null) this.UploadDriverParams(this, new UploadDriverParamsEventArgs(this.DispenserCode, this.machinenumber, ingreds));
            }
        }
        /// <summary>
        /// 配料次数统计
        /// </summary>
        private void DoDispensedTimes()
        {
            try
            {
                // Counting happens only when a planned count is set; DoDispenseJob compares the
                // two before each job.
                if (this.driverconfig.PlannedDispenseTimes > 0) this.driverconfig.DispensedTimes += 1;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }
    }
}
