/*
 * Builds the framed command lists a simultaneous-dispense machine is sent for each job kind:
 * handshakes, startup and shutdown, maintenance, parameter read and write, preparation,
 * calibration, verification, dispense and purge. Every method reads the DispenserConfig given at
 * construction and returns strings made by CmdDefine; sending them is left to the caller.
 * Calibration, verification, dispense and purge share one shape: a WM mode command, then per
 * channel a position command from the overridable PositionCmd, a DS command from DispenseCmd and
 * optional DE parameters. Lookups use First, so an id missing from the config throws
 * InvalidOperationException.
 */
using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;
using System.Collections.Generic;
using System.Linq;

namespace SollaTra.ColorExpert.Driver.DispenserCommand
{
    /// <summary>
    /// 单头同步驱动命令
    /// </summary>
    class SingleSimultCommand : IDispenserCommand
    {
        /// <summary>
        /// Read by every builder method and by subclasses, which change only how a position is
        /// named.
        /// </summary>
        protected DispenserConfig driverconfig;

        public SingleSimultCommand(DispenserConfig config)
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

        /// <summary>
        /// The canister, repair amount and nozzle choice are not encoded; the machine only gets the
        /// plain continue frame.
        /// </summary>
        public string ContinueRepair(int canisterid, double repairamount, bool smallnozzlerepair)
        {
            return CmdDefine.ContinueCmd;
        }

        public List<string> CheckOnline()
        {
            // The abort frame goes ahead of the ENQ query; the machine's online answer is the DLE
            // handshake frame.
            return new List<string> { CmdDefine.AbortCmd, CmdDefine.HandIfOnline };
        }

        public List<string> InitDriver()
        {
            List<string> cmds = new List<string>();
            // Version and machine number are read first, then DM homes the machine.
            cmds.Add(CmdDefine.ReadVersionNumber);
            cmds.Add(CmdDefine.ReadMachineNumber);
            cmds.Add(CmdDefine.DownMachine);
            if (driverconfig.BackflowTimer == 1)
            {
                // Register FF gets the backflow interval as four hex digits through XC, e.g. an
                // interval of 30 is written as XCFF001E.
                cmds.Add(CmdDefine.WriteStartupParameter("FF", driverconfig.GetBackflowInterval()));
            }
            return cmds;
        }

        public List<string> StartShutdown()
        {
            // Same as startup without the two reads: home, then rewrite the backflow interval when
            // the timer is on.
            List<string> cmds = new List<string>();
            cmds.Add(CmdDefine.DownMachine);
            if (driverconfig.BackflowTimer == 1)
            {
                cmds.Add(CmdDefine.WriteStartupParameter("FF", driverconfig.GetBackflowInterval()));
            }
            return cmds;
        }

        public List<string> ControlHumidor(MaintenanceJob job)
        {
            // OpenHumidor maps to VO; every other job type closes with VC.
            return new List<string> { job.JobType == JobType.OpenHumidor ? CmdDefine.OpenValve : CmdDefine.CloseValve };
        }

        public List<string> MoveToPosition(MaintenanceJob job)
        {
            List<string> cmds = new List<string>();
            // Only the first canister is moved, shifted by the clean offset when OffsetFlag is 1
            // and by the fill offset otherwise. The punch slot counts in the ring when
            // PunchInstalled is 1 or 3, and an exact ring size is kept rather than wrapped to 0.
            int position = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterIds[0]).Pos + (job.OffsetFlag != 1 ? driverconfig.Canisters.FillOffset : driverconfig.Canisters.CleanOffset);
            // Example: PosCount 24 with PunchInstalled 1 gives a ring of 25; channel position 20
            // plus offset 6 gives 26, sent as position 1, while 25 is sent as 25 instead of 0.
            int poscount = driverconfig.PosCount + (driverconfig.PunchInstalled == 1 || driverconfig.PunchInstalled == 3 ? 1 : 0);
            // Mode 14 is the add-colour mode, sent before the move.
            cmds.Add(CmdDefine.WorksModel(14));
            cmds.Add(CmdDefine.CanisterToPosition(position != poscount ? position % poscount : poscount));
            return cmds;
        }

