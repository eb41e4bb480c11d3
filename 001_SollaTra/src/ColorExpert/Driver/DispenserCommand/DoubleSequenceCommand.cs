/*
 * Builds, for one dispenser model, the ordered lists of controller command strings for each
 * machine operation: handshakes, start-up, maintenance moves, parameter reads and writes,
 * calibration, verification, dispensing and purging. Every builder reads its settings from the
 * DispenserConfig given to the constructor and takes the command text from CmdDefine, so this
 * class only decides which commands appear and in what order. Per-channel and per-canister values
 * replace the global defaults when they are positive. Most motion sequences open with a back-flow
 * suspend, may close the BS and switch the cutter off, move to a position, run pump strokes and
 * then re-initialise valve and step motor.
 */
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.Config;

namespace SollaTra.ColorExpert.Driver.DispenserCommand
{
    /// <summary>
    /// 驱动命令
    /// </summary>
    internal class DoubleSequenceCommand : IDispenserCommand
    {
        /// <summary>
        /// 默认配置
        /// </summary>
        private DispenserConfig driverconfig;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="config">配置</param>
        public DoubleSequenceCommand(DispenserConfig config)
        {
            // This is the only state the class holds; no setting is cached elsewhere, and every
            // builder reads the values it needs from this config when it is called.
            driverconfig = config;
        }

        /// <summary>
        /// 握手命令
        /// </summary>
        /// <returns>命令串</returns>
        public string HandSyn()
        {
            return CmdDefine.HandSYN;
        }

        /// <summary>
        /// 退出命令
        /// </summary>
        /// <returns>命令串</returns>
        public string HandBye()
        {
            return CmdDefine.HandBYE;
        }

        /// <summary>
        /// 急停命令
        /// </summary>
        /// <returns>命令串</returns>
        public string Abort()
        {
            return CmdDefine.AbortCmd;
        }

        /// <summary>
        /// 继续命令
        /// </summary>
        /// <returns>命令串</returns>
        public string Continue()
        {
            return CmdDefine.ContinueCmd;
        }

        /// <summary>
        /// 继续命令
        /// </summary>
        /// <returns>命令串</returns>
        public string ContinueRepair(int canisterid, double repairamount, bool smallnozzlerepair)
        {
            return CmdDefine.ContinueCmd;
        }

        /// <summary>
        /// 在线检测
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> CheckOnline()
        {
            // The abort string comes first and the handshake second, and the caller receives them
            // in that order.
            return new List<string> { CmdDefine.AbortCmd, CmdDefine.HandSYN };
        }

        /// <summary>
        /// 机器初始化
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> InitDriver()
        {
            // Start-up order: back-flow suspend, version and machine number reads, then valve,
            // step motor and grail initialisation, before any optional moves or parameter writes
            // are appended.
            var cmds = new List<string>();
            cmds.Add(CmdDefine.SuspendBackFlow);
            cmds.Add(CmdDefine.ReadVersionNumber);
            cmds.Add(CmdDefine.ReadMachineNumber);
            cmds.Add(CmdDefine.InitializeValve);
            cmds.Add(CmdDefine.InitializeStepMotor);
            cmds.Add(CmdDefine.InitializeGrail);
            // With OpenBS set to 1 the BS is closed during start-up; the dispense, calibration,
            // verification and purge sequences open with the same close.
            if (driverconfig.OpenBS == 1)
            {
                cmds.Add(CmdDefine.CloseBS);
            }
            // PunchInstalled values 2 and 3 switch the cutter off; value 1 is handled by the
            // separate punch-position check below.
            if (driverconfig.PunchInstalled == 2 || driverconfig.PunchInstalled == 3)
            {
                cmds.Add(CmdDefine.CutterOff);
            }

            // Moves to PunchPosition only when PunchInstalled is 1 and IsPunch is also 1; either
            // other value skips the move.
            if (driverconfig.PunchInstalled == 1 && driverconfig.IsPunch == 1)
            {
                cmds.Add(CmdDefine.CanisterToPosition(driverconfig.PunchPosition));
            }
            if (driverconfig.Canisters.EmptyPosition == 1)
            {
                cmds.Add(CmdDefine.CanisterToEmptyPosition);
            }
            // Parameter "1A" is read and then written with StartParameter; the written value comes
            // from config, not from the read.
            cmds.Add(CmdDefine.ReadDispenserParameter("1A"));
            cmds.Add(CmdDefine.WriteStartupParameter("1A", driverconfig.StartParameter));
            // "0D" is always written with 1 during start-up, whatever the config holds.
            cmds.Add(CmdDefine.WriteStartupParameter("0D", 1));
            // Both agitation values are written only when AgitationInstalled is 1; otherwise the
            // controller's stored values are not touched by this sequence.
            if (driverconfig.AgitationInstalled == 1)
            {
                cmds.Add(CmdDefine.WriteStartupParameter("0A", driverconfig.AgitationInterval));
                cmds.Add(CmdDefine.WriteStartupParameter("09", driverconfig.AgitationDuration));
            }
            // The same "FF" write appears in StartShutdown, so both start-up and start/stop send
            // GetBackflowInterval when BackflowTimer is 1.
            if (driverconfig.BackflowTimer == 1)
            {
                cmds.Add(CmdDefine.WriteStartupParameter("FF", driverconfig.GetBackflowInterval()));
            }
            return cmds;
        }

        /// <summary>
        /// 机器启停
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> StartShutdown()
        {
            var cmds = new List<string>();
            // DownMachine is sent first; the back-flow interval write, when enabled, follows it.
            cmds.Add(CmdDefine.DownMachine);
            if (driverconfig.BackflowTimer == 1)
            {
                cmds.Add(CmdDefine.WriteStartupParameter("FF", driverconfig.GetBackflowInterval()));
            }
            return cmds;
        }

