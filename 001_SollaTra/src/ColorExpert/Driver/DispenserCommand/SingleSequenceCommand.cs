/*
 * Turns dispenser jobs into ordered lists of command strings built by CmdDefine, choosing and
 * parameterising each command from the DispenserConfig given to the constructor and, for
 * calibration, the shared CalibratorConfig instance. Nothing here sends commands or reads replies;
 * each method only returns its list, so list order is the order of the machine steps. Canister
 * work uses one repeated pattern: move to a position, optionally check a sensor, raise the step
 * motor past the target, wait, lower by the extra steps, open the valve, lower by the dispensed
 * steps, wait, close the valve and reinitialise the motor. Punch, backflow-timer and
 * empty-position steps are added only when their config flags are 1.
 */
using System.Linq;
using System.Collections.Generic;
using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;

namespace SollaTra.ColorExpert.Driver.DispenserCommand
{
    class SingleSequenceCommand : IDispenserCommand
    {
        /// <summary>
        /// Source of every setting the builders read: positions, step counts, delays and hardware
        /// flags. It is assigned once in the constructor and not replaced afterwards.
        /// </summary>
        private DispenserConfig driverconfig;

        public SingleSequenceCommand(DispenserConfig config)
        {
            driverconfig = config;
        }

        #region 基础功能

        /// <summary>
        /// The basic members return one fixed CmdDefine string each and read no configuration.
        /// </summary>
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

        #endregion 基础功能

        #region 机器初始化/关闭

        /// <summary>
        /// The abort is queued ahead of the handshake, so it goes out first when the list is sent
        /// in order.
        /// </summary>
        public List<string> CheckOnline()
        {
            return new List<string>() { CmdDefine.AbortCmd, CmdDefine.HandSYN };
        }

        /// <summary>
        /// Order is fixed: read version and machine numbers, initialise valve, step motor and
        /// grail, park at the punch or empty position if configured, then write parameters.
        /// Parameter 1A is read before it is overwritten with StartParameter, and 0D is set to 1 on
        /// every start. Codes 0A and 09 are the same codes WriteDispenserParameter uses for
        /// agitation interval and agitation time.
        /// </summary>
        public List<string> InitDriver()
        {
            List<string> cmdlist = new List<string>();
            cmdlist.Add(CmdDefine.ReadVersionNumber);
            cmdlist.Add(CmdDefine.ReadMachineNumber);
            cmdlist.Add(CmdDefine.InitializeValve);
            cmdlist.Add(CmdDefine.InitializeStepMotor);
            cmdlist.Add(CmdDefine.InitializeGrail);
            // Both flags must equal 1; PunchInstalled alone does not queue the punch-position
            // move.
            if (driverconfig.PunchInstalled == 1
                && driverconfig.IsPunch == 1)
            {
                cmdlist.Add(CmdDefine.CanisterToPosition(this.driverconfig.PunchPosition));
            }
            // When both moves apply, the empty-position move is queued after the punch move, so it
            // is the last position reached.
            if (driverconfig.Canisters.EmptyPosition == 1)
            {
                cmdlist.Add(CmdDefine.CanisterToEmptyPosition);
            }
            cmdlist.Add(CmdDefine.ReadDispenserParameter("1A"));
            cmdlist.Add(CmdDefine.WriteStartupParameter("1A", driverconfig.StartParameter));
            cmdlist.Add(CmdDefine.WriteStartupParameter("0D", 1));
            if (driverconfig.AgitationInstalled == 1)
            {
                cmdlist.Add(CmdDefine.WriteStartupParameter("0A", driverconfig.AgitationInterval));
                cmdlist.Add(CmdDefine.WriteStartupParameter("09", driverconfig.AgitationDuration));
            }
            if (driverconfig.BackflowTimer == 1)
            {
                // GetBackflowInterval supplies the value for code FF; StartShutdown writes the
                // same value again under the same flag.
                cmdlist.Add(CmdDefine.WriteStartupParameter("FF", driverconfig.GetBackflowInterval()));
            }
            return cmdlist;
        }

        /// <summary>
        /// DownMachine goes first. Parameter 1A is rewritten with DefStartParameter only when that
        /// value is positive; zero or a negative value skips the write.
        /// </summary>
        public List<string> StartShutdown()
        {
            List<string> cmdlist = new List<string>();
            cmdlist.Add(CmdDefine.DownMachine);
            if (driverconfig.DefStartParameter > 0)
            {
                cmdlist.Add(CmdDefine.WriteStartupParameter("1A", driverconfig.DefStartParameter));
            }
            if (driverconfig.BackflowTimer == 1)
            {
                cmdlist.Add(CmdDefine.WriteStartupParameter("FF", driverconfig.GetBackflowInterval()));
            }
            return cmdlist;
        }