        public List<string> Recirculation(MaintenanceJob job)
        {
            List<string> cmds = new List<string>();
            // Each canister gets its own GT and RF pair, all using the shared RecirculationTimes
            // as two digits.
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
            if (driverconfig.CheckCanPostion != 1)
            {
                // PB03 tells the machine not to check the bucket position; it is sent once, before
                // any canister command.
                cmds.Add(CmdDefine.ShieldSensor(3));
            }
            foreach (var cid in job.CanisterIds)
            {
                var channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == cid);
                cmds.Add(CmdDefine.CanisterToPosition(channel.Pos));
                // The shared exhaust speed is used for both up and down, and the job's count is
                // sent as two digits, each pass answered with SPK.
                cmds.Add(CmdDefine.ExhaustingAirCommand(driverconfig.Channels.ExhaustingAirSpeed, driverconfig.Channels.ExhaustingAirSpeed, job.ExhaustAirTimes));
            }
            return cmds;
        }

        public List<string> InnerExhaustingAir(MaintenanceJob job)
        {
            // No inner exhaust commands exist for this machine, so nothing is sent.
            return new List<string>();
        }

        public List<string> Agitation(MaintenanceJob job)
        {
            List<string> cmds = new List<string>();
            if (job.JobType == JobType.StartAgitate)
            {
                cmds.Add(CmdDefine.AgitationStart(job.AgitationTime));
            }
            else
            {
                // The interval field is 0 when no agitator is installed, giving MR00000; a
                // negative configured interval drops the field.
                cmds.Add(CmdDefine.AgitationStop(driverconfig.AgitationInstalled == 1 ? driverconfig.AgitationInterval : 0));
            }
            return cmds;
        }

        public List<string> ExhaustWind(MaintenanceJob job)
        {
            // No exhaust wind commands are built for this machine.
            return new List<string>();
        }

        public List<string> ReadDispenserParam(DriverParamJob job)
        {
            List<string> cmds = new List<string>();
            // Replies are collected into a fresh parameter set; the blocking words 60 and 61 fill
            // its pump list and the RP block the rest.
            job.SimultParams = new SimultDriverParams();
            // Both blocking words come back as SRC replies with a four-hex-digit value.
            cmds.Add(CmdDefine.ReadDispenserParameter("60"));
            cmds.Add(CmdDefine.ReadDispenserParameter("61"));
            // The RP reply carries the rest of the simultaneous parameter block with a three-digit
            // length.
            cmds.Add(CmdDefine.ReadSimultParameter);
            return cmds;
        }

        public List<string> WriteDispenserParam(DriverParamJob job)
        {
            List<string> cmds = new List<string>();
            // With no parameter set the list is empty and no blocking words are written.
            if (job.SimultParams != null)
            {
                // Bit i, counted from the right, is the blocking flag of position i; word 60 holds
                // positions 1 to 16 and word 61 positions 17 to 32, as AnalysisSRCCmd reads them.
                // The parameter block in SimultDriverCmd is sent by the controller afterwards.
                int blocking1 = 0, blocking2 = 0;
                foreach (var param in job.SimultParams.PumpParams.Where(s => s.BlockingEnabled == 1))
                {
                    // Example: positions 3 and 18 enabled give word 60 = 0x0004 and word 61 =
                    // 0x0002; positions outside 1 to 32 are dropped.
                    if (param.PosId >= 1 && param.PosId <= 16) blocking1 |= 1 << (param.PosId - 1);
                    else if (param.PosId >= 17 && param.PosId <= 32) blocking2 |= 1 << (param.PosId - 17);
                }
                cmds.Add(CmdDefine.WriteDispenserParameter("60", blocking1));
                cmds.Add(CmdDefine.WriteDispenserParameter("61", blocking2));
            }
            return cmds;
        }

        public List<string> PrepareCmds(DispensePrepareJob job)
        {
            // Each position id is padded to two digits and sent with the count of positions.
            string posids = string.Join("", job.PosIdSet.Select(s => s.ToString("D2")));
            // Example: positions 3 and 12 give PR0020312; an id of 100 or more yields three
            // digits, which lengthens the string.
            return new List<string> { CmdDefine.DispensePrepareCmd(job.PosIdSet.Count, posids) };
        }

        public List<string> CalibrationCmds(CalibratorJob job, CheckData checkdata)
        {
            List<string> cmds = new List<string>();
            var channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == checkdata.ChannelId);
            var canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);
            // A round is requested only when the job asks for one and the calibrator does not turn
            // the grail itself.
            var revolution = (job.IsRound && CalibratorConfig.Instance.ControlGrailRound == 0) ? 1 : 0;
            // Mode 1 is calibration; only the channel named by the check data is dispensed.
            cmds.Add(CmdDefine.WorksModel(1));
            cmds.Add(PositionCmd(channel.Pos, channel.PumpModel, canister));
            // The revolution value goes in the DS flag field where dispense and purge put the
            // empty position.
            cmds.Add(DispenseCmd(channel, canister, checkdata.UpSpeed, checkdata.DownSpeed, checkdata.Step, revolution, checkdata.Amount));
            AddDEParameters(cmds, channel);
            if (job.IsDensity)
            {
                // Density checks add a pause of AfterOuputDelay after the dispense.
                cmds.Add(CmdDefine.Delay(driverconfig.AfterOuputDelay));
            }
            return cmds;
        }

        public List<string> VerificationCmds(CalibratorJob job, List<DispenseAnalysisInfo> analysisinfos)
        {
            List<string> cmds = new List<string>();
            var revolution = (job.IsRound && CalibratorConfig.Instance.ControlGrailRound == 0) ? 1 : 0;
            // A single WM1 covers all channels; position and pump model come from the analysis
            // info, not the channel config.
            cmds.Add(CmdDefine.WorksModel(1));
            foreach (var analysisinfo in analysisinfos)
            {
                var channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == analysisinfo.ChannelId);
                var canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);
                cmds.Add(PositionCmd(analysisinfo.PosId, analysisinfo.PumpModel, canister));
                cmds.Add(DispenseCmd(channel, canister, analysisinfo.UpSpeed, analysisinfo.DownSpeed, analysisinfo.DispenserSteps, revolution, analysisinfo.CurrentAmount));
                AddDEParameters(cmds, channel);
            }
            return cmds;
        }

        public List<string> DispenseCmds(DispenseJob job, List<DispenseAnalysisInfo> analysisinfos)
        {
            List<string> cmds = new List<string>();
            cmds.Add(CmdDefine.WorksModel(0));
            if (driverconfig.CheckCanPostion != 1)
            {
                cmds.Add(CmdDefine.ShieldSensor(3));
            }
            // Every channel is given its position and steps; the machine runs them all together
            // after BYE and reports each position's progress.
            foreach (var dai in analysisinfos)
            {
                var channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == dai.ChannelId);
                var canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);
                cmds.Add(PositionCmd(dai.PosId, dai.PumpModel, canister));
                // The flag field carries the configured empty position for every channel.
                cmds.Add(DispenseCmd(channel, canister, dai.UpSpeed, dai.DownSpeed, dai.DispenserSteps, driverconfig.Canisters.EmptyPosition, dai.CurrentAmount));
                AddDEParameters(cmds, channel);
            }
            return cmds;
        }

        public List<string> PurgeCmds(MaintenanceJob job, List<PurgeAnalysisInfo> analysisinfos)
        {
            List<string> cmds = new List<string>();
            cmds.Add(CmdDefine.WorksModel(2));
            if (driverconfig.CheckCanPostion != 1)
            {
                cmds.Add(CmdDefine.ShieldSensor(3));
            }
            foreach (var pai in analysisinfos)
            {
                var channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == pai.ChannelId);
                var canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);
                cmds.Add(PositionCmd(pai.PosId, pai.PumpModel, canister));
                // PurgeAmount, not a dispense amount, decides the valve-back mode for purge.
                cmds.Add(DispenseCmd(channel, canister, pai.UpSpeed, pai.DownSpeed, pai.PurgeStep, driverconfig.Canisters.EmptyPosition, pai.PurgeAmount));
                AddDEParameters(cmds, channel);
            }
            return cmds;
        }

        /// <summary>
        /// Channel position command. Single and double heads name the position only.
        /// </summary>
        protected virtual string PositionCmd(int posid, int pumpmodel, CanisterConfig canister)
        {
            // Position is always two digits here, so three-digit positions are not produced by
            // this base class.
            return CmdDefine.CanisterToPosition(posid);
        }

        /// <summary>
        /// Dispense command of one channel. Valve-back mode is 0 when OpenBS is off, otherwise 1
        /// for pump model 1 on a canister that does not shield BS with an amount at or below the
        /// critical value, and 2 in every other case.
        /// </summary>
        private string DispenseCmd(ChannelConfig channel, CanisterConfig canister, int upspeed, int downspeed, int steps, int flag, double amount)
        {
            // Example: OpenBS 1, channel pump model 1, ShieldBS 0, amount 0.5 with critical value
            // 1.0 gives 1; amount 2.0 gives 2. The channel's configured pump model is used, not
            // the one in the analysis info.
            var valveback = driverconfig.OpenBS == 1 ? (channel.PumpModel == 1 && canister.ShieldBS == 0 && amount <= driverconfig.OpenBSCritialValue ? 1 : 2) : 0;
            var ocstep = GetOCValueSetps(channel.PumpModel, canister);
            // Compact format is not requested, so valve open and close steps go out as four
            // decimal digits each.
            return CmdDefine.DispenseCommand(upspeed, downspeed, steps, flag, valveback, ocstep.Key, ocstep.Value);
        }

        /// <summary>
        /// The DE parameters are sent only when the drip delay, motor delay or vacuum step is
        /// positive. A channel vacuum step of zero or less falls back to the shared default.
        /// </summary>
        private void AddDEParameters(List<string> cmds, ChannelConfig channel)
        {
            // Example: channel step 0 and shared step 50 give 50, so DE is sent even when both
            // delays are 0.
            var vacuumminstep = channel.VacuumMinStep > 0 ? channel.VacuumMinStep : driverconfig.Channels.VacuumMinStep;
            if (channel.DripDelay > 0 || channel.MotorDelay > 0 || vacuumminstep > 0)
            {
                cmds.Add(CmdDefine.DEParameters(channel.DripDelay, channel.MotorDelay, vacuumminstep));
            }
        }

        /// <summary>
        /// Returns open steps as Key and close steps as Value; pump model 1 uses small-nozzle
        /// steps, 2 big-nozzle steps and any other value backflow steps, each taken from the
        /// canister when positive and from the shared canister defaults otherwise.
        /// </summary>
        private KeyValuePair<int, int> GetOCValueSetps(int pumpmodel, CanisterConfig canister)
        {
            int opensteps = 0, closesteps = 0;
            switch (pumpmodel)
            {
                case 1:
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
