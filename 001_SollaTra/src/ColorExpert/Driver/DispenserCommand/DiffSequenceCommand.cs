/*
 * Translates dispenser operations into ordered lists of protocol command strings built by
 * CmdDefine, reading machine, channel and canister settings from the DispenserConfig passed to the
 * constructor. Each public method returns either one string or a new list whose order is the order
 * the commands are meant to be sent; nothing here sends or parses anything. Per-operation methods
 * look up the channel by channel or canister id, then the canister that channel names, and fall
 * back from per-channel or per-canister values to the global ones whenever the specific value is
 * not positive. The dispense-style builders share one pattern: a works-model command, optional
 * sensor shielding, then per item a position move, a dispense command and optional extra
 * parameters.
 */
using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SollaTra.ColorExpert.Driver.DispenserCommand
{
    class DiffSequenceCommand : IDispenserCommand
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards; every builder depends on it, so it
        /// must not be null.
        /// </summary>
        private DispenserConfig driverconfig;

        public DiffSequenceCommand(DispenserConfig config)
        {
            driverconfig = config;
        }

        public string HandSyn()
        {
            return CmdDefine.HandSYN;
        }

        public string HandBye()
        {
            return CmdDefine.HandBYE;
        }

        public string Abort()
        {
            return CmdDefine.AbortCmd;
        }

        public string Continue()
        {
            return CmdDefine.ContinueCmd;
        }

        public string ContinueRepair(int canisterid, double repairamount, bool smallnozzlerepair)
        {
            return CmdDefine.ContinueCmd;
        }

        /// <summary>
        /// Abort is placed before the online query, so the pair goes out in that order.
        /// </summary>
        public List<string> CheckOnline()
        {
            return new List<string>
            {
                CmdDefine.AbortCmd,
                CmdDefine.HandIfOnline
            };
        }

        /// <summary>
        /// Reads version and machine number, then sends the down-machine command; the startup
        /// parameter "FF" carrying the backflow interval is appended only when BackflowTimer is
        /// exactly 1.
        /// </summary>
        public List<string> InitDriver()
        {
            List<string> cmds = new List<string>();
            cmds.Add(CmdDefine.ReadVersionNumber);
            cmds.Add(CmdDefine.ReadMachineNumber);
            cmds.Add(CmdDefine.DownMachine);
            if (driverconfig.BackflowTimer == 1)
            {
                cmds.Add(CmdDefine.WriteStartupParameter("FF", driverconfig.GetBackflowInterval()));
            }
            return cmds;
        }

        /// <summary>
        /// Same as the tail of InitDriver without the two reads: down-machine, then the backflow
        /// startup parameter when BackflowTimer is 1.
        /// </summary>
        public List<string> StartShutdown()
        {
            List<string> cmds = new List<string>();
            cmds.Add(CmdDefine.DownMachine);
            if (driverconfig.BackflowTimer == 1)
            {
                cmds.Add(CmdDefine.WriteStartupParameter("FF", driverconfig.GetBackflowInterval()));
            }
            return cmds;
        }

        /// <summary>
        /// Returns an empty list, so a caller that sends the result queues nothing for this
        /// operation.
        /// </summary>
        public List<string> ControlHumidor(MaintenanceJob job)
        {
            return new List<string>();
        }

        /// <summary>
        /// Only the first canister id is used; an empty CanisterIds throws, and First throws
        /// InvalidOperationException if no channel holds that canister.
        /// </summary>
        public List<string> MoveToPosition(MaintenanceJob job)
        {
            List<string> cmds = new List<string>();
            // Offset is FillOffset unless OffsetFlag is exactly 1, in which case CleanOffset is
            // added to the channel position.
            int sequencedrive = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterIds[0]).Pos + ((job.OffsetFlag != 1) ? driverconfig.Canisters.FillOffset : driverconfig.Canisters.CleanOffset);
            // Position count is extended by one when PunchInstalled is 1 or 3, e.g. PosCount 16
            // with PunchInstalled 1 gives 17.
            var cal = driverconfig.PosCount + ((driverconfig.PunchInstalled == 1 || driverconfig.PunchInstalled == 3) ? 1 : 0);
            // Wraps the shifted position around the count: with count 17, position 10 plus offset
            // 9 gives 19 % 17 = 2, while exactly 17 is kept as 17 instead of becoming 0.
            var posid = sequencedrive != cal ? sequencedrive % cal : cal;
            cmds.Add(CmdDefine.WorksModel(14));
            cmds.Add(CmdDefine.CanisterToPosition(posid));
            return cmds;
        }

        /// <summary>
        /// For each canister in job order, moves to its channel position and recirculates with the
        /// configured RecirculationTimes; a canister with no channel makes First throw.
        /// </summary>
        public List<string> Recirculation(MaintenanceJob job)
        {
            List<string> cmds = new List<string>();
            foreach (var cid in job.CanisterIds)
            {
                var channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == cid);
                cmds.Add(CmdDefine.CanisterToPosition(channel.Pos));
                cmds.Add(CmdDefine.RecirculationCommand(driverconfig.Channels.RecirculationTimes));
            }
            return cmds;
        }

        public List<string> ExhaustingAir(MaintenanceJob job)
        {
            List<string> cmds = new List<string>();
            // Sensor shielding with argument 3 is queued once, before any move, whenever
            // CheckCanPostion is not 1.
            if (driverconfig.CheckCanPostion != 1)
            {
                cmds.Add(CmdDefine.ShieldSensor(3));
            }
            foreach (var cid in job.CanisterIds)
            {
                var channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == cid);
                cmds.Add(CmdDefine.CanisterToPosition(channel.Pos));
                // ExhaustingAirSpeed is passed for both speed arguments; the repeat count comes
                // from the job, not the config.
                cmds.Add(CmdDefine.ExhaustingAirCommand(driverconfig.Channels.ExhaustingAirSpeed, driverconfig.Channels.ExhaustingAirSpeed,
                    job.ExhaustAirTimes));
            }
            return cmds;
        }

        public List<string> InnerExhaustingAir(MaintenanceJob job)
        {
            return new List<string>();
        }

        /// <summary>
        /// StartAgitate starts agitation for the job's time; every other job type produces a stop
        /// command instead.
        /// </summary>
        public List<string> Agitation(MaintenanceJob job)
        {
            List<string> cmds = new List<string>();
            if (job.JobType == JobType.StartAgitate)
            {
                cmds.Add(CmdDefine.AgitationStart(job.AgitationTime));
            }
            else
            {
                // The interval passed with the stop is the configured AgitationInterval only when
                // AgitationInstalled is 1, otherwise 0.
                var agitationinterval = driverconfig.AgitationInstalled == 1 ? driverconfig.AgitationInterval : 0;
                cmds.Add(CmdDefine.AgitationStop(agitationinterval));
            }
            return cmds;
        }

        public List<string> ExhaustWind(MaintenanceJob job)
        {
            return new List<string>();
        }

        public List<string> ReadDispenserParam(DriverParamJob job)
        {
            List<string> requestCmds = new List<string>();
            // Replaces any existing SequenceParams on the job with a fresh instance before the
            // read requests are built.
            job.SequenceParams = new SequenceDriverParams();
            requestCmds.Add(CmdDefine.ReadDispenserParameter("01"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("02"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("04"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("05"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("06"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("07"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("09"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("0A"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("0B"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("0C"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("20"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("28"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("2D"));
            // Parameter "2E" is requested only for machines with more than 16 positions, so the
            // request count differs by one between small and large machines.
            if (driverconfig.PosCount > 16)
            {
                requestCmds.Add(CmdDefine.ReadDispenserParameter("2E"));
            }

            requestCmds.Add(CmdDefine.ReadDispenserParameter("35"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("38"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("3A"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("3B"));
            requestCmds.Add(CmdDefine.ReadDispenserParameter("3E"));
            // The sequence parameter read is always queued last, after every numbered parameter.
            requestCmds.Add(CmdDefine.ReadSequenceParameter);
            return requestCmds;
        }

        /// <summary>
        /// Uses the same parameter codes as ReadDispenserParam; each numeric field is written only
        /// when it is zero or more, so a negative value leaves that parameter untouched.
        /// </summary>
        public List<string> WriteDispenserParam(DriverParamJob job)
        {
            List<string> requestCmds = new List<string>();
            if (job.SequenceParams.ValveOpenSpeed >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("01", job.SequenceParams.ValveOpenSpeed));
            }
            if (job.SequenceParams.ValveCloseSpeed >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("02", job.SequenceParams.ValveCloseSpeed));
            }
            if (job.SequenceParams.GrailHighSpeed >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("04", job.SequenceParams.GrailHighSpeed));
            }
            if (job.SequenceParams.GrailLowSpeed >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("05", job.SequenceParams.GrailLowSpeed));
            }
            if (job.SequenceParams.GrailMiddleSpeed >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("06", job.SequenceParams.GrailMiddleSpeed));
            }
            if (job.SequenceParams.GrailAddSubSpeedTime >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("07", job.SequenceParams.GrailAddSubSpeedTime));
            }
            if (job.SequenceParams.AgitationTime >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("09", job.SequenceParams.AgitationTime));
            }
            if (job.SequenceParams.AgitationIntervalTime >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("0A", job.SequenceParams.AgitationIntervalTime));
            }
            if (job.SequenceParams.StepTopDelay >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("0B", job.SequenceParams.StepTopDelay));
            }
            if (job.SequenceParams.ValveDelayTime >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("0C", job.SequenceParams.ValveDelayTime));
            }
            if (job.SequenceParams.CleanIntervalTime >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("20", job.SequenceParams.CleanIntervalTime));
            }
            if (job.SequenceParams.PosCount >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("28", job.SequenceParams.PosCount));
            }
            // String fields are skipped when null or equal to "-3", mirroring the negative-number
            // skip used for numeric fields.
            if (job.SequenceParams.PosEnableInfos != null && job.SequenceParams.PosEnableInfos != "-3")
            {
                // Splits the hex string into keyed groups, with group size 1 for up to 16
                // positions and 2 above that, and writes one parameter per group in the order
                // SplitHexString yields them.
                var keyValues = CmdDefine.SplitHexString(job.SequenceParams.PosEnableInfos, driverconfig.PosCount <= 16 ? 1 : 2);
                foreach (var group in keyValues)
                {
                    requestCmds.Add(CmdDefine.WriteDispenserParameter(group.Key, group.Value));
                }
            }
            if (job.SequenceParams.DripBoxEnable >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("35", job.SequenceParams.DripBoxEnable));
            }
            if (job.SequenceParams.DisplayScreenEnable >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("38", job.SequenceParams.DisplayScreenEnable));
            }
            if (job.SequenceParams.BackFlowUpSpeed >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("3A", job.SequenceParams.BackFlowUpSpeed));
            }
            if (job.SequenceParams.BackFlowDownSpeed >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("3B", job.SequenceParams.BackFlowDownSpeed));
            }
            if (job.SequenceParams.MaximumPriority >= 0)
            {
                requestCmds.Add(CmdDefine.WriteDispenserParameter("3E", job.SequenceParams.MaximumPriority));
            }
            if (job.SequenceParams.PosTypeInfos != null && job.SequenceParams.PosTypeInfos != "-3")
            {
                // Uses the overload that takes the string length instead of a parameter code.
                requestCmds.Add(CmdDefine.WriteDispenserParameter(job.SequenceParams.PosTypeInfos.Length, job.SequenceParams.PosTypeInfos));
            }
            return requestCmds;
        }

        /// <summary>
        /// Builds a single prepare command from the position list.
        /// </summary>
        public List<string> PrepareCmds(DispensePrepareJob job)
        {
            List<string> instruction = new List<string>();
            // Each id is formatted as at least two decimal digits and concatenated, e.g. positions
            // 3 and 12 give "0312" with a count of 2.
            string posids = string.Join("", job.PosIdSet.Select(s => s.ToString("D2")));
            instruction.Add(CmdDefine.DispensePrepareCmd(job.PosIdSet.Count, posids));
            return instruction;
        }

        /// <summary>
        /// Builds one calibration dispense for the channel named by checkdata; First throws if the
        /// channel or its canister is not configured.
        /// </summary>
        public List<string> CalibrationCmds(CalibratorJob job, CheckData checkdata)
        {
            List<string> instruction = new List<string>();
            var channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == checkdata.ChannelId);
            var canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);
            // Revolution flag is 1 only when the job asks for a round and the calibrator's
            // ControlGrailRound setting is 0.
            var revolution = (job.IsRound && CalibratorConfig.Instance.ControlGrailRound == 0) ? 1 : 0;
            // Valve-back mode is 0 when OpenBS is off; with OpenBS on, it is 1 for pump model 1 on
            // an unshielded canister whose amount does not exceed OpenBSCritialValue, and 2 in
            // every other case.
            var valveback = driverconfig.OpenBS == 1 ? (channel.PumpModel == 1 && canister.ShieldBS == 0 && checkdata.Amount <= driverconfig.OpenBSCritialValue ? 1 : 2) : 0;
            // A non-positive per-channel vacuum minimum step falls back to the global channel
            // value.
            var vacuumminstep = (channel.VacuumMinStep > 0) ? channel.VacuumMinStep : driverconfig.Channels.VacuumMinStep;
            var ocstep = GetOCValueSetps(channel.PumpModel, canister);
            instruction.Add(CmdDefine.WorksModel(1));
            // For pump series 2, any pump model other than 1 is sent as 0; otherwise the channel's
            // pump model is sent unchanged.
            instruction.Add(CmdDefine.CanisterToPosition(channel.Pos, canister.PumpSeries == 2 && channel.PumpModel != 1 ? 0 : channel.PumpModel));
            instruction.Add(CmdDefine.DispenseCommand(checkdata.UpSpeed, checkdata.DownSpeed, checkdata.Step, revolution, valveback, ocstep.Key, ocstep.Value));
            // Extra drip, motor and vacuum parameters are appended only when at least one of the
            // three is positive.
            if (channel.DripDelay > 0 || channel.MotorDelay > 0 || vacuumminstep > 0)
            {
                instruction.Add(CmdDefine.DEParameters(channel.DripDelay, channel.MotorDelay, vacuumminstep));
            }
            // Density jobs get a trailing delay of AfterOuputDelay after the dispense.
            if (job.IsDensity)
            {
                instruction.Add(CmdDefine.Delay(driverconfig.AfterOuputDelay));
            }
            return instruction;
        }

        /// <summary>
        /// Channel, canister, vacuum step and open/close steps are taken from the first analysis
        /// entry only and reused for every entry, so an empty list throws at index 0.
        /// </summary>
        public List<string> VerificationCmds(CalibratorJob job, List<DispenseAnalysisInfo> analysisinfos)
        {
            List<string> requestCmds = new List<string>();
            var channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == analysisinfos[0].ChannelId);
            var canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);
            var revolution = (job.IsRound && CalibratorConfig.Instance.ControlGrailRound == 0) ? 1 : 0;
            var vacuumminstep = (channel.VacuumMinStep > 0) ? channel.VacuumMinStep : driverconfig.Channels.VacuumMinStep;
            var ocstep = GetOCValueSetps(channel.PumpModel, canister);
            // Works model 1 is sent once before the loop, not per entry.
            requestCmds.Add(CmdDefine.WorksModel(1));
            foreach (var analysisinfo in analysisinfos)
            {
                // Valve-back mode uses the same rule as calibration but with each entry's own pump
                // model and current amount.
                var valveback = driverconfig.OpenBS == 1 ? (analysisinfo.PumpModel == 1 && canister.ShieldBS == 0 && analysisinfo.CurrentAmount <= driverconfig.OpenBSCritialValue ? 1 : 2) : 0;
                // Position and pump model come from the entry itself, not from the channel looked
                // up above.
                requestCmds.Add(CmdDefine.CanisterToPosition(analysisinfo.PosId, canister.PumpSeries == 2 && analysisinfo.PumpModel != 1 ? 0 : analysisinfo.PumpModel));
                requestCmds.Add(CmdDefine.DispenseCommand(analysisinfo.UpSpeed, analysisinfo.DownSpeed, analysisinfo.DispenserSteps, revolution, valveback, ocstep.Key, ocstep.Value));
                if (channel.DripDelay > 0 || channel.MotorDelay > 0 || vacuumminstep > 0)
                {
                    requestCmds.Add(CmdDefine.DEParameters(channel.DripDelay, channel.MotorDelay, vacuumminstep));
                }
            }
            return requestCmds;
        }

        /// <summary>
        /// Unlike verification, each entry resolves its own channel and canister, so entries may
        /// belong to different channels.
        /// </summary>
        public List<string> DispenseCmds(DispenseJob job, List<DispenseAnalysisInfo> analysisinfos)
        {
            List<string> instruction = new List<string>();
            instruction.Add(CmdDefine.WorksModel(0));
            if (driverconfig.CheckCanPostion != 1)
            {
                instruction.Add(CmdDefine.ShieldSensor(3));
            }
            foreach (var dai in analysisinfos)
            {
                var channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == dai.ChannelId);
                var canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);
                var valveback = driverconfig.OpenBS == 1 ? (dai.PumpModel == 1 && canister.ShieldBS == 0 && dai.CurrentAmount <= driverconfig.OpenBSCritialValue ? 1 : 2) : 0;
                var vacuumminstep = (channel.VacuumMinStep > 0) ? channel.VacuumMinStep : driverconfig.Channels.VacuumMinStep;
                // Open and close steps follow the channel's pump model, while the position move
                // and valve-back use the entry's pump model.
                var ocstep = GetOCValueSetps(channel.PumpModel, canister);
                instruction.Add(CmdDefine.CanisterToPosition(dai.PosId, canister.PumpSeries == 2 && dai.PumpModel != 1 ? 0 : dai.PumpModel));
                // The fourth argument is the configured EmptyPosition instead of the round flag
                // used by calibration and verification.
                instruction.Add(CmdDefine.DispenseCommand(dai.UpSpeed, dai.DownSpeed, dai.DispenserSteps, driverconfig.Canisters.EmptyPosition, valveback, ocstep.Key, ocstep.Value));
                if (channel.DripDelay > 0 || channel.MotorDelay > 0 || vacuumminstep > 0)
                {
                    instruction.Add(CmdDefine.DEParameters(channel.DripDelay, channel.MotorDelay, vacuumminstep));
                }
            }
            return instruction;
        }

        /// <summary>
        /// Mirrors DispenseCmds under works model 2, using each entry's purge step and purge amount
        /// in place of dispense steps and current amount.
        /// </summary>
        public List<string> PurgeCmds(MaintenanceJob job, List<PurgeAnalysisInfo> analysisinfos)
        {
            List<string> instruction = new List<string>();
            instruction.Add(CmdDefine.WorksModel(2));
            if (driverconfig.CheckCanPostion != 1)
            {
                instruction.Add(CmdDefine.ShieldSensor(3));
            }
            foreach (var pai in analysisinfos)
            {
                var channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == pai.ChannelId);
                var canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);
                // Purge amount is compared against OpenBSCritialValue to choose valve-back mode 1
                // or 2 when OpenBS is on.
                var valveback = driverconfig.OpenBS == 1 ? (pai.PumpModel == 1 && canister.ShieldBS == 0 && pai.PurgeAmount <= driverconfig.OpenBSCritialValue ? 1 : 2) : 0;
                var vacuumminstep = (channel.VacuumMinStep > 0) ? channel.VacuumMinStep : driverconfig.Channels.VacuumMinStep;
                var ocstep = GetOCValueSetps(channel.PumpModel, canister);
                instruction.Add(CmdDefine.CanisterToPosition(pai.PosId, canister.PumpSeries == 2 && pai.PumpModel != 1 ? 0 : pai.PumpModel));
                instruction.Add(CmdDefine.DispenseCommand(pai.UpSpeed, pai.DownSpeed, pai.PurgeStep, driverconfig.Canisters.EmptyPosition, valveback, ocstep.Key, ocstep.Value));
                if (channel.DripDelay > 0 || channel.MotorDelay > 0 || vacuumminstep > 0)
                {
                    instruction.Add(CmdDefine.DEParameters(channel.DripDelay, channel.MotorDelay, vacuumminstep));
                }
            }
            return instruction;
        }

        /// <summary>
        /// Returns open steps as Key and close steps as Value; pump model 1 selects small-nozzle
        /// steps, 2 selects big-nozzle steps, and any other value selects backflow steps.
        /// </summary>
        private KeyValuePair<int, int> GetOCValueSetps(int pumpmodel, CanisterConfig canister)
        {
            int opensteps = 0, closesteps = 0;
            switch (pumpmodel)
            {
                case 1:
                    // A canister value of zero or less falls back to the global canister setting,
                    // e.g. canister OpenSmallNozzleStep 0 with a global 120 yields 120.
                    opensteps = (canister.OpenSmallNozzleStep > 0) ? canister.OpenSmallNozzleStep : driverconfig.Canisters.OpenSmallNozzleStep;
                    closesteps = (canister.CloseSmallNozzleStep > 0) ? canister.CloseSmallNozzleStep : driverconfig.Canisters.CloseSmallNozzleStep;
                    break;
                case 2:
                    opensteps = (canister.OpenBigNozzleStep > 0) ? canister.OpenBigNozzleStep : driverconfig.Canisters.OpenBigNozzleStep;
                    closesteps = (canister.CloseBigNozzleStep > 0) ? canister.CloseBigNozzleStep : driverconfig.Canisters.CloseBigNozzleStep;
                    break;
                default:
                    opensteps = (canister.OpenBackFlowStep > 0) ? canister.OpenBackFlowStep : driverconfig.Canisters.OpenBackFlowStep;
                    closesteps = (canister.CloseBackFlowStep > 0) ? canister.CloseBackFlowStep : driverconfig.Canisters.CloseBackFlowStep;
                    break;
            }
            return new KeyValuePair<int, int>(opensteps, closesteps);
        }
    }
}