        #endregion 机器初始化/关闭

        #region 维护

        /// <summary>
        /// OpenHumidor maps to OpenValve; any other job type, not just a close request, yields
        /// CloseValve.
        /// </summary>
        public List<string> ControlHumidor(MaintenanceJob job)
        {
            return new List<string>()
            {
                job.JobType == JobType.OpenHumidor ? CmdDefine.OpenValve : CmdDefine.CloseValve
            };
        }

        /// <summary>
        /// The target slot is the channel position plus a fill or clean offset, wrapped into the
        /// slot count. First throws InvalidOperationException when no channel has the canister id
        /// in CanisterIds[0].
        /// </summary>
        public List<string> MoveToPosition(MaintenanceJob job)
        {
            List<string> cmdlist = new List<string>();
            // OffsetFlag 1 selects CleanOffset; every other value selects FillOffset.
            int moveposition = this.driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterIds[0]).Pos +
                               (job.OffsetFlag != 1
                               ? driverconfig.Canisters.FillOffset : driverconfig.Canisters.CleanOffset);
            // One extra slot is counted when PunchInstalled is 1 or 3.
            int posCount = driverconfig.PosCount + (driverconfig.PunchInstalled == 1
                           || driverconfig.PunchInstalled == 3 ? 1 : 0);
            // With PosCount 16 and PunchInstalled 1, posCount is 17. Pos 12 plus offset 5 gives
            // 17, kept as 17 instead of wrapping to 0; Pos 12 plus offset 9 gives 21, and 21 % 17
            // = 4. Values below 17 pass unchanged.
            int steps = moveposition == posCount ? posCount : moveposition % posCount;
            cmdlist.Add(CmdDefine.CanisterToPosition(steps));
            // The rinse-valve command is added only with the clean offset.
            if (job.OffsetFlag == 1)
            {
                cmdlist.Add(CmdDefine.BrushRinseValve(2));
            }
            return cmdlist;
        }

        /// <summary>
        /// Recirculation, ExhaustingAir, InnerExhaustingAir and ExhaustWind return empty lists, so
        /// those jobs produce no commands.
        /// </summary>
        public List<string> Recirculation(MaintenanceJob job)
        {
            return new List<string>();
        }

        public List<string> ExhaustingAir(MaintenanceJob job)
        {
            return new List<string>();
        }

        public List<string> InnerExhaustingAir(MaintenanceJob job)
        {
            return new List<string>();
        }

        public List<string> Agitation(MaintenanceJob job)
        {
            List<string> cmdlist = new List<string>();
            // StartAgitate starts agitation for job.AgitationTime; any other job type stops it.
            if (job.JobType == JobType.StartAgitate)
            {
                cmdlist.Add(CmdDefine.AgitationStart(job.AgitationTime));
            }
            else
            {
                // The stop command carries the configured interval only when agitation is
                // installed; otherwise it carries 0.
                int intervaltime = driverconfig.AgitationInstalled == 1 ? driverconfig.AgitationInterval : 0;
                cmdlist.Add(CmdDefine.AgitationStop(intervaltime));
            }
            return cmdlist;
        }

        public List<string> ExhaustWind(MaintenanceJob job)
        {
            return new List<string>();
        }

        #endregion 维护

        #region 参数