        /// <summary>
        /// 开启关闭储液器
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> ControlHumidor(MaintenanceJob job)
        {
            // Any JobType other than OpenHumidor produces CloseValve, so the list always holds
            // exactly one command.
            return new List<string> { (job.JobType == JobType.OpenHumidor ? CmdDefine.OpenValve : CmdDefine.CloseValve) };
        }

        /// <summary>
        /// 移动灌位
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> MoveToPosition(MaintenanceJob job)
        {
            var cmds = new List<string>();
            // Looks up the channel of the first canister in the job (First throws
            // InvalidOperationException if no channel matches, and CanisterIds needs at least one
            // entry) and adds CleanOffset when OffsetFlag is 1, FillOffset for any other value.
            var posid = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterIds[0]).Pos + (job.OffsetFlag != 1 ? driverconfig.Canisters.FillOffset : driverconfig.Canisters.CleanOffset);
            // The position count grows by one when PunchInstalled is 1 or 3. Example: PosCount 16
            // with PunchInstalled 1 gives 17.
            var poscount = driverconfig.PosCount + (driverconfig.PunchInstalled == 1 || driverconfig.PunchInstalled == 3 ? 1 : 0);
            // Wraps the offset position into the turntable range while keeping the top position as
            // itself. With poscount 17: posid 18 gives 18 % 17 = 1, posid 5 stays 5, and posid 17
            // stays 17 instead of becoming 0.
            var finalposid = posid != poscount ? posid % poscount : poscount;

            // Back-flow is suspended before the turntable move, as in the other motion sequences.
            cmds.Add(CmdDefine.SuspendBackFlow);
            cmds.Add(CmdDefine.CanisterToPosition(finalposid));
            return cmds;
        }

