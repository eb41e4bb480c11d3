/*
 * Turns dispenser jobs into ordered lists of command strings for a double-car dispenser, building
 * each string through CmdDefine and choosing branches from the DispenserConfig given to the
 * constructor. Each public method covers one kind of job: online check, start and shutdown,
 * maintenance moves, parameter read and write, calibration, verification, dispense and purge. The
 * methods only build strings; nothing here sends them or reads replies, so the order of entries in
 * each list is the result. Several rules recur. PosCount below 100 selects the short position
 * form. Nozzle open and close steps fall back from a canister value to a global default when the
 * canister value is zero or less. The shield flag and the optional extra-parameter command follow
 * one rule across calibration, verification, dispense and purge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;

namespace SollaTra.ColorExpert.Driver.DispenserCommand
{
    /// <summary>
    /// Holds no state besides driverconfig; each method reads it when called and returns a newly
    /// built list or string.
    /// </summary>
    class DoubleCarCommand : IDispenserCommand
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards; every branch in the class depends
        /// on its values.
        /// </summary>
        private DispenserConfig driverconfig;

        public DoubleCarCommand(DispenserConfig config)
        {
            this.driverconfig = config;
        }
        /// <summary>
        /// The handshake, abort and continue strings come straight from CmdDefine and do not depend
        /// on configuration.
        /// </summary>
        public string HandSyn() { return CmdDefine.HandSYN; }

        public string HandBye() { return CmdDefine.HandBYE; }

        public string Abort() { return CmdDefine.AbortCmd; }

        public string Continue() { return CmdDefine.ContinueCmd; }



        /// <summary>
        /// Builds the single command that continues a repair of one canister. The chosen pump model
        /// picks which channel row of the canister is used, and that row supplies the position,
        /// steps and speeds. For example, a small-nozzle repair always uses the syringe row, so the
        /// empty position and the small-nozzle open and close steps apply.
        /// </summary>
        public string ContinueRepair(int canisterid, double repairamount, bool smallnozzlerepair)
        {
            // A small-nozzle repair forces the syringe. Otherwise an AP channel in semiautomatic
            // mode 3 with PreRepairType 2 or more forces the pump. Only in the remaining cases
            // does Canisters.GetPumpModel choose from the canister id and amount.
            int pumpmodel = smallnozzlerepair ? (int)enuPumpModel.Syringe : 
                (driverconfig.Channels.IsAPChannel == 1 
                && driverconfig.Semiautomatic == 3 
                && driverconfig.PreRepairType>=2) ? (int)enuPumpModel.Pump : driverconfig.Canisters.GetPumpModel(canisterid,repairamount);
            // First throws InvalidOperationException when no canister matches, or no channel
            // matches both this canister id and the chosen pump model, so the configuration must
            // hold a channel row for that pump.
            CanisterConfig can = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == canisterid);
            ChannelConfig channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == canisterid && s.PumpModel == pumpmodel);

            // The amount becomes motor steps through the channel calibration, and the steps then
            // select the speed pair; Key and Value are passed as the two speeds in that order.
            int step = channel.GetStepsByCalibration(repairamount);
            var speedset = channel.GetSpeedsByStep(step);

            // Only the syringe path passes the configured empty position; the pump path sends 0.
            int emptyposition = pumpmodel==(int)enuPumpModel.Syringe ? driverconfig.Canisters.EmptyPosition : 0;
            // Shield is 0 when OpenBS is not 1. Otherwise it is 1 for a canister with ShieldBS 0
            // whose amount is at or below OpenBSCritialValue, and 2 in every other case. Example:
            // with critical value 5, amount 3 gives 1 and amount 6 gives 2. Unlike the dispensing
            // methods, no syringe check is made here.
            int shield = driverconfig.OpenBS == 1 ? (can.ShieldBS == 0 && repairamount <= driverconfig.OpenBSCritialValue ? 1 : 2) : 0;
            // A per-canister open or close step wins when above zero; zero or negative falls back
            // to the Canisters-wide default for the chosen nozzle size.
            int opensteps = pumpmodel == (int)enuPumpModel.Syringe ? (can.OpenSmallNozzleStep >0? can.OpenSmallNozzleStep: driverconfig.Canisters.OpenSmallNozzleStep) : (can.OpenBigNozzleStep > 0 ? can.OpenBigNozzleStep : driverconfig.Canisters.OpenBigNozzleStep);
            int closesteps = pumpmodel == (int)enuPumpModel.Syringe ? (can.CloseSmallNozzleStep > 0 ? can.CloseSmallNozzleStep : driverconfig.Canisters.CloseSmallNozzleStep) : (can.CloseBigNozzleStep > 0 ? can.CloseBigNozzleStep : driverconfig.Canisters.CloseBigNozzleStep);

            // The syringe flag is 1 for syringe and 0 for pump; PosCount below 100 selects the
            // short position form, the same test the other methods store in islen3.
            return CmdDefine.RepairContinue(channel.Pos, pumpmodel == (int)enuPumpModel.Syringe ? 1 : 0, speedset.Key, speedset.Value, step, emptyposition, shield,opensteps,closesteps,driverconfig.PosCount<100 , true);
        }

        /// <summary>
        /// Returns two strings, abort first and the online query second.
        /// </summary>
        public List<string> CheckOnline()
        {
            return new List<string> { CmdDefine.AbortCmd, CmdDefine.HandIfOnline };
        }

        /// <summary>
        /// Reads the version and machine number, then adds DownMachine and, when enabled, the
        /// backflow-interval startup write; StartShutdown repeats the last two steps without the
        /// reads.
        /// </summary>
        public List<string> InitDriver()
        {
            List<string> cmds = new List<string>();
            cmds.Add(CmdDefine.ReadVersionNumber);
            cmds.Add(CmdDefine.ReadMachineNumber);
            cmds.Add(CmdDefine.DownMachine);
            // Only BackflowTimer 1 adds the write of startup parameter "FF" with
            // GetBackflowInterval; any other value leaves it out.
            if (driverconfig.BackflowTimer == 1) {
                cmds.Add(CmdDefine.WriteStartupParameter("FF",driverconfig.GetBackflowInterval()));
            }
            return cmds;
        }

        /// <summary>
        /// Adds the same DownMachine and optional backflow-interval write as InitDriver, without
        /// the version and machine-number reads.
        /// </summary>
        public List<string> StartShutdown()
        {
            List<string> cmds = new List<string>();
            cmds.Add(CmdDefine.DownMachine);
            if (driverconfig.BackflowTimer == 1) {
                cmds.Add(CmdDefine.WriteStartupParameter("FF",driverconfig.GetBackflowInterval()));
            }
            return cmds;
        }

        /// <summary>
        /// Only the OpenHumidor job type opens the valve; every other job type produces CloseValve.
        /// </summary>
        public List<string> ControlHumidor(MaintenanceJob job)
        {
            return new List<string> { job.JobType == JobType.OpenHumidor ? CmdDefine.OpenValve : CmdDefine.CloseValve };
        }

        /// <summary>
        /// Sets the work mode and then moves the job's first canister to its target position. Only
        /// CanisterIds[0] is used: an empty array throws IndexOutOfRangeException, and any extra
        /// ids are ignored.
        /// </summary>
        public List<string> MoveToPosition(MaintenanceJob job)
        {
            List<string> cmds = new List<string>();

            // The channel is matched by canister id alone, so when a canister has several channel
            // rows the first one in ChannelSet decides the position.
            var ccfg = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterIds[0]);
            int targetpos = ccfg.Pos;
            // In semiautomatic mode 3 the position is shifted by the fill offset, or by the clean
            // offset when OffsetFlag is 1, and then wrapped around the count of slots.
            if (driverconfig.Semiautomatic == 3)
            {
                // The slot count is PosCount, plus one when PunchInstalled is 1 or 3.
                int offset = driverconfig.PosCount + (driverconfig.PunchInstalled == 1 || driverconfig.PunchInstalled == 3 ? 1 : 0);
                int position = ccfg.Pos + (job.OffsetFlag != 1 ? driverconfig.Canisters.FillOffset : driverconfig.Canisters.CleanOffset);
                // Wrap example: PosCount 24 with PunchInstalled 1 gives 25 slots; Pos 20 plus
                // FillOffset 8 gives 28, and 28 % 25 = 3. A result of exactly 25 is kept as 25
                // instead of becoming 0. Values below the slot count pass through unchanged.
                targetpos = position != offset ? position % offset : offset;
            }
            // The work mode is 14, or 18 when the can is outside on a Semiautomatic 0 machine
            // without multiple outjection.
            int m = 14;
            m += job.CanOutside && driverconfig.Semiautomatic == 0 && driverconfig.Canisters.MultipleOutjection == 0 ? 4 : 0;

            cmds.Add(CmdDefine.WorksModel(m));

            // The not-put-back command uses the same mode conditions as the +4 above and is placed
            // between the work mode and the move.
            if (job.CanNotBack && driverconfig.Semiautomatic == 0 && driverconfig.Canisters.MultipleOutjection == 0)
            {
                cmds.Add(CmdDefine.NotPutBack);
            }

            cmds.Add(CmdDefine.CanisterToPosition(targetpos,driverconfig.PosCount < 100));
            return cmds;
        }

        /// <summary>
        /// A semiautomatic mode 1 machine whose job lists no canisters gets one backflow-all
        /// command. In every other case each listed canister is moved to and recirculated in turn.
        /// An empty list in any other mode therefore yields no commands.
        /// </summary>
        public List<string> Recirculation(MaintenanceJob job)
        {
            List<string> cmds = new List<string>();
            if (driverconfig.Semiautomatic == 1 && job.CanisterIds.Length == 0)
            {
                cmds.Add(CmdDefine.BackflowAllCommand(driverconfig.Channels.RecirculationTimes));
            }
            else
            {
                // Computed once before the loop. Each canister yields a move followed by a
                // recirculation with the shared RecirculationTimes count.
                bool islen3 = driverconfig.PosCount < 100;
                foreach (int cid in job.CanisterIds)
                {
                    ChannelConfig ccfg = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == cid);
                    cmds.Add(CmdDefine.CanisterToPosition(ccfg.Pos,islen3));
                    cmds.Add(CmdDefine.RecirculationCommand(driverconfig.Channels.RecirculationTimes));
                }
            }
            return cmds;
        }

        /// <summary>
        /// Sensor shielding with argument 3 is added first unless CheckCanPostion is 1. Then each
        /// canister is moved and exhausted: the configured air speed fills both speed arguments,
        /// and the job supplies the repeat count.
        /// </summary>
        public List<string> ExhaustingAir(MaintenanceJob job)
        {
            List<string> cmds = new List<string>();
            bool islen3= driverconfig.PosCount < 100;
            if (driverconfig.CheckCanPostion != 1) {
                cmds.Add(CmdDefine.ShieldSensor(3));
            }
            foreach (int cid in job.CanisterIds)
            {
                ChannelConfig ccfg = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == cid);
                cmds.Add(CmdDefine.CanisterToPosition(ccfg.Pos,islen3));
                cmds.Add(CmdDefine.ExhaustingAirCommand(driverconfig.Channels.ExhaustingAirSpeed, driverconfig.Channels.ExhaustingAirSpeed, job.ExhaustAirTimes));
            }
            return cmds;
        }

        /// <summary>
        /// Works like ExhaustingAir, but without the sensor-shield step and with a fixed
        /// inner-exhaust command for each canister.
        /// </summary>
        public List<string> InnerExhaustingAir(MaintenanceJob job)
        {
            List<string> cmds = new List<string>();
            bool islen3 = driverconfig.PosCount < 100;
            foreach (int cid in job.CanisterIds)
            {
                ChannelConfig ccfg = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == cid);
                cmds.Add(CmdDefine.CanisterToPosition(ccfg.Pos,islen3));
                cmds.Add(CmdDefine.InnerExhaustingAir);
            }
            return cmds;
        }

        /// <summary>
        /// A start uses the job's AgitationTime when it is above zero, and AgitationDuration from
        /// the config otherwise: 0 in the job and 30 in the config starts with 30. Any job type
        /// other than StartAgitate stops agitation with -1.
        /// </summary>
        public List<string> Agitation(MaintenanceJob job)
        {
            List<string> cmds = new List<string>();
            if (job.JobType == JobType.StartAgitate)
            {
                int interval = job.AgitationTime > 0 ? job.AgitationTime : driverconfig.AgitationDuration;
                cmds.Add(CmdDefine.AgitationStart(interval));
            }
            else
            {
                cmds.Add(CmdDefine.AgitationStop(-1));
            }
            return cmds;
        }

        /// <summary>
        /// The start duration is job.AgitationTime with no fallback, so 0 is passed through as it
        /// is; any job type other than StartExhaustWind stops.
        /// </summary>
        public List<string> ExhaustWind(MaintenanceJob job)
        {
            List<string> cmds = new List<string>();
            if (job.JobType == JobType.StartExhaustWind)
            {
                cmds.Add(CmdDefine.ExhaustWindStart(job.AgitationTime));
            }
            else
            {
                cmds.Add(CmdDefine.ExhaustWindStop());
            }
            return cmds;
        }

        /// <summary>
        /// Queues read requests for the parameter codes that WriteDispenserParam writes, under the
        /// same mode conditions, and ends with the sequence read when the mode allows it.
        /// </summary>
        public List<string> ReadDispenserParam(DriverParamJob job)
        {
            List<string> cmds = new List<string>();

            // Replaces any params object already on the job before the reads are queued.
            job.SequenceParams = new SequenceDriverParams();

            // These codes are read on every machine, whatever the mode.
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
            cmds.Add(CmdDefine.ReadDispenserParameter("20"));
            // Mode 0 reads the extra codes only with multiple outjection; mode 3 reads its own set
            // plus 3E; other modes add nothing here.
            switch (driverconfig.Semiautomatic)
            {
                case 0:
                    if (driverconfig.Canisters.MultipleOutjection == 1)
                    {
                        cmds.Add(CmdDefine.ReadDispenserParameter("29"));
                        cmds.Add(CmdDefine.ReadDispenserParameter("2A"));
                        cmds.Add(CmdDefine.ReadDispenserParameter("2B"));
                        cmds.Add(CmdDefine.ReadDispenserParameter("2C"));

                        cmds.Add(CmdDefine.ReadDispenserParameter("36"));
                        cmds.Add(CmdDefine.ReadDispenserParameter("37"));
                        cmds.Add(CmdDefine.ReadDispenserParameter("38"));
                    }
                    break;
                case 3:
                    cmds.Add(CmdDefine.ReadDispenserParameter("24"));
                    cmds.Add(CmdDefine.ReadDispenserParameter("25"));
                    cmds.Add(CmdDefine.ReadDispenserParameter("26"));
                    cmds.Add(CmdDefine.ReadDispenserParameter("27"));
                    cmds.Add(CmdDefine.ReadDispenserParameter("28"));

                    cmds.Add(CmdDefine.ReadDispenserParameter("36"));
                    cmds.Add(CmdDefine.ReadDispenserParameter("37"));
                    cmds.Add(CmdDefine.ReadDispenserParameter("38"));

                    cmds.Add(CmdDefine.ReadDispenserParameter("3E"));
                    break;
            }

            // True for every mode except 1, and for mode 0 only with multiple outjection. The same
            // test gates the position-block writes, the type-info write and the sequence read.
            if (driverconfig.Semiautomatic != 1 && (driverconfig.Semiautomatic != 0 || driverconfig.Canisters.MultipleOutjection == 1))
            {
                // One block code per 16 positions, starting at 2D: PosCount 40 reads 2D, 2E and
                // 2F. The chain stops at 34, so at most eight blocks are read.
                cmds.Add(CmdDefine.ReadDispenserParameter("2D"));
                if (driverconfig.PosCount > 16) cmds.Add(CmdDefine.ReadDispenserParameter("2E"));
                if (driverconfig.PosCount > 32) cmds.Add(CmdDefine.ReadDispenserParameter("2F"));
                if (driverconfig.PosCount > 48) cmds.Add(CmdDefine.ReadDispenserParameter("30"));
                if (driverconfig.PosCount > 64) cmds.Add(CmdDefine.ReadDispenserParameter("31"));
                if (driverconfig.PosCount > 80) cmds.Add(CmdDefine.ReadDispenserParameter("32"));
                if (driverconfig.PosCount > 96) cmds.Add(CmdDefine.ReadDispenserParameter("33"));
                if (driverconfig.PosCount > 112) cmds.Add(CmdDefine.ReadDispenserParameter("34"));
            }

            // Read for every mode.
            cmds.Add(CmdDefine.ReadDispenserParameter("35"));
            cmds.Add(CmdDefine.ReadDispenserParameter("39"));
            cmds.Add(CmdDefine.ReadDispenserParameter("3A"));
            cmds.Add(CmdDefine.ReadDispenserParameter("3B"));
            cmds.Add(CmdDefine.ReadDispenserParameter("3C"));

            // 3D is read only in mode 0 without multiple outjection, which within mode 0 is
            // exactly the case that skips the extra codes above.
            if (driverconfig.Semiautomatic == 0 && driverconfig.Canisters.MultipleOutjection == 0)
            {
                cmds.Add(CmdDefine.ReadDispenserParameter("3D"));
            }

            // The sequence read is queued last, after all single parameters.
            if (driverconfig.Semiautomatic != 1 && (driverconfig.Semiautomatic != 0 || driverconfig.Canisters.MultipleOutjection == 1))
            {
                cmds.Add(CmdDefine.ReadSequenceParameter);
            }
            return cmds;
        }

        /// <summary>
        /// Writes only the fields of job.SequenceParams that are zero or more, so a negative value
        /// means no write for that code. The codes and mode conditions mirror ReadDispenserParam.
        /// </summary>
        public List<string> WriteDispenserParam(DriverParamJob job)
        {
            List<string> cmds = new List<string>();

            // Example: ValveOpenSpeed -1 produces no 01 write, while 0 produces a write of 0.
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
                cmds.Add(CmdDefine.WriteDispenserParameter("04", job.SequenceParams.GrailHighSpeed ));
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

            if (job.SequenceParams.CleanIntervalTime >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("20", job.SequenceParams.CleanIntervalTime));
            }

            // Mode 0 with multiple outjection writes the temperature, exhaust and display fields.
            // Mode 3 writes its own fields plus MaximumPriority. Other modes skip this block.
            switch (driverconfig.Semiautomatic)
            {
                case 0:
                    if (driverconfig.Canisters.MultipleOutjection == 1)
                    {
                        if (job.SequenceParams.ThermometryEnable >= 0)
                        {
                            cmds.Add(CmdDefine.WriteDispenserParameter("29", job.SequenceParams.ThermometryEnable));
                        }

                        if (job.SequenceParams.MinTemperature >= 0)
                        {
                            cmds.Add(CmdDefine.WriteDispenserParameter("2A", job.SequenceParams.MinTemperature));
                        }

                        if (job.SequenceParams.AlarmTemperature >= 0)
                        {
                            cmds.Add(CmdDefine.WriteDispenserParameter("2B", job.SequenceParams.AlarmTemperature));
                        }

                        if (job.SequenceParams.MaxTemperature >= 0)
                        {
                            cmds.Add(CmdDefine.WriteDispenserParameter("2C", job.SequenceParams.MaxTemperature));
                        }

                        if (job.SequenceParams.ExhaustAirTime >= 0)
                        {
                            cmds.Add(CmdDefine.WriteDispenserParameter("36", job.SequenceParams.ExhaustAirTime));
                        }

                        if (job.SequenceParams.ExhaustAirInterval >= 0)
                        {
                            cmds.Add(CmdDefine.WriteDispenserParameter("37", job.SequenceParams.ExhaustAirInterval));
                        }

                        if (job.SequenceParams.DisplayScreenEnable >= 0)
                        {
                            cmds.Add(CmdDefine.WriteDispenserParameter("38", job.SequenceParams.DisplayScreenEnable));
                        }
                    }
                    break;
                case 3:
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

                    if (job.SequenceParams.GrailReversal >= 0)
                    {
                        cmds.Add(CmdDefine.WriteDispenserParameter("27", job.SequenceParams.GrailReversal));
                    }

                    if (job.SequenceParams.PosCount >= 0)
                    {
                        cmds.Add(CmdDefine.WriteDispenserParameter("28", job.SequenceParams.PosCount));
                    }

                    if (job.SequenceParams.ExhaustAirTime >= 0)
                    {
                        cmds.Add(CmdDefine.WriteDispenserParameter("36", job.SequenceParams.ExhaustAirTime));
                    }

                    if (job.SequenceParams.ExhaustAirInterval >= 0)
                    {
                        cmds.Add(CmdDefine.WriteDispenserParameter("37", job.SequenceParams.ExhaustAirInterval));
                    }

                    if (job.SequenceParams.DisplayScreenEnable >= 0)
                    {
                        cmds.Add(CmdDefine.WriteDispenserParameter("38", job.SequenceParams.DisplayScreenEnable));
                    }

                    if (job.SequenceParams.MaximumPriority >= 0)
                    {
                        cmds.Add(CmdDefine.WriteDispenserParameter("3E", job.SequenceParams.MaximumPriority));
                    }
                    break;
            }

            // Uses the same mode test as the block reads; the string is skipped when it is null or
            // equal to "-3".
            if (driverconfig.Semiautomatic != 1 && (driverconfig.Semiautomatic != 0 || driverconfig.Canisters.MultipleOutjection == 1))
            {
                if (job.SequenceParams.PosEnableInfos != null && job.SequenceParams.PosEnableInfos != "-3")
                {
                    // The block count is PosCount divided by 16, rounded up: PosCount 40 gives 2 +
                    // 1 = 3, the same three blocks the read side requests. Each pair's Key is
                    // passed as the code and its Value as the data.
                    foreach (var pair in CmdDefine.SplitHexString(job.SequenceParams.PosEnableInfos, driverconfig.PosCount / 16 + (driverconfig.PosCount % 16 > 0 ? 1 : 0)))
                    {
                        cmds.Add(CmdDefine.WriteDispenserParameter(pair.Key, pair.Value));
                    }
                }
            }

            // These fields are written in every mode, each only when zero or more.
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

            if (job.SequenceParams.BackFlowSteps >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("3C", job.SequenceParams.BackFlowSteps));
            }

            // The swing-group write uses the same mode condition as the 3D read.
            if (driverconfig.Semiautomatic == 0 && driverconfig.Canisters.MultipleOutjection == 0 && job.SequenceParams.SwingGroupTimes >= 0)
            {
                cmds.Add(CmdDefine.WriteDispenserParameter("3D", job.SequenceParams.SwingGroupTimes));
            }

            if (driverconfig.Semiautomatic != 1 && (driverconfig.Semiautomatic != 0 || driverconfig.Canisters.MultipleOutjection == 1))
            {
                // Uses the same skip rules as PosEnableInfos; the whole string is passed, with its
                // length as the first argument.
                if (job.SequenceParams.PosTypeInfos != null && job.SequenceParams.PosTypeInfos != "-3")
                {
                    cmds.Add(CmdDefine.WriteDispenserParameter(job.SequenceParams.PosTypeInfos.Length, job.SequenceParams.PosTypeInfos));
                }
            }
            return cmds;
        }



        /// <summary>
        /// Joins the position ids as fixed-width numbers: two digits when PosCount is below 100,
        /// three otherwise. Ids 3 and 12 give "0312" or "003012". The count argument is the number
        /// of ids, not the string length.
        /// </summary>
        public List<string> PrepareCmds(DispensePrepareJob job)
        {
            List<string> cmds = new List<string>();
            bool islen3 = driverconfig.PosCount < 100;
            string posset = string.Join("",job.PosIdSet.Select(s => s.ToString(islen3 ? "D2" : "D3")));
            cmds.Add(CmdDefine.DispensePrepareCmd(job.PosIdSet.Count, posset));
            return cmds;
        }

        /// <summary>
        /// Builds one calibration dispense for the channel named in checkdata, in this order: mode
        /// 1, move, dispense, then the optional extra parameters, delay and task-order marker.
        /// grailround fills the argument slot where DispenseCmds passes the empty position.
        /// </summary>
        public List<string> CalibrationCmds(CalibratorJob job, CheckData checkdata)
        {
            List<string> cmds = new List<string>();

            ChannelConfig channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == checkdata.ChannelId);
            CanisterConfig can = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);

            // Rotation is requested only for a round job while CalibratorConfig has
            // ControlGrailRound at 0.
            int grailround = job.IsRound && CalibratorConfig.Instance.ControlGrailRound == 0 ? 1 : 0;
            // Shield is 0 when OpenBS is not 1. Otherwise it is 1 only for a syringe channel on a
            // canister with ShieldBS 0 whose amount is at or below OpenBSCritialValue, and 2 in
            // all other cases.
            int shield = driverconfig.OpenBS == 1 ? (channel.PumpModel == (int)enuPumpModel.Syringe && can.ShieldBS == 0 && checkdata.Amount <= driverconfig.OpenBSCritialValue ? 1 : 2) : 0;
            // Nozzle-home steps, open and close steps, and vacuum each fall back to the global
            // default when the canister or channel value is zero or less. A syringe channel always
            // gets vacuum 0.
            int resetsteps = can.NozzleHomeStep > 0 ? can.NozzleHomeStep : driverconfig.Canisters.NozzleHomeStep;
            int opensteps = 0;
            int closesteps =0;
            int vacuum = 0;
            if (channel.PumpModel == (int)enuPumpModel.Syringe)
            { 
                opensteps = can.OpenSmallNozzleStep > 0 ? can.OpenSmallNozzleStep : driverconfig.Canisters.OpenSmallNozzleStep;
                closesteps = can.CloseSmallNozzleStep > 0 ? can.CloseSmallNozzleStep : driverconfig.Canisters.CloseSmallNozzleStep;
                vacuum = 0;
            }
            else 
            {
                opensteps = can.OpenBigNozzleStep > 0 ? can.OpenBigNozzleStep : driverconfig.Canisters.OpenBigNozzleStep;
                closesteps = can.CloseBigNozzleStep > 0 ? can.CloseBigNozzleStep : driverconfig.Canisters.CloseBigNozzleStep;
                vacuum = channel.VacuumMinStep > 0 ? channel.VacuumMinStep : driverconfig.Channels.VacuumMinStep;
            }

            cmds.Add(CmdDefine.WorksModel(1));
            cmds.Add(CmdDefine.CanisterToPosition(channel.Pos, channel.PumpModel == (int)enuPumpModel.Syringe ? 1 : 0, driverconfig.PosCount < 100));
            cmds.Add(CmdDefine.DispenseCommand(checkdata.UpSpeed, checkdata.DownSpeed, checkdata.Step, grailround, shield, opensteps, closesteps, true));

            // The extra-parameter command is added only when at least one of the four values is
            // above zero; when all are zero it is left out.
            if (channel.DripDelay > 0 || channel.MotorDelay > 0 || vacuum> 0 || resetsteps> 0)
            {
                cmds.Add(CmdDefine.DEParameters(channel.DripDelay, channel.MotorDelay, vacuum,resetsteps));
            }

            // Density jobs add a delay of AfterOuputDelay after the dispense.
            if (job.IsDensity)
            {
                cmds.Add(CmdDefine.Delay(driverconfig.AfterOuputDelay));
            }

            // The marker is 3 for a job that is both first and last, 2 for first only and 1 for
            // last only; middle jobs get none. It is sent only in mode 0 without multiple
            // outjection, or in mode 1 with SinglePosFlag 1.
            if (job.IsFirstJob || job.IsLastJob)
            {
                if ((driverconfig.Canisters.MultipleOutjection == 0 && driverconfig.Semiautomatic == 0) || (driverconfig.SinglePosFlag == 1 && driverconfig.Semiautomatic == 1))
                {
                    cmds.Add(CmdDefine.TaskOrder(job.IsFirstJob && job.IsLastJob ? 3 : (job.IsFirstJob && !job.IsLastJob ? 2 : 1)));
                }
            }
            return cmds;
        }

        /// <summary>
        /// Builds one dispense per analysis entry for verification, all under a single mode-1
        /// command. The channel, canister, nozzle steps and vacuum come from the first entry's
        /// channel and apply to every entry. Position, pump flag, speeds, steps and shield come
        /// from each entry. An empty list throws on index 0.
        /// </summary>
        public List<string> VerificationCmds(CalibratorJob job, List<DispenseAnalysisInfo> analysisinfos)
        {
            List<string> cmds = new List<string>();

            ChannelConfig channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == analysisinfos[0].ChannelId);
            CanisterConfig can = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);

            bool islen3 = driverconfig.PosCount < 100;
            int grailround = job.IsRound && CalibratorConfig.Instance.ControlGrailRound == 0 ? 1 : 0;

            int resetsteps = can.NozzleHomeStep > 0 ? can.NozzleHomeStep : driverconfig.Canisters.NozzleHomeStep;
            int opensteps = 0;
            int closesteps = 0;
            int vacuum = 0;
            if (channel.PumpModel == (int)enuPumpModel.Syringe)
            {
                opensteps = can.OpenSmallNozzleStep > 0 ? can.OpenSmallNozzleStep : driverconfig.Canisters.OpenSmallNozzleStep;
                closesteps = can.CloseSmallNozzleStep > 0 ? can.CloseSmallNozzleStep : driverconfig.Canisters.CloseSmallNozzleStep;
                vacuum = 0;
            }
            else
            {
                opensteps = can.OpenBigNozzleStep > 0 ? can.OpenBigNozzleStep : driverconfig.Canisters.OpenBigNozzleStep;
                closesteps = can.CloseBigNozzleStep > 0 ? can.CloseBigNozzleStep : driverconfig.Canisters.CloseBigNozzleStep;
                vacuum = channel.VacuumMinStep > 0 ? channel.VacuumMinStep : driverconfig.Channels.VacuumMinStep;
            }

            // 主机工作模式
            cmds.Add(CmdDefine.WorksModel(1));

            // Each entry adds a move, a dispense and, when any extra value is above zero, the
            // parameter command, in that order.
            foreach (DispenseAnalysisInfo dai in analysisinfos)
            {
                // Shield uses the entry's pump model and CurrentAmount, together with the first
                // channel's canister ShieldBS.
                int shield = driverconfig.OpenBS == 1 ? (dai.PumpModel == (int)enuPumpModel.Syringe && can.ShieldBS == 0 && dai.CurrentAmount <= driverconfig.OpenBSCritialValue ? 1 : 2) : 0;

                cmds.Add(CmdDefine.CanisterToPosition(dai.PosId, dai.PumpModel == (int)enuPumpModel.Syringe ? 1 : 0, islen3));
                cmds.Add(CmdDefine.DispenseCommand(dai.UpSpeed, dai.DownSpeed, dai.DispenserSteps,grailround, shield, opensteps, closesteps, true));

                if (channel.DripDelay > 0 || channel.MotorDelay > 0 || vacuum > 0 || resetsteps > 0)
                {
                    cmds.Add(CmdDefine.DEParameters(channel.DripDelay, channel.MotorDelay, vacuum, resetsteps));
                }
            }

            // Applies the same task-order rule as CalibrationCmds, sent once after all entries.
            if (job.IsFirstJob || job.IsLastJob)
            {
                if ((driverconfig.Canisters.MultipleOutjection == 0 && driverconfig.Semiautomatic == 0) || (driverconfig.SinglePosFlag == 1 && driverconfig.Semiautomatic == 1))
                {
                    cmds.Add(CmdDefine.TaskOrder(job.IsFirstJob && job.IsLastJob ? 3 : (job.IsFirstJob && !job.IsLastJob ? 2 : 1)));
                }
            }
            return cmds;
        }

        /// <summary>
        /// Builds the dispense sequence in mode 0: optional sensor shield and weighing pause first.
        /// Each entry then gets an optional cup number, a move, an optional recirculation, the
        /// dispense and the extra parameters. Mode-1-only light-up and task-order commands come
        /// last.
        /// </summary>
        public List<string> DispenseCmds(DispenseJob job, List<DispenseAnalysisInfo> analysisinfos)
        {
            List<string> cmds = new List<string>();

            bool islen3 = driverconfig.PosCount < 100;
            // 主机工作模式
            cmds.Add(CmdDefine.WorksModel(0));

            // Sensor shielding is added unless CheckCanPostion is exactly 1.
            if (driverconfig.CheckCanPostion != 1)
            {
                cmds.Add(CmdDefine.ShieldSensor(3));
            }
            // 称容器重量，暂停指令
            if (driverconfig.WeighingEnable == 1 && !Configuration.IsServiceTmpConfig)
            {
                // The pause is left out only when ExtendedAttributes holds ShieldWeight with the
                // value "1"; a null dictionary or a missing key still adds it.
                if (job.ExtendedAttributes == null || !job.ExtendedAttributes.ContainsKey("ShieldWeight") || job.ExtendedAttributes["ShieldWeight"] != "1")
                {
                    cmds.Add(CmdDefine.SuspendCmd);
                }
            }

            for (int i = 0; i < analysisinfos.Count; i++)
            {
                DispenseAnalysisInfo dai = analysisinfos[i];

                // Ingredients are looked up by component code in SubJobs[0] only; First throws if
                // an entry's code is not there.
                ColorIngredient ci = job.SubJobs[0].ColorIngredients.First(s => s.ComponentCode == dai.ComponentCode);
                ChannelConfig channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == dai.ChannelId);
                CanisterConfig can = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);

                // The empty position is passed only for ingredients with PreRepairStatus 0; any
                // other status sends 0.
                int emptyposition = ci.PreRepairStatus == 0 ? driverconfig.Canisters.EmptyPosition : 0;
                // Shield follows the entry's pump model and CurrentAmount, while the nozzle steps
                // and vacuum below follow the channel's configured pump model.
                int shield = driverconfig.OpenBS == 1 ? (dai.PumpModel == (int)enuPumpModel.Syringe && can.ShieldBS == 0 && dai.CurrentAmount <= driverconfig.OpenBSCritialValue ? 1 : 2) : 0;

                int resetsteps = can.NozzleHomeStep > 0 ? can.NozzleHomeStep : driverconfig.Canisters.NozzleHomeStep;
                int opensteps = 0;
                int closesteps = 0;
                int vacuum = 0;
                if (channel.PumpModel == (int)enuPumpModel.Syringe)
                {
                    opensteps = can.OpenSmallNozzleStep > 0 ? can.OpenSmallNozzleStep : driverconfig.Canisters.OpenSmallNozzleStep;
                    closesteps = can.CloseSmallNozzleStep > 0 ? can.CloseSmallNozzleStep : driverconfig.Canisters.CloseSmallNozzleStep;
                    vacuum = 0;
                }
                else
                {
                    opensteps = can.OpenBigNozzleStep > 0 ? can.OpenBigNozzleStep : driverconfig.Canisters.OpenBigNozzleStep;
                    closesteps = can.CloseBigNozzleStep > 0 ? can.CloseBigNozzleStep : driverconfig.Canisters.CloseBigNozzleStep;
                    vacuum = channel.VacuumMinStep > 0 ? channel.VacuumMinStep : driverconfig.Channels.VacuumMinStep;
                }

                // In mode 2 a cup-number command starts each run of entries that share a TaskId.
                // TaskIds 5, 5, 7 emit cup 5 before the first entry and cup 7 before the third.
                // Entries that are not grouped by TaskId give a task several cup commands.
                if (driverconfig.Semiautomatic == 2)
                {
                    if (i == 0 || dai.TaskId != analysisinfos[i - 1].TaskId)
                    {
                        cmds.Add(CmdDefine.DyedCupNumber(dai.TaskId));
                    }
                }

                cmds.Add(CmdDefine.CanisterToPosition(dai.PosId, dai.PumpModel == (int)enuPumpModel.Syringe ? 1 : 0, islen3));

                // A recirculation goes between the move and the dispense when the hours since the
                // channel's LastDispenseTime reach its purge interval. The global interval is used
                // when the channel's is zero or less. Example: global 8, channel 0, last dispense
                // 9 hours ago gives 9 >= 8, so a recirculation is added.
                if (driverconfig.BackFlowBeforeDispense == 1)
                {
                    double span = (DateTime.Now - channel.LastDispenseTime).TotalHours;
                    double hour = channel.PurgeInterval > 0 ? channel.PurgeInterval : driverconfig.Channels.PurgeInterval;
                    if (span >= hour)
                    {
                        cmds.Add(CmdDefine.RecirculationCommand(driverconfig.Channels.RecirculationTimes));
                    }
                }

                // The empty position fills the argument slot that calibration and verification use
                // for grailround.
                cmds.Add(CmdDefine.DispenseCommand(dai.UpSpeed, dai.DownSpeed, dai.DispenserSteps, emptyposition, shield, opensteps, closesteps,true));

                if (channel.DripDelay > 0 || channel.MotorDelay > 0 || vacuum > 0 || resetsteps > 0)
                {
                    cmds.Add(CmdDefine.DEParameters(channel.DripDelay, channel.MotorDelay, vacuum, resetsteps));
                }
            }

            // The mode-1 extras come after all dispenses and depend on flags of SubJobs[0].
            if (driverconfig.Semiautomatic == 1)
            {
                if (MixingCabinetsConfig.Instance.LightUpEnable == 1 && job.SubJobs[0].IsFirstSubJob)
                {

                    // Canister ids are taken from every sub-job, not just the first, and are
                    // always three digits, unlike PrepareCmds, which follows PosCount.
                    List<int> canids = job.SubJobs.SelectMany(s => s.ColorIngredients).Select(s => s.CanisterId).ToList();
                    cmds.Add(CmdDefine.DispensePrepareCmd(canids.Count, string.Join("", canids.Select(s => s.ToString("D3")))));
                }

                if (driverconfig.SinglePosFlag == 1)
                {
                    if (job.SubJobs[0].IsFirstSubJob || job.SubJobs[0].IsLastSubJob)
                    {
                        // Marker 3, 2 or 1, by the same first/last rule as CalibrationCmds.
                        cmds.Add(CmdDefine.TaskOrder(job.SubJobs[0].IsFirstSubJob && job.SubJobs[0].IsLastSubJob ? 3 : (job.SubJobs[0].IsFirstSubJob && !job.SubJobs[0].IsLastSubJob ? 2 : 1)));
                    }
                }
            }
            return cmds;
        }

        /// <summary>
        /// Builds purge dispenses in mode 2: an optional sensor shield first, then for each entry a
        /// move, a dispense of PurgeStep with the configured empty position, and the optional extra
        /// parameters.
        /// </summary>
        public List<string> PurgeCmds(MaintenanceJob job, List<PurgeAnalysisInfo> analysisinfos)
        {
            List<string> cmds = new List<string>();
            bool islen3 = driverconfig.PosCount < 100;
            // Unlike DispenseCmds, the empty position is sent for every entry, with no status
            // check.
            int emptyposition = driverconfig.Canisters.EmptyPosition;

            // 主机工作模式
            cmds.Add(CmdDefine.WorksModel(2));

            if (driverconfig.CheckCanPostion != 1)
            {
                cmds.Add(CmdDefine.ShieldSensor(3));
            }

            foreach (PurgeAnalysisInfo pai in analysisinfos)
            {
                ChannelConfig channel = driverconfig.Channels.ChannelSet.First(s => s.ChannelId == pai.ChannelId);
                CanisterConfig can = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == channel.CanisterId);

                // Shield is decided by the entry's pump model and PurgeAmount.
                int shield = driverconfig.OpenBS == 1 ? (pai.PumpModel == (int)enuPumpModel.Syringe && can.ShieldBS == 0 && pai.PurgeAmount <= driverconfig.OpenBSCritialValue ? 1 : 2) : 0;

                int resetsteps = can.NozzleHomeStep > 0 ? can.NozzleHomeStep : driverconfig.Canisters.NozzleHomeStep;
                int opensteps = 0;
                int closesteps = 0;
                int vacuum = 0;
                if (channel.PumpModel == (int)enuPumpModel.Syringe)
                {
                    opensteps = can.OpenSmallNozzleStep > 0 ? can.OpenSmallNozzleStep : driverconfig.Canisters.OpenSmallNozzleStep;
                    closesteps = can.CloseSmallNozzleStep > 0 ? can.CloseSmallNozzleStep : driverconfig.Canisters.CloseSmallNozzleStep;
                    vacuum = 0;
                }
                else
                {
                    opensteps = can.OpenBigNozzleStep > 0 ? can.OpenBigNozzleStep : driverconfig.Canisters.OpenBigNozzleStep;
                    closesteps = can.CloseBigNozzleStep > 0 ? can.CloseBigNozzleStep : driverconfig.Canisters.CloseBigNozzleStep;
                    vacuum = channel.VacuumMinStep > 0 ? channel.VacuumMinStep : driverconfig.Channels.VacuumMinStep;
                }

                cmds.Add(CmdDefine.CanisterToPosition(pai.PosId, pai.PumpModel == (int)enuPumpModel.Syringe ? 1 : 0, islen3));
                cmds.Add(CmdDefine.DispenseCommand(pai.UpSpeed, pai.DownSpeed, pai.PurgeStep, emptyposition, shield, opensteps, closesteps, true));

                if (channel.DripDelay > 0 || channel.MotorDelay > 0 || vacuum > 0 || resetsteps > 0)
                {
                    cmds.Add(CmdDefine.DEParameters(channel.DripDelay, channel.MotorDelay, vacuum, resetsteps));
                }
            }

            // A marker of 1 is added only for a mode-1 single-position double-car dispenser, with
            // no first/last check.
            if (driverconfig.SinglePosFlag == 1 && driverconfig.Semiautomatic == 1 && driverconfig.DispenserType == DispenserType.DoubleCarDispense)
            {
                cmds.Add(CmdDefine.TaskOrder(1));
            }
            return cmds;
        }
    }
}
