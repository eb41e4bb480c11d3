/*
 * Prepares controller state and opens the connections. InitPrams creates the wait handle and
 * queue; OpenScale and OpenDispenser create the scale and port objects, and OpenDispenser
 * subscribes the reply and error handlers before checking that the device is online. If the
 * configured serial port does not answer, TraversalAllPorts tries the other serial ports and saves
 * the first that works. The taring and weighing helpers run on background actions started by STC
 * replies and, after reading the scale, resume the device with ContinueJob, resume it with a
 * repair, or stop with a dialog.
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

namespace SollaTra.ColorExpert.Driver.DispenserManage
{
    /// <summary>
    /// 机器控制器 - 开关机处理部分
    /// </summary>
    internal partial class DriverController
    {
        /// <summary>
        /// 初始化系列参数
        /// </summary>
        private void InitPrams()
        {
            // Called first in every constructor, so the queue and wait handle exist before any
            // other member uses them.
            this.myautoreset = new MyAutoResetEvent();
            this.sendcmdqueue = new Queue<string>();
            this.DriverNewState = false;
            this.DriverInitState = false;
            this.IsWaitTask = false;
            this.DriverTask = TaskType.NoTask;
            this.CurrentDriverJob = null;
        }
        /// <summary>
        /// SCMVersion处理
        /// </summary>
        private void SetSCMVersion()
        {
            // The parsed version is stored and the configuration saved each time a version reply
            // arrives.
            this.driverconfig.SCMVersion = DriverCommon.AnalysisVersionCmd(this.scmversioncmd);
            this.driverconfig.SaveConfig();
        }
        /// <summary>
        /// 是否是吸机型
        /// </summary>
        private void SetSuckBackMoto()
        {
            // Suck-back handling applies only to simultaneous types with SuckBackMoto 1; for the
            // single and double simultaneous types IsDoFunction with model and SCM version decides
            // instead, regardless of SuckBackMoto.
            this.suckbackmoto = this.driverconfig.SuckBackMoto == 1 && (this.driverconfig.DispenserType == DispenserType.SingleSimultDispense || this.driverconfig.DispenserType == DispenserType.DoubleSimultDispense || this.driverconfig.DispenserType == DispenserType.DiffSimultDispense || this.driverconfig.DispenserType == DispenserType.MixedSimultDispense);
            if (this.driverconfig.DispenserType == DispenserType.SingleSimultDispense || this.driverconfig.DispenserType == DispenserType.DoubleSimultDispense)
            {
                this.suckbackmoto = DispensersConfig.Instance.IsDoFunction(0, this.driverconfig.DispenserModel, this.driverconfig.SCMVersion);
            }
        }
        /// <summary>
        /// 打开数据线端口
        /// </summary>
        private bool OpenScale()
        {
            // Any earlier scale connection is closed and replaced.
            if (this.scalemanage != null) this.scalemanage.CloseScale();
            this.scalemanage = new ScaleManage(this.driverconfig.ScaleName);
            return this.scalemanage.OpenScale(this.driverconfig.ScalePort, true);
        }
        /// <summary>
        /// 外部配料
        /// </summary>
        private void DoThrowTare()
        {
            // External taring for WeighingEnable 2 after the configured settling delay; skipped if
            // the task left Dispense meanwhile.
            if (this.driverconfig.WeighingEnable == 2 && !this.shieldweight && this.scalemanage != null)
            {
                this.DoScaleDelayed(this.driverconfig.ReadScaleDelayed);
                if (this.DriverTask == TaskType.Dispense) this.scalemanage.ThrowTare();
            }
        }
        /// <summary>
        /// 内部配料
        /// </summary>
        private void DoThrowTare(ColorIngredient ingred)
        {
            this.spillchecking = false;
            this.repairparam = null;
            // Taring happens only while nothing of this ingredient has been dispensed; otherwise,
            // as after a repair, the device simply continues.
            if (ingred.DispensedAmount <= 0 && this.scalemanage != null)
            {
                this.DoScaleDelayed(this.driverconfig.ReadScaleDelayed);
                if (this.DriverTask == TaskType.Dispense)
                {
                    double reactgweighing;
                    // A failed tare stops the timer and shows a Continue dialog instead of
                    // resuming the device.
                    if (!this.scalemanage.ThrowTare(out reactgweighing))
                    {
                        this.portmanage.SetTimer(false, 3);
                        var errortext = CommUtility.TranslateInformation(DriverExceptionKeys.ScaleZeroFailed);
                        if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.ContinueButton, DriverExceptionKeys.ScaleZeroFailed, errortext, this.CurrentDriverJob));
                        CommUtility.WriteInfoLog(@"Track Log: " + errortext);
                        return;
                    }
                    // The scale range and cup check runs once per dispense job with the first tare
                    // reading; DoDispenseJob resets isredtarevalue.
                    if (!this.isredtarevalue)
                    {
                        this.isredtarevalue = true;
                        string errorcode, errortext;
                        if (this.CheckScaleRange(reactgweighing, this.CurrentDriverJob as DispenseJob, out errorcode, out errortext))
                        {
                            this.portmanage.SetTimer(false, 3);
                            if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.ContinueButton, errorcode, errortext, this.CurrentDriverJob));
                            CommUtility.WriteInfoLog(@"Track Log: " + errortext);
                            return;
                        }
                    }
                }
            }
            // Resumes the device only if the task is still Dispense.
            if (this.DriverTask == TaskType.Dispense)
                this.ContinueJob();
        }
        /// <summary>
        /// 称重配料
        /// </summary>
        private void DoScaleWeight(ColorIngredient ingred)
        {
            this.spillchecking = false;
            this.repairparam = null;
            if (this.scalemanage != null)
            {
                this.DoScaleDelayed(this.driverconfig.ReadScaleDelayed);
                if (this.DriverTask == TaskType.Dispense)
                {
                    // WeighingTreatment compares the scale reading with the ingredient, the second
                    // argument being whether OperationStatus is 0, and returns progress, a repair
                    // amount and whether the result is acceptable.
                    var result = DriverCommon.WeighingTreatment(this.scalemanage.GetWeightNoDelay(), this.scalemanage.OperationStatus == 0, this.driverconfig, ingred);
                    CommUtility.WriteDebugLog(@"Weighing dispense progress : " + ingred.DisplayComponentCode + "(" + ingred.CanisterId + @") [" + ingred.ActualWeighing.ConvertDoubleToStringWithEn() + "g/" + ingred.PreferredWeighing.ConvertDoubleToStringWithEn() + "g]");
                    var dispenseprogress = new Dictionary<string, double>();
                    dispenseprogress.Add(ingred.DisplayComponentCode, result.CurrentAmount);
                    if (this.DispenseProgress != null) this.DispenseProgress(this, new DispenseProgressEventArgs(this.CurrentDriverJob as DispenseJob, dispenseprogress));
                    if (result.IsRepair)
                    {
                        // The repair is cached before the qualification check so that a Continue
                        // answer through BeginContinueJob can resume with it.
                        this.repairparam = new RepairParamCache();
                        this.repairparam.CanisterId = ingred.CanisterId;
                        this.repairparam.RepairAmount = result.RepairAmount;
                        // Small-nozzle repair needs SmallNozzleRepair 1 and either PreRepairType
                        // 0, or PreRepairType 2 or more with PreRepairStatus 3.
                        this.repairparam.SmallNozzleRepair = (this.driverconfig.SmallNozzleRepair == 1) && (this.driverconfig.PreRepairType == 0 || (this.driverconfig.PreRepairType >= 2 && ingred.PreRepairStatus == 3));
                    }
                    if (!result.IsQualified)
                    {
                        this.portmanage.SetTimer(false, 3);
                        if (this.DriverInformation != null) this.DriverInformation(this, new DriverInformationEventArgs(true, false, this.DispenserCode, NoticeType.ErrorMsg, ButtonType.ContinueButton, result.ErrorCode, result.ErrorText, this.CurrentDriverJob));
                        CommUtility.WriteInfoLog(@"Track Log: " + result.ErrorText);
                        return;
                    }
                    // An acceptable result with a repair resumes with the repair; otherwise the
                    // device just continues.
                    if (result.IsRepair && this.DriverTask == TaskType.Dispense)
                    {
                        this.ContinueJob(this.repairparam.CanisterId, this.repairparam.RepairAmount, this.repairparam.SmallNozzleRepair);
                        return;
                    }
                }
            }
            if (this.DriverTask == TaskType.Dispense)
                this.ContinueJob();
        }

        /// <summary>
        /// 打开据驱动机端口
        /// </summary>
        private void OpenDispenser(bool isinitdriver)
        {
            if (this.portmanage != null) this.portmanage.Close();
            // The protocol name is parsed case-insensitively; an unknown name throws and is
            // reported by the caller's catch as an init error.
            var porttype = (PortType)Enum.Parse(typeof(PortType), this.driverconfig.Protocol, true);
            switch (porttype)
            {
                case PortType.VirtualPort:
                    this.portmanage = new VirtualPortManage(this.driverconfig.DispenserType);
                    break;
                case PortType.SerialPort:
                    this.portmanage = new SerialPortManage(this.driverconfig.PortCode);
                    break;
                case PortType.WifiPort:
                    this.portmanage = new SocketPortManage(this.driverconfig.PortCode, 8899);
                    break;
                default:
                    this.portmanage = new VirtualPortManage(this.driverconfig.DispenserType);
                    break;
            }
            // The handlers are subscribed before Open, so the online check's replies reach
            // portmanage_CmdReceived.
            this.portmanage.CmdReceived += portmanage_CmdReceived;
            this.portmanage.CommunicateError += portmanage_CommunicateError;
            CommUtility.WriteSystemLog(@"Open Port And Check Is Online [" + this.DispenserCode + @" : " + this.driverconfig.PortCode + @"]");
            // IsOnline blocks until the online queue drains or a communication error ends the
            // wait.
            if (this.portmanage.Open() && this.IsOnline())
            {
                if (isinitdriver)
                {
                    this.DriverInit();
                    return;
                }
                this.OnDriverInitDone();
            }
            else if (porttype == PortType.SerialPort && DispensersConfig.Instance.MultiDispense == 0)
            {
                // Other ports are scanned only for serial connections when MultiDispense is 0.
                this.TraversalAllPorts(isinitdriver);
            }
            else
            {
                this.OnDriverInitDone(DriverMessageKeys.ConnectPortFault);
            }
        }
        /// <summary>
        /// 遍历所有串口
        /// </summary>
        private void TraversalAllPorts(bool isinitdriver)
        {
            var isexit = false;
            var portlist = SerialPortManage.GetAllPorts();
            // The configured port and, when weighing is on, the scale port are left out of the
            // scan.
            portlist.Remove(this.driverconfig.PortCode);
            if ((this.driverconfig.WeighingEnable == 1 || this.driverconfig.WeighingEnable == 2) && !Configuration.IsServiceTmpConfig)
            {
                portlist.Remove(this.driverconfig.ScalePort);
            }
            foreach (var item in portlist)
            {
                this.portmanage.Close();
                this.portmanage = new SerialPortManage(item);
                this.portmanage.CmdReceived += portmanage_CmdReceived;
                this.portmanage.CommunicateError += portmanage_CommunicateError;
                CommUtility.WriteSystemLog(@"Open Port And Check Is Online [" + this.DispenserCode + @" : " + item + @"]");
                if (this.portmanage.Open() && this.IsOnline())
                {
                    // The first port that answers is saved in configuration and used from then on.
                    this.driverconfig.SavePortCode(item);
                    if (isinitdriver) this.DriverInit();
                    isexit = true;
                    break;
                }
            }
            // Without init, a found port is reported as connected; no answering port reports
            // ConnectPortFault.
            if (isexit && !isinitdriver) this.OnDriverInitDone();
            if (!isexit) this.OnDriverInitDone(DriverMessageKeys.ConnectPortFault);
        }
    }
}