        public List<string> ReadDispenserParam(DriverParamJob job)
        {
            List<string> cmdlist = new List<string>();
            // Replaces whatever SequenceParams held with a new object before the reads are queued.
            job.SequenceParams = new SequenceDriverParams();
            // Seventeen codes are read in this fixed order; codes such as 08 are not read.
            cmdlist.Add(CmdDefine.ReadDispenserParameter("01"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("02"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("03"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("04"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("05"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("06"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("07"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("09"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("0A"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("0B"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("0C"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("0D"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("12"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("1A"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("20"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("21"));
            cmdlist.Add(CmdDefine.ReadDispenserParameter("22"));
            return cmdlist;
        }

        public List<string> WriteDispenserParam(DriverParamJob job)
        {
            List<string> cmdlist = new List<string>();
            // Each field is written only when it is zero or more, so a negative value skips its
            // code while zero is still written. Sixteen codes can be written, the read list
            // without 1A.
            if (job.SequenceParams.ValveOpenSpeed >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("01", job.SequenceParams.ValveOpenSpeed));
            }
            if (job.SequenceParams.ValveCloseSpeed >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("02", job.SequenceParams.ValveCloseSpeed));
            }
            if (job.SequenceParams.CleanSpeed >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("03", job.SequenceParams.CleanSpeed));
            }
            if (job.SequenceParams.GrailHighSpeed >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("04", job.SequenceParams.GrailHighSpeed));
            }
            if (job.SequenceParams.GrailLowSpeed >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("05", job.SequenceParams.GrailLowSpeed));
            }
            if (job.SequenceParams.GrailMiddleSpeed >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("06", job.SequenceParams.GrailMiddleSpeed));
            }
            if (job.SequenceParams.GrailAddSubSpeedTime >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("07", job.SequenceParams.GrailAddSubSpeedTime));
            }
            if (job.SequenceParams.AgitationTime >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("09", job.SequenceParams.AgitationTime));
            }
            if (job.SequenceParams.AgitationIntervalTime >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("0A", job.SequenceParams.AgitationIntervalTime));
            }
            if (job.SequenceParams.StepTopDelay >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("0B", job.SequenceParams.StepTopDelay));
            }
            if (job.SequenceParams.ValveDelayTime >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("0C", job.SequenceParams.ValveDelayTime));
            }
            if (job.SequenceParams.CleaningContorl >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("0D", job.SequenceParams.CleaningContorl));
            }
            if (job.SequenceParams.GrailEmptyPosSpeed >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("12", job.SequenceParams.GrailEmptyPosSpeed));
            }
            if (job.SequenceParams.CleanIntervalTime >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("20", job.SequenceParams.CleanIntervalTime));
            }
            if (job.SequenceParams.CleanNumber >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("21", job.SequenceParams.CleanNumber));
            }
            if (job.SequenceParams.FirstCleanTime >= 0)
            {
                cmdlist.Add(CmdDefine.WriteDispenserParameter("22", job.SequenceParams.FirstCleanTime));
            }
            return cmdlist;
        }

        #endregion 参数

        #region configuration
        public List<string> PrepareCmds(DispensePrepareJob job)
        {
            // Only the first entry of PosIdSet is used; any further positions are ignored.
            return new List<string>() { CmdDefine.CanisterToPosition(job.PosIdSet[0]) };
        }

        public List<string> CalibrationCmds(CalibratorJob job, CheckData checkdata)
        {
            List<string> cmdlist = new List<string>();
            // The channel is matched by checkdata.ChannelId; First throws when no channel matches.
            var channel = this.driverconfig.Channels.ChannelSet.First(s => s.ChannelId == checkdata.ChannelId);
            // A positive per-channel value overrides the global one; zero or negative falls back
            // to the Channels default.
            int extrasteps = channel.ExtraSteps > 0 ? channel.ExtraSteps : driverconfig.Channels.ExtraSteps;
            int homesteps = channel.HomeSteps > 0 ? channel.HomeSteps : driverconfig.Channels.HomeSteps;
            // Ordinary calibration uses the drip delay both before opening and before closing the
            // valve; a density run uses BeforeOuputDelay before and AfterOuputDelay after.
            int delaytime = !job.IsDensity ? (channel.DripDelay > 0 ? channel.DripDelay : driverconfig.Channels.DripDelay) : driverconfig.BeforeOuputDelay;
            int lowervavletime = !job.IsDensity ? delaytime : driverconfig.AfterOuputDelay;
            cmdlist.Add(CmdDefine.CanisterToPosition(channel.Pos));
            // With Step 1000, extrasteps 40 and homesteps 20, the motor rises 1060, lowers 40 with
            // the valve closed, then lowers 1000 with it open; the 20 home steps are not lowered
            // by these moves, and InitializeStepMotor follows.
            cmdlist.Add(CmdDefine.StepMotorAscend(checkdata.UpSpeed, checkdata.Step + extrasteps + homesteps));
            cmdlist.Add(CmdDefine.Delay(delaytime));
            cmdlist.Add(CmdDefine.StepMotorDescend(checkdata.DownSpeed, extrasteps));
            cmdlist.Add(CmdDefine.OpenValve);
            cmdlist.Add(CmdDefine.StepMotorDescend(checkdata.DownSpeed, checkdata.Step));
            cmdlist.Add(CmdDefine.Delay(lowervavletime));
            cmdlist.Add(CmdDefine.CloseValve);
            cmdlist.Add(CmdDefine.InitializeStepMotor);
            // The grail turns only when the job asks for it and the shared CalibratorConfig has
            // ControlGrailRound equal to 0.
            if (job.IsRound && CalibratorConfig.Instance.ControlGrailRound == 0)
            {
                cmdlist.Add(CmdDefine.GrailCircumrotate);
            }
            return cmdlist;
        }

