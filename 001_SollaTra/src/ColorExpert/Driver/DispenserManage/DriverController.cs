/*
 * Builds the controller, brings the dispenser up and routes caller requests to the private task
 * and query methods. InitDispenser creates the configuration plus the job-analysis and
 * command-builder pair that matches the dispenser type, then opens the scale and the device port;
 * ConnectDispenser only reopens the ports for a configuration that already exists. BeginDriverJob
 * maps each JobType to one Do...Job method, which queues and sends commands, and the results come
 * back later through the reply handlers and the events. The query methods delegate to DriverCommon
 * or the job analysis with the loaded configuration, so they expect InitDispenser to have run
 * first.
 */
using SollaTra.ColorExpert.Driver.CommunicateManage;
using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.DispenserCommand;
using SollaTra.ColorExpert.Driver.JobAnalysis;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.ScaleDriver;
using SollaTra.ColorExpert.LanguageKeys;
using SollaTra.Common.Utility;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace SollaTra.ColorExpert.Driver.DispenserManage
{
    /// <summary>
    /// 机器控制器
    /// </summary>
    internal partial class DriverController
    {
        /// <summary>
        /// Device machine number read from an SMN reply during driver init; stays empty until such
        /// a reply arrives, and is sent along with uploaded errors and parameters.
        /// </summary>
        private string machinenumber = "";
        /// <summary>
        /// Code sent with CmdDefine.LimitComputerCommond at the head of every command batch when it
        /// is not empty; filled from GetLocalGuidID(32) when LimitComputer is 1, or set by
        /// SetLimitedKey.
        /// </summary>
        private string auniquecode = "";
        /// <summary>
        /// Whether put-can and move-can dialogs are shown for the current dispense job;
        /// DoDispenseJob recomputes it from DisplayPutOrMoveDialog and the job's HiddenCanTips
        /// attribute.
        /// </summary>
        private bool isdisplaycantips = true;


        /// <summary>
        /// 机器控制器(公用配置文件目录)
        /// </summary>
        public DriverController(string dispensercode = null)
        {
            // Exceptions during construction are swallowed, so a controller object is returned
            // even if parameter, language or configuration setup fails part way.
            try
            {
                this.InitPrams();
                CommUtility.InitLanguage();
                // A null or empty code falls back to the default dispenser named in the shared
                // dispensers configuration.
                this.DispenserCode = !string.IsNullOrEmpty(dispensercode) ? dispensercode : DispensersConfig.Instance.DefDispenser;
            }
            catch { }
        }
        /// <summary>
        /// 机器控制器(指定配置目录)
        /// </summary>
        public DriverController(string userdatapath,string dispensercode = null)
        {
            try
            {
                this.InitPrams();
                // The user data path is assigned before the language is initialised from that same
                // path.
                Configuration.AppUserDataPath = userdatapath;
                CommUtility.InitLanguage(userdatapath,DispensersConfig.Instance.Language);
                this.DispenserCode = !string.IsNullOrEmpty(dispensercode) ? dispensercode : DispensersConfig.Instance.DefDispenser;
            }
            catch { }
        }
        /// <summary>
        /// 机器控制器(指定语言配置)
        /// </summary>
        public DriverController(string userdatapath,string languagename, string dispensercode = null)
        {
            try
            {
                this.InitPrams();
                Configuration.AppUserDataPath = userdatapath;
                CommUtility.InitLanguage(userdatapath,languagename);
                this.DispenserCode = !string.IsNullOrEmpty(dispensercode) ? dispensercode : DispensersConfig.Instance.DefDispenser;
            }
            catch { }
        }

        #region // 驱动控制部分
        /// <summary>
        /// 初始化机器
        /// </summary>
        public void InitDispenser(bool isopenport = true)
        {
            try
            {
                this.DriverNewState = false;
                this.onlyinitdriver = false;
                // The configuration is built only on the first call; later calls keep the existing
                // object and its settings, as well as the suck-back setting derived from it.
                if (this.driverconfig == null)
                {
                    CommUtility.WriteSystemLog(@"Init Dispenser Config [" + this.DispenserCode + @"]");
                    this.driverconfig = new DispenserConfig(this.DispenserCode);
                    this.SetSuckBackMoto();
                    // With LimitComputer 1 a local identifier becomes the code that StartSendCmds
                    // places at the start of each batch.
                    if (this.driverconfig.LimitComputer == 1) this.auniquecode = CommonUtlity.GetLocalGuidID(32);
                }
                // The analysis and command objects are created together, once, from the dispenser
                // type; each Do...Job method analyses a job with the first and builds commands
                // from the analysis results with the second, so both come from the same case.
                if (this.jobanalysis == null && this.drivercommand == null)
                {
                    CommUtility.WriteSystemLog(@"Init Dispenser Job Analysis And Driver Command [" + this.DispenserCode + @"]");
                    switch (this.driverconfig.DispenserType)
                    {
                        case DispenserType.SingleSequenceDispense:
                            this.jobanalysis = new SingleSequenceJobAnalysis(this.driverconfig);
                            this.drivercommand = new SingleSequenceCommand(this.driverconfig);
                            break;
                        case DispenserType.DoubleSequenceDispense:
                            this.jobanalysis = new DoubleSequenceJobAnalysis(this.driverconfig);
                            this.drivercommand = new DoubleSequenceCommand(this.driverconfig);
                            break;
                        case DispenserType.DiffSequenceDispense:
                            this.jobanalysis = new DiffSequenceJobAnalysis(this.driverconfig);
                            this.drivercommand = new DiffSequenceCommand(this.driverconfig);
                            break;
                        case DispenserType.SingleSimultDispense:
                            this.jobanalysis = new SingleSimultJobAnalysis(this.driverconfig);
                            this.drivercommand = new SingleSimultCommand(this.driverconfig);
                            break;
                        case DispenserType.DoubleSimultDispense:
                            this.jobanalysis = new DoubleSimultJobAnalysis(this.driverconfig);
                            this.drivercommand = new DoubleSimultCommand(this.driverconfig);
                            break;
                        case DispenserType.DiffSimultDispense:
                            this.jobanalysis = new DiffSimultJobAnalysis(this.driverconfig);
                            this.drivercommand = new DiffSimultCommand(this.driverconfig);
                            break;
                        case DispenserType.MixedSimultDispense:
                            this.jobanalysis = new MixedSimultJobAnalysis(this.driverconfig);
                            this.drivercommand = new MixedSimultCommand(this.driverconfig);
                            break;
                        case DispenserType.DoubleCarDispense:
                            this.jobanalysis = new DoubleCarJobAnalysis(this.driverconfig);
                            this.drivercommand = new DoubleCarCommand(this.driverconfig);
                            break;
                        // A dispenser type not listed above falls back to the single sequence
                        // pair.
                        default:
                            this.jobanalysis = new SingleSequenceJobAnalysis(this.driverconfig);
                            this.drivercommand = new SingleSequenceCommand(this.driverconfig);
                            break;
                    }
                }
                // The objects are ready from here on even if no port is opened afterwards.
                this.DriverNewState = true;
                // The scale is opened only for WeighingEnable 1 or 2, outside the service temp
                // configuration and only when ports are to be opened; a failure reports
                // InitScaleFailed and returns before the dispenser port is touched.
                if ((driverconfig.WeighingEnable == 1 || driverconfig.WeighingEnable == 2) && !Configuration.IsServiceTmpConfig && isopenport)
                {
                    CommUtility.WriteSystemLog(@"Init Scale Communicate [" + this.DispenserCode + @" : " + this.driverconfig.ScaleName + @" : " + this.driverconfig.ScalePort + "]");
                    if (!this.OpenScale())
                    {
                        this.OnDriverInitDone(DriverExceptionKeys.InitScaleFailed);
                        return;
                    }
                }
                if (isopenport)
                {
                    CommUtility.WriteSystemLog(@"Init Dispenser Communicate [" + this.DispenserCode + @"]");
                    // OpenDispenser checks that the device is online and, with true, starts the
                    // driver init batch, whose replies end in an init-done event.
                    this.OpenDispenser(true);
                }
                // Without opening ports there is no device reply to wait for, so init-done is
                // raised at once; the false argument leaves DriverInitState false while the event
                // itself reports success.
                if (!isopenport)
                {
                    CommUtility.WriteSystemLog(@"Init Dispenser Success [" + this.DispenserCode + @"]");
                    this.OnDriverInitDone(false);
                }
            }
            catch (Exception ex)
            {
                // Any exception here, for example while building the configuration, is reported as
                // DispenserInitError, which also closes the ports because onlyinitdriver was
                // cleared above.
                CommUtility.WriteErrorLog(ex);
                this.OnDriverInitDone(DriverExceptionKeys.DispenserInitError);
            }
        }
        /// <summary>
        /// 连接机器
        /// </summary>
        public void ConnectDispenser(bool isinitdriver = true)
        {
            try
            {
                // Relies on driverconfig created by an earlier InitDispenser; if it is null the
                // access throws and is reported as DispenserInitError through the catch.
                this.DriverInitState = false;
                this.onlyinitdriver = false;
                if ((this.driverconfig.WeighingEnable == 1 || this.driverconfig.WeighingEnable == 2) && !Configuration.IsServiceTmpConfig)
                {
                    CommUtility.WriteSystemLog(@"Init Scale Communicate [" + this.DispenserCode + @" : " + this.driverconfig.ScaleName + @" : " + this.driverconfig.ScalePort + "]");
                    if (!this.OpenScale())
                    {
                        this.OnDriverInitDone(DriverExceptionKeys.InitScaleFailed);
                        return;
                    }
                }
                CommUtility.WriteSystemLog(@"Init Dispenser Communicate [" + this.DispenserCode + @"]");
                // With isinitdriver false, the device is only checked for being online and
                // init-done is raised without sending the init batch.
                this.OpenDispenser(isinitdriver);
            }
            catch(Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                this.OnDriverInitDone(DriverExceptionKeys.DispenserInitError);
            }
        }
        /// <summary>
        /// 仅初始化驱动机
        /// </summary>
        public void InitDriver()
        {
            // The flag keeps the ports open and DriverInitState unchanged if this init fails,
            // because OnDriverInitDone closes them only when it is false.
            this.onlyinitdriver = true;
            this.DriverInit();
        }
        /// <summary>
        /// 关闭机器
        /// </summary>
        public void ShutDownDispenser()
        {
            this.onlyinitdriver = false;
            this.jobabortstate = false;
            // Clearing jobabortstate keeps StartSendCmds from dropping the shutdown batch.
            this.DriverShutDown();
        }
        /// <summary>
        /// 关闭端口
        /// </summary>
        public void ClosePort()
        {
            // Marks the driver as not initialised before closing; the scale is closed only if one
            // was opened.
            this.DriverInitState = false;
            this.onlyinitdriver = false;
            this.portmanage.Close();
            if(this.scalemanage != null) this.scalemanage.CloseScale();
        }
        /// <summary>
        /// 获取机器编号
        /// </summary>
        public string GetMachineNumber()
        {
            return this.machinenumber;
        }
        /// <summary>
        /// 设置唯一标识码
        /// </summary>
        public void SetLimitedKey(string limitedkey)
        {
            this.auniquecode = limitedkey;
        }
        /// <summary>
        /// 中断任务
        /// </summary>
        public void BeginAbortJob()
        {
            this.AbortJob();
        }
        /// <summary>
        /// 继续任务
        /// </summary>
        public void BeginContinueJob()
        {
            // Without a cached repair, or when the current task is not a dispense, a plain
            // continue is sent; a repair cached by DoScaleWeight resumes with its canister, amount
            // and small-nozzle choice.
            if (repairparam == null || this.DriverTask != TaskType.Dispense)
            {
                this.ContinueJob();
                return;
            }
            this.ContinueJob(repairparam.CanisterId,repairparam.RepairAmount,repairparam.SmallNozzleRepair);
        }
        /// <summary>
        /// 开始任务
        /// </summary>
        public void BeginDriverJob(BaseJob job)
        {
            // Clears any pending abort flag so that the new job's batch is sent by StartSendCmds.
            this.jobabortstate = false;
            // Each job type goes to one Do...Job method; the as casts give null when the object is
            // not of the expected class, so the JobType and the job class have to match.
            switch (job.JobType)
            {
                case JobType.Dispense://配料/打印
                case JobType.MDispense:
                    this.DoDispenseJob(job as DispenseJob);
                    break;
                case JobType.PerPutOut://校色/验色
                case JobType.Calibrating:
                    // Calibrating and verifying accept a single CalibratorJob; any other object is
                    // cast to MultiCalibratorJob.
                    if(job is CalibratorJob)
                        this.DoCalibratorJob(job as CalibratorJob);
                    else
                        this.DoMultiCalibratorJob(job as MultiCalibratorJob);
                    break;
                case JobType.Verifying:
                    if (job is CalibratorJob)
                        this.DoVerifyJob(job as CalibratorJob);
                    else
                        this.DoMultiVerifyJob(job as MultiCalibratorJob);
                    break;
                case JobType.AllPurge://清洗
                case JobType.SmartPurge:
                case JobType.PartPurge:
                case JobType.SinglePurge:
                    this.DoPurgeJob(job as MaintenanceJob);
                    break;
                case JobType.BackFlow://回流
                    this.DoBackFlowJob(job as MaintenanceJob);
                    break;
                case JobType.ExhaustAir://吹气
                    this.DoExhaustAirJob(job as MaintenanceJob);
                    break;
                case JobType.InnerExhaustAir://內吹气
                    this.DoInnerExhaustAirJob(job as MaintenanceJob);
                    break;
                case JobType.StartAgitate://摇晃电机
                case JobType.StopAgitate:
                    this.DoAgitateJob(job as MaintenanceJob);
                    break;
                case JobType.StartExhaustWind:
                case JobType.StopExhaustWind:
                    this.DoExhaustWindJob(job as MaintenanceJob);
                    break;
                case JobType.AddingColor://添色
                case JobType.CleanNozzle:
                case JobType.RushCleansing:
                case JobType.RepairValve://快速修正
                    this.DoMoveToPositionJob(job as MaintenanceJob);
                    break;
                case JobType.OpenHumidor://打开/关闭防爆柜
                case JobType.CloseHumidor:
                    this.DoOCHumidorJob(job as MaintenanceJob);
                    break;
                case JobType.SingleDebug:
                    this.DoDebugJob(job as SingleDebugJob);
                    break;
                case JobType.ReadDriverParam:
                case JobType.WriteDriverParam:
                    this.DoDriverParamJob(job as DriverParamJob);
                    break;
                case JobType.DispensePrepare:
                    this.DoDispensePrepareJob(job as DispensePrepareJob);
                    break;
                // Job types not listed here are ignored without any event, so the caller receives
                // no job-done report for them.
                default:
                    break;
            }
        }
        #endregion

        #region // 业务处理部分
        /// <summary>
        /// 检查设备是否需要维护
        /// </summary>
        public bool CheckMaintenance()
        {
            var ischeck = DriverCommon.CheckMaintenance(this.driverconfig);
            // A due maintenance restarts the maintenance clock at the current time before
            // returning true.
            if (ischeck) this.driverconfig.MaintenanceTime = DateTime.Now;
            return ischeck;
        }
        /// <summary>
        /// 检查油罐是否低于液位
        /// </summary>
        public string CheckCanisterLevel()
        {
            return DriverCommon.CheckCanisterLevel(this.driverconfig);
        }
        /// <summary>
        /// 检查设备是否允许开启智能清洗
        /// </summary>
        public bool CheckSmartPugure()
        {
            return DriverCommon.CheckSmartPugure(this.driverconfig);
        }
        /// <summary>
        /// 获取需要添色的瓶号列表
        /// </summary>
        public List<int> GetNeedAddingCanisters(bool isall)
        {
            return DriverCommon.GetNeedAddingCanisters(this.driverconfig, isall);
        }
        /// <summary>
        /// 获取可以清洗的瓶号列表
        /// </summary>
        public int[] GetCanPugureCanisters(bool issmart)
        {
            return DriverCommon.GetCanPugureCanisters(this.driverconfig, issmart);
        }
        /// <summary>
        /// 获取当前瓶罐号
        /// </summary>
        public int GetCurrentCanId()
        {
            var canid = 0;
            if (this.jobanalysis != null && this.driverconfig != null)
            {
                // Maps the position last reported by an SGT reply to the canister on that channel;
                // returns 0 when nothing matches, before init, or before any position was
                // reported.
                var channel = this.driverconfig.Channels.ChannelSet.FirstOrDefault(s => s.Pos == this.jobanalysis.CurrentPosId);
                if (channel != null) canid = channel.CanisterId;
            }
            return canid;
        }
        /// <summary>
        /// 检查是否需要添色
        /// </summary>
        public MaintenanceJob CheckIsNeedAddingColor(DispenseJob job)
        {
            return this.jobanalysis.CheckIsNeedAddingColor(job);
        }
        /// <summary>
        /// 解析染色剂
        /// </summary>
        public List<ColorIngredient> AnalysisColorIngred(ColorIngredient ingred)
        {
            return PublicUtility.AnalysisColorIngredient(ingred,this.driverconfig);
        }
        /// <summary>
        /// 检查配液精度
        /// </summary>
        public bool CheckDispenseAccuracy(ColorIngredient ingred)
        {
            // With weighing shielded for the current job, the check is skipped and reports no
            // shortfall.
            if (this.shieldweight) return false;
            // Target weight is PreferredWeighing when positive, otherwise volume times density,
            // rounded to 6 and then 3 decimals. Example: amount 10 with density 1.25 gives 12.5 g.
            var tarevalue = Math.Round(Math.Round(ingred.PreferredWeighing > 0 ? ingred.PreferredWeighing : ingred.PreferredAmount * ingred.Density, 6), 3);
            var rangevalue = this.driverconfig.GetRangeTolerance(tarevalue);
            var differenceevalue = Math.Round(Math.Round(tarevalue - ingred.ActualWeighing, 6), 3);
            // Only a shortfall counts: target 12.5 and actual 12.3 give 0.2, which is compared
            // with the tolerance for 12.5; an overdose gives a negative difference and returns
            // false.
            return differenceevalue > rangevalue;
        }
        /// <summary>
        /// 重置染色剂剩余配液量
        /// </summary>
        public void ResetColorIngredient(ColorIngredient ingred)
        {
            var tarevalue = Math.Round(Math.Round(ingred.PreferredWeighing > 0 ? ingred.PreferredWeighing : ingred.PreferredAmount * ingred.Density, 6), 3);
            // Turns the ingredient into what is still missing: target 12.5 g and actual 12.3 g
            // leave 0.2 g, and with density 1.25 the new preferred amount becomes 0.16.
            ingred.PreferredWeighing = Math.Round(Math.Round(tarevalue - ingred.ActualWeighing, 6), 3);
            ingred.PreferredAmount = Math.Round(Math.Round(ingred.PreferredWeighing / ingred.Density, 6), 3);
            // Clears the measured, dispensed and cumulative counters and the pre-repair status so
            // the remainder is handled as a fresh dispense.
            ingred.ActualWeighing = 0;
            ingred.DispensedAmount = 0;
            ingred.CurrentAmount = 0;
            ingred.CumulativeAmount = 0;
            ingred.PreRepairStatus = 0;
        }
        /// <summary>
        /// 维护提示
        /// </summary>
        public void NotifyMaintenance()
        {
            // Runs on the calling thread; when a reminder is due it blocks on MyAutoReset until
            // the dialog is answered.
            this.MaintenanceNotify();
        }
        #endregion
    }
}