        /// <summary>
        /// 预清洗
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> Recirculation(MaintenanceJob job)
        {
            var cmds = new List<string>();
            // RecirculationTimes of zero or below still gives one stroke. Example: 0 yields
            // counter 1, while 3 yields three ascend/delay/descend cycles per canister.
            int counter = driverconfig.Channels.RecirculationTimes > 0 ? driverconfig.Channels.RecirculationTimes : 1;
            cmds.Add(CmdDefine.SuspendBackFlow);
            // The BS is opened only when OpenBS is 1 and BackFlow is 2; the close after the loop
            // uses the same condition, so the two stay paired.
            if (driverconfig.OpenBS == 1 && driverconfig.BackFlow == 2)
            {
                cmds.Add(CmdDefine.OpenBS);
            }
            // Each canister is handled in job order; First throws if either the channel or the
            // canister entry for the id is absent.
            foreach (int cid in job.CanisterIds)
            {
                var channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == cid);
                var canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == cid);
                // Channel or canister values of zero or below fall back to the global value in
                // driverconfig.Channels or driverconfig.Canisters.
                var DripDelay = channel.DripDelay > 0 ? channel.DripDelay : driverconfig.Channels.DripDelay;
                var NozzleInitStep = canister.NozzleInitStep > 0 ? canister.NozzleInitStep : driverconfig.Canisters.NozzleInitStep;
                var OpenBackFlowStep = canister.OpenBackFlowStep > 0 ? canister.OpenBackFlowStep : driverconfig.Canisters.OpenBackFlowStep;
                var CloseBackFlowStep = canister.CloseBackFlowStep > 0 ? canister.CloseBackFlowStep : driverconfig.Canisters.CloseBackFlowStep;
                // Reverse back-flow valve moves are added only when BackFlow is 2 and all three
                // resolved step counts are positive; if any is zero after fallback, the canister
                // is recirculated without valve moves.
                var NeedReverseBF = (driverconfig.BackFlow == 2 && NozzleInitStep > 0 && OpenBackFlowStep > 0 && CloseBackFlowStep > 0);
                cmds.Add(CmdDefine.CanisterToPosition(channel.Pos));
                if (NeedReverseBF)
                {
                    // The valve is turned in reverse by OpenBackFlowStep before the strokes start.
                    cmds.Add(CmdDefine.ValveReverse(OpenBackFlowStep));
                }
                // Each cycle ascends and descends by the same RecirculationStep at
                // RecirculationSpeed, with DripDelay between, so the motor ends each cycle where
                // it started.
                for (int i = 0; i < counter; i++)
                {
                    cmds.Add(CmdDefine.StepMotorAscend(driverconfig.Channels.RecirculationSpeed, driverconfig.Channels.RecirculationStep));
                    cmds.Add(CmdDefine.Delay(DripDelay));
                    cmds.Add(CmdDefine.StepMotorDescend(driverconfig.Channels.RecirculationSpeed, driverconfig.Channels.RecirculationStep));
                }
                // The step motor is re-initialised once per canister, after all its cycles.
                cmds.Add(CmdDefine.InitializeStepMotor);
                if (NeedReverseBF)
                {
                    // Closing order: forward by CloseBackFlowStep, reverse by NozzleInitStep, then
                    // valve initialisation.
                    cmds.Add(CmdDefine.ValveForward(CloseBackFlowStep));
                    cmds.Add(CmdDefine.ValveReverse(NozzleInitStep));
                    cmds.Add(CmdDefine.InitializeValve);
                }
            }
            if (driverconfig.OpenBS == 1 && driverconfig.BackFlow == 2)
            {
                cmds.Add(CmdDefine.CloseBS);
            }
            return cmds;
        }

        /// <summary>
        /// 排气
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> ExhaustingAir(MaintenanceJob job)
        {
            return new List<string>();
        }

        /// <summary>
        /// 罐内排气
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> InnerExhaustingAir(MaintenanceJob job)
        {
            return new List<string>();
        }

        /// <summary>
        /// 摇匀
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> Agitation(MaintenanceJob job)
        {
            var cmds = new List<string>();
            // StartAgitate starts agitation for job.AgitationTime; every other JobType stops it.
            if (job.JobType == JobType.StartAgitate)
            {
                cmds.Add(CmdDefine.SuspendBackFlow);
                cmds.Add(CmdDefine.AgitationStart(job.AgitationTime));
            }
            else
            {
                // The stop command carries AgitationInterval only when AgitationInstalled is 1,
                // otherwise 0.
                var interval = driverconfig.AgitationInstalled == 1 ? driverconfig.AgitationInterval : 0;
                cmds.Add(CmdDefine.SuspendBackFlow);
                cmds.Add(CmdDefine.AgitationStop(interval));
            }
            return cmds;
        }

        /// <summary>
        /// 清洗排气
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> ExhaustWind(MaintenanceJob job)
        {
            return new List<string>();
        }

        /// <summary>
        /// 读取控制器参数
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> ReadDispenserParam(DriverParamJob job)
        {
            var cmds = new List<string>();
            // job.SequenceParams is replaced by a new SequenceDriverParams before the read
            // commands are built, so anything it held before this call is dropped.
            job.SequenceParams = new SequenceDriverParams();         
            cmds.Add(CmdDefine.ReadDispenserParameter("01"));
            cmds.Add(CmdDefine.ReadDispenserParameter("02"));
            cmds.Add(CmdDefine.ReadDispenserParameter("04"));
            cmds.Add(CmdDefine.ReadDispenserParameter("05"));
            cmds.Add(CmdDefine.ReadDispenserParameter("06"));
            cmds.Add(CmdDefine.ReadDispenserParameter("07"));
            cmds.Add(CmdDefine.ReadDispenserParameter("09"));
            cmds.Add(CmdDefine.ReadDispenserParameter("0A"));
            cmds.Add(CmdDefine.ReadDispenserParameter("0B"));
            cmds.Add(CmdDefine.ReadDispenserParameter("0C"));
            cmds.Add(CmdDefine.ReadDispenserParameter("0D"));
            cmds.Add(CmdDefine.ReadDispenserParameter("12"));
            cmds.Add(CmdDefine.ReadDispenserParameter("1A"));
            cmds.Add(CmdDefine.ReadDispenserParameter("20"));
            cmds.Add(CmdDefine.ReadDispenserParameter("21"));
            cmds.Add(CmdDefine.ReadDispenserParameter("22"));
            cmds.Add(CmdDefine.ReadDispenserParameter("24"));
            cmds.Add(CmdDefine.ReadDispenserParameter("25"));
            cmds.Add(CmdDefine.ReadDispenserParameter("26"));
            cmds.Add(CmdDefine.ReadDispenserParameter("28"));
            cmds.Add(CmdDefine.ReadDispenserParameter("2D"));
            // "2E" is read only when PosCount exceeds 16; WriteDispenserParam uses the same
            // threshold to choose the split width for PosEnableInfos.
            if (driverconfig.PosCount > 16)
            {
                cmds.Add(CmdDefine.ReadDispenserParameter("2E")); 
            }
            cmds.Add(CmdDefine.ReadDispenserParameter("35"));
            cmds.Add(CmdDefine.ReadDispenserParameter("39"));
            cmds.Add(CmdDefine.ReadDispenserParameter("3A"));
            cmds.Add(CmdDefine.ReadDispenserParameter("3B"));
            return cmds;
        }

        /// <summary>
        /// 设置控制器参数
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> WriteDispenserParam(DriverParamJob job)
        {
            var cmds = new List<string>();
            // Each parameter is written only when its value is zero or above; a negative value
            // leaves that parameter out of the list. Example: ValveOpenSpeed -1 adds nothing,
            // ValveOpenSpeed 0 writes "01" with 0.
            if (job.SequenceParams.ValveOpenSpeed >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("01", job.SequenceParams.ValveOpenSpeed));
            }
            if (job.SequenceParams.ValveCloseSpeed >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("02", job.SequenceParams.ValveCloseSpeed));
            }
            if (job.SequenceParams.GrailHighSpeed >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("04", job.SequenceParams.GrailHighSpeed));
            }
            if (job.SequenceParams.GrailLowSpeed >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("05", job.SequenceParams.GrailLowSpeed));
            }
            if (job.SequenceParams.GrailMiddleSpeed >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("06", job.SequenceParams.GrailMiddleSpeed));
            }
            if (job.SequenceParams.GrailAddSubSpeedTime >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("07", job.SequenceParams.GrailAddSubSpeedTime));
            }
            if (job.SequenceParams.AgitationTime >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("09", job.SequenceParams.AgitationTime));
            }
            if (job.SequenceParams.AgitationIntervalTime >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("0A", job.SequenceParams.AgitationIntervalTime));
            }
            if (job.SequenceParams.StepTopDelay >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("0B", job.SequenceParams.StepTopDelay));
            }
            if (job.SequenceParams.ValveDelayTime >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("0C", job.SequenceParams.ValveDelayTime));
            }
            if (job.SequenceParams.CleaningContorl >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("0D", job.SequenceParams.CleaningContorl));
            }
            if (job.SequenceParams.GrailEmptyPosSpeed >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("12", job.SequenceParams.GrailEmptyPosSpeed));
            }
            if (job.SequenceParams.CleanIntervalTime >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("20", job.SequenceParams.CleanIntervalTime));
            }
            if (job.SequenceParams.CleanNumber >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("21", job.SequenceParams.CleanNumber));
            }
            if (job.SequenceParams.FirstCleanTime >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("22", job.SequenceParams.FirstCleanTime));
            }
            if (job.SequenceParams.BackFlowType >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("24", job.SequenceParams.BackFlowType));
            }
            if (job.SequenceParams.LaserLightStatus >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("25", job.SequenceParams.LaserLightStatus));
            }
            if (job.SequenceParams.LiftingPlatform >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("26", job.SequenceParams.LiftingPlatform));
            }
            if (job.SequenceParams.PosCount >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("28", job.SequenceParams.PosCount));
            }
            // PosEnableInfos is skipped when null or when it equals the string "-3"; otherwise its
            // pieces from SplitHexString are each written as their own key/value parameter.
            if (job.SequenceParams.PosEnableInfos != null && job.SequenceParams.PosEnableInfos!="-3")
            {
                // The second argument to SplitHexString is 1 when PosCount is 16 or less and 2
                // above that, matching the extra "2E" read in ReadDispenserParam.
                foreach (var hexitem in CmdDefine.SplitHexString(job.SequenceParams.PosEnableInfos, driverconfig.PosCount <= 16 ? 1 : 2))
                {
                    cmds.Add(CmdDefine.WriteDispenserParameter(hexitem.Key, hexitem.Value));
                }
            }
            if (job.SequenceParams.DripBoxEnable >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("35", job.SequenceParams.DripBoxEnable));
            }
            if (job.SequenceParams.ReversalPos >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("39", job.SequenceParams.ReversalPos));
            }
            if (job.SequenceParams.BackFlowUpSpeed >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("3A", job.SequenceParams.BackFlowUpSpeed));
            }
            if (job.SequenceParams.BackFlowDownSpeed >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("3B", job.SequenceParams.BackFlowDownSpeed));
            }
            return cmds;
        }

        /// <summary>
        /// 配液准备
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> PrepareCmds(DispensePrepareJob job)
        {
            // Only the first entry of PosIdSet is used; an empty set throws
            // ArgumentOutOfRangeException.
            return new List<string> { CmdDefine.SuspendBackFlow, CmdDefine.CanisterToPosition(job.PosIdSet[0]) };
        }

        /// <summary>
        /// 校准命令
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> CalibrationCmds(CalibratorJob job, CheckData checkdata)
        {
            var cmds = new List<string>();
            // The channel is found by checkdata.ChannelId, and the canister through that channel's
            // CanisterId; First throws if either is missing.
            var channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == checkdata.ChannelId);
            var canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);
            // Values of zero or below on the channel or canister fall back to the global defaults.
            var ExtraSteps = channel.ExtraSteps > 0 ? channel.ExtraSteps : driverconfig.Channels.ExtraSteps;
            var HomeSteps = channel.HomeSteps > 0 ? channel.HomeSteps : driverconfig.Channels.HomeSteps;
            var SuckBackStep = channel.SuckBackStep > 0 ? channel.SuckBackStep : driverconfig.Channels.SuckBackStep;
            // For density jobs both delays come from BeforeOuputDelay and AfterOuputDelay instead
            // of the channel or global drip and motor delays.
            var DripDelay = !job.IsDensity ? (channel.DripDelay > 0 ? channel.DripDelay : driverconfig.Channels.DripDelay) : driverconfig.BeforeOuputDelay;
            var MotorDelay = !job.IsDensity ? (channel.MotorDelay > 0 ? channel.MotorDelay : driverconfig.Channels.MotorDelay) : driverconfig.AfterOuputDelay;
            var OpenBigNozzleStep = canister.OpenBigNozzleStep > 0 ? canister.OpenBigNozzleStep : driverconfig.Canisters.OpenBigNozzleStep;
            var CloseBigNozzleStep = canister.CloseBigNozzleStep > 0 ? canister.CloseBigNozzleStep : driverconfig.Canisters.CloseBigNozzleStep;
            var OpenSmallNozzleStep = canister.OpenSmallNozzleStep > 0 ? canister.OpenSmallNozzleStep : driverconfig.Canisters.OpenSmallNozzleStep;
            var CloseSmallNozzleStep = canister.CloseSmallNozzleStep > 0 ? canister.CloseSmallNozzleStep : driverconfig.Canisters.CloseSmallNozzleStep;
            var NozzleInitStep = canister.NozzleInitStep > 0 ? canister.NozzleInitStep : driverconfig.Canisters.NozzleInitStep;
            // Here the canister value wins when it is zero or above, so a canister value of 0
            // turns the check off even when the global one is 1; only a negative value falls back.
            var NeedCheckValveDirection = canister.CheckValveDirection >= 0 ? canister.CheckValveDirection : driverconfig.Canisters.CheckValveDirection;
            // For PumpModel 2 with a positive VacuumMinStep, ExtraSteps is raised so the first
            // ascent covers at least that many steps.
            if (channel.PumpModel == 2)
            {
                var minstep = channel.VacuumMinStep > 0 ? channel.VacuumMinStep : driverconfig.Channels.VacuumMinStep;
                if (minstep > 0)
                {
                    // Example: minstep 1000, Step 600, ExtraSteps 100, HomeSteps 50 gives extsteps
                    // 250, so ExtraSteps becomes 350 and the ascent is 600 + 350 + 50 = 1000. A
                    // zero or negative result leaves ExtraSteps unchanged.
                    var extsteps = minstep - checkdata.Step - ExtraSteps - HomeSteps;
                    if (extsteps > 0)
                    {
                        ExtraSteps += extsteps;
                    }
                }
            }
            // Shared prologue: suspend back-flow, cutter off for PunchInstalled 2 or 3, and close
            // the BS when OpenBS is 1, all before the turntable moves.
            cmds.Add(CmdDefine.SuspendBackFlow);
            if (driverconfig.PunchInstalled == 2 || driverconfig.PunchInstalled == 3)
            {
                cmds.Add(CmdDefine.CutterOff);
            }
            if (driverconfig.OpenBS == 1)
            {
                cmds.Add(CmdDefine.CloseBS);
            }
            cmds.Add(CmdDefine.CanisterToPosition(channel.Pos));
            // The ascent covers Step + ExtraSteps + HomeSteps; the descent of ExtraSteps after the
            // drip delay leaves the piston raised by Step + HomeSteps.
            cmds.Add(CmdDefine.StepMotorAscend(checkdata.UpSpeed, checkdata.Step + ExtraSteps + HomeSteps));
            cmds.Add(CmdDefine.Delay(DripDelay));
            cmds.Add(CmdDefine.StepMotorDescend(checkdata.DownSpeed, ExtraSteps));
            // A positive suck-back adds a further ascent, which the later descent of Step +
            // SuckBackStep takes back.
            if (SuckBackStep > 0)
            {
                cmds.Add(CmdDefine.StepMotorAscend(checkdata.UpSpeed, SuckBackStep));
            }
            // The valve direction check runs once per calibration, with the argument chosen by
            // pump model as the inline comment lists.
            if (NeedCheckValveDirection == 1)
            {
                cmds.Add(CmdDefine.CheckValve(channel.PumpModel == 1 ? 2 : 1));   //0：正转；1：反转；2：小阀门复位；
            }
            // PumpModel 1 opens the small nozzle by reversing the valve and closes it with a
            // forward move plus a reverse re-init; other models use the big nozzle with the
            // opposite directions and no extra re-init step.
            if (channel.PumpModel == 1)
            {
                cmds.Add(CmdDefine.ValveReverse(OpenSmallNozzleStep));
                cmds.Add(CmdDefine.StepMotorDescend(checkdata.DownSpeed, checkdata.Step + SuckBackStep));
                cmds.Add(CmdDefine.Delay(MotorDelay));
                // The BS is opened only for canisters with ShieldBS 0 when the amount is at or
                // below OpenBSCritialValue; the same condition after the motor reset closes it
                // again, so opens and closes stay paired.
                if (driverconfig.OpenBS == 1 && canister.ShieldBS == 0 && checkdata.Amount <= driverconfig.OpenBSCritialValue)
                {
                    cmds.Add(CmdDefine.OpenBS);
                }
                cmds.Add(CmdDefine.ValveForward(CloseSmallNozzleStep));
                cmds.Add(CmdDefine.ValveReverse(NozzleInitStep));
                cmds.Add(CmdDefine.InitializeValve);
            }
            else
            {
                cmds.Add(CmdDefine.ValveForward(OpenBigNozzleStep));
                cmds.Add(CmdDefine.StepMotorDescend(checkdata.DownSpeed, checkdata.Step + SuckBackStep));
                cmds.Add(CmdDefine.Delay(MotorDelay));
                cmds.Add(CmdDefine.ValveReverse(CloseBigNozzleStep));
                cmds.Add(CmdDefine.InitializeValve);
            }
            // The step motor is initialised after the valve, returning the piston to its start
            // position.
            cmds.Add(CmdDefine.InitializeStepMotor);
            if (driverconfig.OpenBS == 1 && canister.ShieldBS == 0 && checkdata.Amount <= driverconfig.OpenBSCritialValue)
            {
                cmds.Add(CmdDefine.CloseBS);
            }
            // Grail rotation is appended only when the job asks for it and
            // CalibratorConfig.Instance.ControlGrailRound is 0.
            if (job.IsRound && CalibratorConfig.Instance.ControlGrailRound == 0)
            {
                cmds.Add(CmdDefine.GrailCircumrotate);
            }
            return cmds;
        }

        /// <summary>
        /// 验证命令
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> VerificationCmds(CalibratorJob job, List<DispenseAnalysisInfo> analysisinfos)
        {
            var cmds = new List<string>();
            // Channel, canister and position all come from the first analysis info; later entries
            // are assumed to use the same channel, and an empty list throws.
            var channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == analysisinfos[0].ChannelId);
            var canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);
            var SuckBackStep = channel.SuckBackStep > 0 ? channel.SuckBackStep : driverconfig.Channels.SuckBackStep;
            var DripDelay = channel.DripDelay > 0 ? channel.DripDelay : driverconfig.Channels.DripDelay;
            var MotorDelay = channel.MotorDelay > 0 ? channel.MotorDelay : driverconfig.Channels.MotorDelay;
            var OpenBigNozzleStep = canister.OpenBigNozzleStep > 0 ? canister.OpenBigNozzleStep : driverconfig.Canisters.OpenBigNozzleStep;
            var CloseBigNozzleStep = canister.CloseBigNozzleStep > 0 ? canister.CloseBigNozzleStep : driverconfig.Canisters.CloseBigNozzleStep;
            var OpenSmallNozzleStep = canister.OpenSmallNozzleStep > 0 ? canister.OpenSmallNozzleStep : driverconfig.Canisters.OpenSmallNozzleStep;
            var CloseSmallNozzleStep = canister.CloseSmallNozzleStep > 0 ? canister.CloseSmallNozzleStep : driverconfig.Canisters.CloseSmallNozzleStep;
            var NozzleInitStep = canister.NozzleInitStep > 0 ? canister.NozzleInitStep : driverconfig.Canisters.NozzleInitStep;
            var NeedCheckValveDirection = canister.CheckValveDirection >= 0 ? canister.CheckValveDirection : driverconfig.Canisters.CheckValveDirection;
            cmds.Add(CmdDefine.SuspendBackFlow);
            if (driverconfig.PunchInstalled == 2 || driverconfig.PunchInstalled == 3)
            {
                cmds.Add(CmdDefine.CutterOff);
            }
            if (driverconfig.OpenBS == 1)
            {
                cmds.Add(CmdDefine.CloseBS);
            }
            // One turntable move serves every stroke in the list.
            cmds.Add(CmdDefine.CanisterToPosition(analysisinfos[0].PosId));
            foreach (var analysisinfo in analysisinfos)
            {
                // Each entry runs its own stroke with its own speeds and step counts, while the
                // delays and nozzle steps come from the first entry's channel and canister.
                cmds.Add(CmdDefine.StepMotorAscend(analysisinfo.UpSpeed, analysisinfo.DispenserSteps + analysisinfo.ExtraSteps + analysisinfo.HomeSteps));
                cmds.Add(CmdDefine.Delay(DripDelay));
                cmds.Add(CmdDefine.StepMotorDescend(analysisinfo.DownSpeed, analysisinfo.ExtraSteps));
                if (SuckBackStep > 0)
                {
                    cmds.Add(CmdDefine.StepMotorAscend(analysisinfo.UpSpeed, SuckBackStep));
                }
                if (NeedCheckValveDirection == 1)
                {
                    // Clearing the flag limits the valve direction check to the first stroke of
                    // the verification.
                    NeedCheckValveDirection = 0;
                    cmds.Add(CmdDefine.CheckValve(channel.PumpModel == 1 ? 2 : 1));   //0：正转；1：反转；2：小阀门复位；
                }
                if (channel.PumpModel == 1)
                {
                    cmds.Add(CmdDefine.ValveReverse(OpenSmallNozzleStep));
                    cmds.Add(CmdDefine.StepMotorDescend(analysisinfo.DownSpeed, analysisinfo.DispenserSteps + SuckBackStep));
                    cmds.Add(CmdDefine.Delay(MotorDelay));
                    if (driverconfig.OpenBS == 1 && canister.ShieldBS == 0 && analysisinfo.CurrentAmount <= driverconfig.OpenBSCritialValue)
                    {
                        cmds.Add(CmdDefine.OpenBS);
                    }
                    cmds.Add(CmdDefine.ValveForward(CloseSmallNozzleStep));
                    cmds.Add(CmdDefine.ValveReverse(NozzleInitStep));
                    cmds.Add(CmdDefine.InitializeValve);
                }
                else
                {
                    cmds.Add(CmdDefine.ValveForward(OpenBigNozzleStep));
                    cmds.Add(CmdDefine.StepMotorDescend(analysisinfo.DownSpeed, analysisinfo.DispenserSteps + SuckBackStep));
                    cmds.Add(CmdDefine.Delay(MotorDelay));
                    cmds.Add(CmdDefine.ValveReverse(CloseBigNozzleStep));
                    cmds.Add(CmdDefine.InitializeValve);
                }
                // The BS close is decided per entry by that entry's CurrentAmount, matching the
                // open above.
                if (driverconfig.OpenBS == 1 && canister.ShieldBS == 0 && analysisinfo.CurrentAmount <= driverconfig.OpenBSCritialValue)
                {
                    cmds.Add(CmdDefine.CloseBS);
                }
            }
            // Unlike calibration, the step motor is initialised only once, after all strokes.
            cmds.Add(CmdDefine.InitializeStepMotor);
            if (job.IsRound && CalibratorConfig.Instance.ControlGrailRound == 0)
            {
                cmds.Add(CmdDefine.GrailCircumrotate);
            }
            return cmds;
        }

        /// <summary>
        /// 配液命令
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> DispenseCmds(DispenseJob job, List<DispenseAnalysisInfo> analysisinfos)
        {
            var cmds = new List<string>();
            cmds.Add(CmdDefine.SuspendBackFlow);
            if (driverconfig.PunchInstalled == 2 || driverconfig.PunchInstalled == 3)
            {
                cmds.Add(CmdDefine.CutterOff);
            }
            if (driverconfig.OpenBS == 1)
            {
                cmds.Add(CmdDefine.CloseBS);
            }
            // With CheckCanPostion set to 1, the can sensor check runs before any dispensing or
            // punching.
            if (driverconfig.CheckCanPostion == 1)
            {
                cmds.Add(CmdDefine.CheckSensor(3));//1:打孔电感检测，2:夹持电感检测，3：落桶检测
            }
            if (job.JobType == JobType.Dispense)
            {
                if (driverconfig.PrefillCanChecked == 1 || driverconfig.ProductChecked == 1)
                {
                    // For dispense jobs with prefilled-can or product checks, the controller is
                    // suspended before the first sub-job, or before every sub-job when the job is
                    // integrated, and waits for a continue command.
                    if (job.SubJobs[0].IsFirstSubJob || job.Integrated)
                    {
                        cmds.Add(CmdDefine.SuspendCmd);
                    }
                }
            }
            // Punching happens only with PunchInstalled 1 and IsPunch 1, and only when the first
            // sub-job both needs a punch and is the job's first sub-job.
            if ((driverconfig.PunchInstalled == 1) && driverconfig.IsPunch == 1 && job.SubJobs[0].PunchNeeded && job.SubJobs[0].IsFirstSubJob)
            {
                int PunchCanStep = 0;
                switch (job.SubJobs[0].PunchCan)
                {
                    case PunchCanSize.BigCan:
                        PunchCanStep = driverconfig.PunchBigStep;
                        break;
                    case PunchCanSize.MidCan:
                        PunchCanStep = driverconfig.PunchMidStep;
                        break;
                    case PunchCanSize.SmallCan:
                        PunchCanStep = driverconfig.PunchSmallStep;
                        break;
                    // Any size other than big or mid, including unknown values, uses
                    // PunchSmallStep.
                    default:
                        PunchCanStep = driverconfig.PunchSmallStep;
                        break;
                }
                // The punch stroke ascends and descends by the same step count after PunchDelay,
                // then the step motor is initialised.
                cmds.Add(CmdDefine.CanisterToPosition(driverconfig.PunchPosition));
                cmds.Add(CmdDefine.StepMotorAscend(driverconfig.PunchUpSpeed, PunchCanStep));
                cmds.Add(CmdDefine.Delay(driverconfig.PunchDelay));
                cmds.Add(CmdDefine.StepMotorDescend(driverconfig.PunchDownSpeed, PunchCanStep));
                cmds.Add(CmdDefine.InitializeStepMotor);
            }
            // These hold the settings of the current canister group; they are reloaded each time
            // the canister id changes.
            var ExtraSteps = 0;
            var DripDelay = 0;
            var MotorDelay = 0;
            var OpenBigNozzleStep = 0;
            var CloseBigNozzleStep = 0;
            var OpenSmallNozzleStep = 0;
            var CloseSmallNozzleStep = 0;
            var NozzleInitStep = 0;
            var NeedCheckValveDirection = 0;
            var ChannelShieldBS = 0;
            for (int i = 0; i < analysisinfos.Count; i++)
            {
                // Entries are grouped by consecutive CanisterId. Example: canisters [3, 3, 5] load
                // settings and move at i = 0, reuse them at i = 1, and reload and move again at i
                // = 2.
                if (i == 0 || analysisinfos[i].CanisterId != analysisinfos[i - 1].CanisterId)
                {
                    var channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == analysisinfos[i].ChannelId);
                    var canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);
                    // ExtraSteps here holds the suck-back step, not the channel's extra steps; the
                    // per-entry ExtraSteps on analysisinfos drives the overshoot instead.
                    ExtraSteps = channel.SuckBackStep > 0 ? channel.SuckBackStep : driverconfig.Channels.SuckBackStep;
                    DripDelay = channel.DripDelay > 0 ? channel.DripDelay : driverconfig.Channels.DripDelay;
                    MotorDelay = channel.MotorDelay > 0 ? channel.MotorDelay : driverconfig.Channels.MotorDelay;
                    OpenBigNozzleStep = canister.OpenBigNozzleStep > 0 ? canister.OpenBigNozzleStep : driverconfig.Canisters.OpenBigNozzleStep;
                    CloseBigNozzleStep = canister.CloseBigNozzleStep > 0 ? canister.CloseBigNozzleStep : driverconfig.Canisters.CloseBigNozzleStep;
                    OpenSmallNozzleStep = canister.OpenSmallNozzleStep > 0 ? canister.OpenSmallNozzleStep : driverconfig.Canisters.OpenSmallNozzleStep;
                    CloseSmallNozzleStep = canister.CloseSmallNozzleStep > 0 ? canister.CloseSmallNozzleStep : driverconfig.Canisters.CloseSmallNozzleStep;
                    NozzleInitStep = canister.NozzleInitStep > 0 ? canister.NozzleInitStep : driverconfig.Canisters.NozzleInitStep;
                    NeedCheckValveDirection = canister.CheckValveDirection >= 0 ? canister.CheckValveDirection : driverconfig.Canisters.CheckValveDirection;
                    ChannelShieldBS = canister.ShieldBS;
                    cmds.Add(CmdDefine.CanisterToPosition(analysisinfos[i].PosId));
                    // With CheckCanisterPostion set to 1, sensor check 5 runs after every move to
                    // a canister position.
                    if (driverconfig.Canisters.CheckCanisterPostion == 1)
                    {
                        cmds.Add(CmdDefine.CheckSensor(5));
                    }
                }
                // Same stroke shape as calibration: ascend DispenserSteps + ExtraSteps +
                // HomeSteps, wait, descend the entry's ExtraSteps, then optionally ascend by the
                // suck-back step.
                cmds.Add(CmdDefine.StepMotorAscend(analysisinfos[i].UpSpeed, analysisinfos[i].DispenserSteps + analysisinfos[i].ExtraSteps + analysisinfos[i].HomeSteps));
                cmds.Add(CmdDefine.Delay(DripDelay));
                cmds.Add(CmdDefine.StepMotorDescend(analysisinfos[i].DownSpeed, analysisinfos[i].ExtraSteps));
                if (ExtraSteps > 0)
                {
                    cmds.Add(CmdDefine.StepMotorAscend(analysisinfos[i].UpSpeed, ExtraSteps));
                }
                // The flag is reloaded when a new canister group starts, so the valve direction
                // check runs at most once per group.
                if (NeedCheckValveDirection == 1)
                {
                    NeedCheckValveDirection = 0;
                    cmds.Add(CmdDefine.CheckValve(analysisinfos[i].PumpModel == 1 ? 2 : 1));   //0：正转；1：反转；2：小阀门复位
                }
                // The pump model is taken from each entry, not from the channel, so the nozzle
                // path can differ within one group.
                if (analysisinfos[i].PumpModel == 1)
                {
                    cmds.Add(CmdDefine.ValveReverse(OpenSmallNozzleStep));
                    cmds.Add(CmdDefine.StepMotorDescend(analysisinfos[i].DownSpeed, analysisinfos[i].DispenserSteps + ExtraSteps));
                    cmds.Add(CmdDefine.Delay(MotorDelay));
                    // The BS condition uses the group's ShieldBS and this entry's CurrentAmount;
                    // the close below checks the same values.
                    if (driverconfig.OpenBS == 1 && ChannelShieldBS == 0 && analysisinfos[i].CurrentAmount <= driverconfig.OpenBSCritialValue)
                    {
                        cmds.Add(CmdDefine.OpenBS);
                    }
                    cmds.Add(CmdDefine.ValveForward(CloseSmallNozzleStep));
                    cmds.Add(CmdDefine.ValveReverse(NozzleInitStep));
                    cmds.Add(CmdDefine.InitializeValve);
                }
                else
                {
                    cmds.Add(CmdDefine.ValveForward(OpenBigNozzleStep));
                    cmds.Add(CmdDefine.StepMotorDescend(analysisinfos[i].DownSpeed, analysisinfos[i].DispenserSteps + ExtraSteps));
                    cmds.Add(CmdDefine.Delay(MotorDelay));
                    cmds.Add(CmdDefine.ValveReverse(CloseBigNozzleStep));
                    cmds.Add(CmdDefine.InitializeValve);
                }
                if (driverconfig.OpenBS == 1 && ChannelShieldBS == 0 && analysisinfos[i].CurrentAmount <= driverconfig.OpenBSCritialValue)
                {
                    cmds.Add(CmdDefine.CloseBS);
                }
                // The step motor is initialised at the last entry of each group. With [3, 3, 5] it
                // runs after i = 1 and after i = 2, not after i = 0.
                if (i == analysisinfos.Count - 1 || analysisinfos[i].CanisterId != analysisinfos[i + 1].CanisterId)
                {
                    cmds.Add(CmdDefine.InitializeStepMotor);
                }
            }
            // With EmptyPosition set to 1, the turntable ends at the empty position after all
            // dispensing.
            if (driverconfig.Canisters.EmptyPosition == 1)
            {
                cmds.Add(CmdDefine.CanisterToEmptyPosition);
            }
            return cmds;
        }

        /// <summary>
        /// 清洗命令
        /// </summary>
        /// <returns>命令串</returns>
        public List<string> PurgeCmds(MaintenanceJob job, List<PurgeAnalysisInfo> analysisinfos)
        {
            var cmds = new List<string>();
            cmds.Add(CmdDefine.SuspendBackFlow);
            if (driverconfig.PunchInstalled == 2 || driverconfig.PunchInstalled == 3)
            {
                cmds.Add(CmdDefine.CutterOff);
            }
            if (driverconfig.OpenBS == 1)
            {
                cmds.Add(CmdDefine.CloseBS);
            }
            if (driverconfig.CheckCanPostion == 1)
            {
                cmds.Add(CmdDefine.CheckSensor(3));//1:打孔电感检测，2:夹持电感检测，3：落桶检测
            }
            // Each purge entry is handled on its own, with a move and full valve and motor reset
            // each time; consecutive entries for the same canister are not grouped.
            foreach (var pai in analysisinfos)
            {
                var canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == pai.CanisterId);
                var OpenBigNozzleStep = canister.OpenBigNozzleStep > 0 ? canister.OpenBigNozzleStep : driverconfig.Canisters.OpenBigNozzleStep;
                var CloseBigNozzleStep = canister.CloseBigNozzleStep > 0 ? canister.CloseBigNozzleStep : driverconfig.Canisters.CloseBigNozzleStep;
                var OpenSmallNozzleStep = canister.OpenSmallNozzleStep > 0 ? canister.OpenSmallNozzleStep : driverconfig.Canisters.OpenSmallNozzleStep;
                var CloseSmallNozzleStep = canister.CloseSmallNozzleStep > 0 ? canister.CloseSmallNozzleStep : driverconfig.Canisters.CloseSmallNozzleStep;
                var NozzleInitStep = canister.NozzleInitStep > 0 ? canister.NozzleInitStep : driverconfig.Canisters.NozzleInitStep;
                cmds.Add(CmdDefine.CanisterToPosition(pai.PosId));
                if (driverconfig.Canisters.CheckCanisterPostion == 1)
                {
                    cmds.Add(CmdDefine.CheckSensor(5));
                }
                // No drip delay is inserted here: the overshoot descent follows the ascent
                // directly.
                cmds.Add(CmdDefine.StepMotorAscend(pai.UpSpeed, pai.PurgeStep + pai.ExtraSteps + pai.HomeSteps));
                cmds.Add(CmdDefine.StepMotorDescend(pai.DownSpeed, pai.ExtraSteps));
                // The nozzle is opened by pump model, reverse for PumpModel 1 and forward
                // otherwise, before the purge descent of PurgeStep.
                cmds.Add(pai.PumpModel == 1 ? CmdDefine.ValveReverse(OpenSmallNozzleStep) : CmdDefine.ValveForward(OpenBigNozzleStep));
                cmds.Add(CmdDefine.StepMotorDescend(pai.DownSpeed, pai.PurgeStep));
                // The BS opens for unshielded canisters when PurgeAmount is at or below
                // OpenBSCritialValue, and the check after the motor reset closes it again.
                if (driverconfig.OpenBS == 1 && canister.ShieldBS == 0 && pai.PurgeAmount <= driverconfig.OpenBSCritialValue)
                {
                    cmds.Add(CmdDefine.OpenBS);
                }
                if (pai.PumpModel == 1)
                {
                    cmds.Add(CmdDefine.ValveForward(CloseSmallNozzleStep));
                    cmds.Add(CmdDefine.ValveReverse(NozzleInitStep));
                    cmds.Add(CmdDefine.InitializeValve);
                }
                else
                {
                    cmds.Add(CmdDefine.ValveReverse(CloseBigNozzleStep));
                    cmds.Add(CmdDefine.InitializeValve);
                }
                // The step motor is initialised before the BS close, so the piston is reset while
                // the BS is still open.
                cmds.Add(CmdDefine.InitializeStepMotor);
                if (driverconfig.OpenBS == 1 && canister.ShieldBS == 0 && pai.PurgeAmount <= driverconfig.OpenBSCritialValue)
                {
                    cmds.Add(CmdDefine.CloseBS);
                }
            }
            // As in dispensing, EmptyPosition 1 parks the turntable at the empty position once all
            // entries are purged.
            if (driverconfig.Canisters.EmptyPosition == 1)
            {
                cmds.Add(CmdDefine.CanisterToEmptyPosition);
            }
            return cmds;
        }
    }
}