        public List<string> VerificationCmds(CalibratorJob job, List<DispenseAnalysisInfo> analysisinfos)
        {
            List<string> cmdlist = new List<string>();
            // Every entry is dispensed at the channel of the first entry, using that channel's
            // delay; an empty list throws at analysisinfos[0].
            var channel = this.driverconfig.Channels.ChannelSet.First(s => s.ChannelId == analysisinfos[0].ChannelId);
            int delaytime = channel.DripDelay > 0 ? channel.DripDelay : driverconfig.Channels.DripDelay;
            cmdlist.Add(CmdDefine.CanisterToPosition(channel.Pos));
            // Code 5 is the same sensor check that DispenseCmds and PurgeCmds add after each
            // canister move.
            if (driverconfig.Canisters.CheckCanisterPostion == 1)
            {
                cmdlist.Add(CmdDefine.CheckSensor(5));
            }
            foreach (var analysisinfo in analysisinfos)
            {
                cmdlist.Add(CmdDefine.StepMotorAscend(analysisinfo.UpSpeed,
                                                      analysisinfo.DispenserSteps + analysisinfo.ExtraSteps + analysisinfo.HomeSteps));
                cmdlist.Add(CmdDefine.Delay(delaytime));
                cmdlist.Add(CmdDefine.StepMotorDescend(analysisinfo.DownSpeed, analysisinfo.ExtraSteps));
                cmdlist.Add(CmdDefine.OpenValve);
                cmdlist.Add(CmdDefine.StepMotorDescend(analysisinfo.DownSpeed, analysisinfo.DispenserSteps));
                cmdlist.Add(CmdDefine.Delay(delaytime));
                cmdlist.Add(CmdDefine.CloseValve);
            }
            // The motor is reinitialised once, after all entries, not after each one.
            cmdlist.Add(CmdDefine.InitializeStepMotor);
            if (job.IsRound && CalibratorConfig.Instance.ControlGrailRound == 0)
            {
                cmdlist.Add(CmdDefine.GrailCircumrotate);
            }
            return cmdlist;
        }
        #endregion

        #region Dispensing

        public List<string> DispenseCmds(DispenseJob job, List<DispenseAnalysisInfo> analysisinfos)
        {
            List<string> cmdlist = new List<string>();
            // The position check with code 3 comes before any suspend, punch or canister move.
            if (this.driverconfig.CheckCanPostion == 1)
            {
                cmdlist.Add(CmdDefine.CheckSensor(3));
            }

            // The suspend is added only for Dispense jobs with a prefill or product check enabled,
            // and only on the first sub-job or an integrated job.
            if (job.JobType == JobType.Dispense &&
                (driverconfig.PrefillCanChecked == 1 ||
                driverconfig.ProductChecked == 1) &&
                (job.SubJobs[0].IsFirstSubJob || job.Integrated))
            {
                cmdlist.Add(CmdDefine.SuspendCmd);
            }

            // Punching needs both punch flags at 1 and a first sub-job marked PunchNeeded; later
            // sub-jobs skip it.
            if (this.driverconfig.PunchInstalled == 1
                && this.driverconfig.IsPunch == 1 && job.SubJobs[0].PunchNeeded && job.SubJobs[0].IsFirstSubJob)
            {
                int punchstep = 0;
                switch (job.SubJobs[0].PunchCan)
                {
                    case PunchCanSize.BigCan:
                        punchstep = this.driverconfig.PunchBigStep;
                        break;
                    case PunchCanSize.MidCan:
                        punchstep = this.driverconfig.PunchMidStep;
                        break;
                    case PunchCanSize.SmallCan:
                        punchstep = this.driverconfig.PunchSmallStep;
                        break;
                    // Any unlisted can size uses the small-can step count.
                    default:
                        punchstep = this.driverconfig.PunchSmallStep;
                        break;
                }

                cmdlist.Add(CmdDefine.CanisterToPosition(this.driverconfig.PunchPosition));
                // The motor rises and lowers by the same punchstep, then is reinitialised before
                // dispensing starts.
                cmdlist.Add(CmdDefine.StepMotorAscend(this.driverconfig.PunchUpSpeed, punchstep));
                cmdlist.Add(CmdDefine.Delay(this.driverconfig.PunchDelay));
                cmdlist.Add(CmdDefine.StepMotorDescend(this.driverconfig.PunchDownSpeed, punchstep));
                cmdlist.Add(CmdDefine.InitializeStepMotor);
            }

            int delaytime = 0;
            // Consecutive entries with the same CanisterId form one group: the move, sensor check
            // and delay lookup happen at its start and the motor reset at its end. Canisters A, A,
            // B give: move A, two cycles, reset, move B, one cycle, reset. Only adjacent entries
            // merge, so A, B, A moves three times. An empty list queues no cycles.
            for (int i = 0; i < analysisinfos.Count; i++)
            {
                if (i == 0 || analysisinfos[i].CanisterId != analysisinfos[i - 1].CanisterId)
                {
                    // The group is keyed by CanisterId, but the channel is found by ChannelId and
                    // the move uses PosId, all taken from the group's first entry.
                    var channel = this.driverconfig.Channels.ChannelSet.First(s => s.ChannelId == analysisinfos[i].ChannelId);
                    // delaytime keeps this value for the rest of the group, since later entries in
                    // it skip this block.
                    delaytime = channel.DripDelay > 0 ? channel.DripDelay : driverconfig.Channels.DripDelay;
                    cmdlist.Add(CmdDefine.CanisterToPosition(analysisinfos[i].PosId));

                    if (driverconfig.Canisters.CheckCanisterPostion == 1)
                    {
                        cmdlist.Add(CmdDefine.CheckSensor(5));
                    }
                }
                cmdlist.Add(CmdDefine.StepMotorAscend(analysisinfos[i].UpSpeed,
                                                  analysisinfos[i].DispenserSteps + analysisinfos[i].ExtraSteps + analysisinfos[i].HomeSteps));
                cmdlist.Add(CmdDefine.Delay(delaytime));
                cmdlist.Add(CmdDefine.StepMotorDescend(analysisinfos[i].DownSpeed, analysisinfos[i].ExtraSteps));
                cmdlist.Add(CmdDefine.OpenValve);
                cmdlist.Add(CmdDefine.StepMotorDescend(analysisinfos[i].DownSpeed, analysisinfos[i].DispenserSteps));
                cmdlist.Add(CmdDefine.Delay(delaytime));
                cmdlist.Add(CmdDefine.CloseValve);
                // The last entry, or a change of canister in the next entry, closes the group.
                if (i == analysisinfos.Count - 1 || analysisinfos[i].CanisterId != analysisinfos[i + 1].CanisterId)
                {
                    cmdlist.Add(CmdDefine.InitializeStepMotor);
                }
            }

            // Both EmptyPosition and DispenseEmptyPos must be 1; PurgeCmds checks only
            // EmptyPosition.
            if (driverconfig.Canisters.EmptyPosition == 1 && driverconfig.Canisters.DispenseEmptyPos == 1)
            {
                cmdlist.Add(CmdDefine.CanisterToEmptyPosition);
            }
            return cmdlist;
        }
        #endregion

        #region Purge
        /// <summary>
        /// Each entry gets its own move, optional sensor check and motor reset, even when
        /// neighbours share a canister. Unlike dispensing, no delay is inserted before or after the
        /// valve opens.
        /// </summary>
        public List<string> PurgeCmds(MaintenanceJob job, List<PurgeAnalysisInfo> analysisinfos)
        {
            List<string> cmdlist = new List<string>();
            if (this.driverconfig.CheckCanPostion == 1)
            {
                cmdlist.Add(CmdDefine.CheckSensor(3));
            }
            foreach (var purgeinfo in analysisinfos)
            {
                cmdlist.Add(CmdDefine.CanisterToPosition(purgeinfo.PosId));
                if (driverconfig.Canisters.CheckCanisterPostion == 1)
                {
                    cmdlist.Add(CmdDefine.CheckSensor(5));
                }
                cmdlist.Add(CmdDefine.StepMotorAscend(purgeinfo.UpSpeed,
                                                      purgeinfo.PurgeStep + purgeinfo.ExtraSteps + purgeinfo.HomeSteps));
                cmdlist.Add(CmdDefine.StepMotorDescend(purgeinfo.DownSpeed, purgeinfo.ExtraSteps));
                cmdlist.Add(CmdDefine.OpenValve);
                cmdlist.Add(CmdDefine.StepMotorDescend(purgeinfo.DownSpeed, purgeinfo.PurgeStep));
                cmdlist.Add(CmdDefine.CloseValve);
                cmdlist.Add(CmdDefine.InitializeStepMotor);
            }
            if (driverconfig.Canisters.EmptyPosition == 1)
            {
                cmdlist.Add(CmdDefine.CanisterToEmptyPosition);
            }
            return cmdlist;
        }
        #endregion
    }
}
