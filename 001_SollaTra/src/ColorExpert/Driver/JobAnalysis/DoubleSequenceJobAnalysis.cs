/*
 * Turns calibration, verification, dispense, purge and preparation jobs into per-stroke analysis
 * records for a dispenser, using settings from the DispenserConfig passed in at construction. Each
 * Analysis method rebuilds its own result list or record on the instance and returns true only
 * when it produced something. Any exception, including First finding no matching channel or pump
 * type, is logged and yields false or null. Pump model 1 amounts go out as one stroke; others are
 * split into strokes by one of three methods chosen by JobSplitMethod, all feeding
 * CreateDispenseAnalysis. CurrentPosId, starting at 1, steers ingredient ordering and the first
 * position chosen for a prepare job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;

namespace SollaTra.ColorExpert.Driver.JobAnalysis
{
    internal class DoubleSequenceJobAnalysis : IDispenserJobAnalysis
    {
        /// <summary>
        /// Dispenser settings used for every lookup; per-channel or per-canister values above zero
        /// override the global defaults read from here.
        /// </summary>
        private DispenserConfig driverconfig;
        public int CurrentPosId { get; set; }
        /// <summary>
        /// Set to 0 each time a dispense job is analysed; this class only writes it.
        /// </summary>
        public int CurrentIndex { get; set; }
        /// <summary>
        /// Result of AnalysisCalibratorJob, replaced on each call, so an exception after creation
        /// can leave a partly filled record here.
        /// </summary>
        public CheckData CalibratorAnalysisInfo { get; private set; }
        /// <summary>
        /// Ordered stroke list from the verify or dispense analysis; both methods replace it, so
        /// read it before the next call.
        /// </summary>
        public List<DispenseAnalysisInfo> DispenseAnalysisInfos { get; private set; }
        /// <summary>
        /// Purge records, replaced on each AnalysisPurgeJob call.
        /// </summary>
        public List<PurgeAnalysisInfo> PurgeAnalysisInfos { get; private set; }

        public DoubleSequenceJobAnalysis(DispenserConfig config)
        {
            this.driverconfig = config;
            this.CurrentPosId = 1;
        }
        /// <summary>
        /// Builds one calibration record: the pump model is picked from canister and amount, then
        /// the channel with that canister and model, and the pump type it names, supply the step
        /// and speed data.
        /// </summary>
        public bool AnalysisCalibratorJob(CalibratorJob job)
        {
            bool result = false;
            try
            {
                this.CalibratorAnalysisInfo = new CheckData();
                this.CalibratorAnalysisInfo.Amount = job.PreferredAmount;
                // The channel must match both canister and pump model; with no match First throws,
                // which ends in the catch and returns false.
                int pumpmodel = this.driverconfig.Canisters.GetPumpModel(job.CanisterId, this.CalibratorAnalysisInfo.Amount);
                var channel = this.driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterId && s.PumpModel == pumpmodel);
                this.CalibratorAnalysisInfo.ChannelId = channel.ChannelId;

                var pumptype = this.driverconfig.PumpTypes.PumpTypeSet.First(s => s.TypeCode == channel.PumpType);
                // A RequenstStep of zero or less means the steps are derived from the volume; a
                // positive value is used as given, with no rating padding.
                if (job.RequenstStep <= 0)
                {
                    double singleamount = pumptype.GetSingleStepVolume(pumpmodel);
                    // Steps are the amount divided by the volume of one step, rounded; for example
                    // 0.5 at 0.001 per step gives 500. Amounts up to the rating amount then get
                    // the rating step added, channel value first, global value as fallback.
                    this.CalibratorAnalysisInfo.Step = (int)Math.Round(this.CalibratorAnalysisInfo.Amount / singleamount, 0);
                    double ratingamount = channel.RatingAmount > 0 ? channel.RatingAmount : this.driverconfig.Channels.RatingAmount;
                    if (this.CalibratorAnalysisInfo.Amount <= ratingamount)
                    {
                        this.CalibratorAnalysisInfo.Step += channel.RatingStep > 0 ? channel.RatingStep : this.driverconfig.Channels.RatingStep;
                    }
                }
                else
                {
                    this.CalibratorAnalysisInfo.Step = job.RequenstStep;
                }

                // Amounts below DiffVolume use the fixed DiffSpeed both ways, whether or not the
                // job is a density job; at or above it, density jobs use AutoDensitySpeed and the
                // rest look up up and down speeds from the step count.
                if (this.CalibratorAnalysisInfo.Amount >= this.driverconfig.Channels.DiffVolume)
                {
                    if (!job.IsDensity)
                    {
                        var speeds = pumptype.GetSpeedsByStep(this.CalibratorAnalysisInfo.Step, channel.PumpModel);
                        this.CalibratorAnalysisInfo.UpSpeed = speeds.Key;
                        this.CalibratorAnalysisInfo.DownSpeed = speeds.Value;
                    }
                    else
                    {
                        this.CalibratorAnalysisInfo.UpSpeed = this.driverconfig.AutoDensitySpeed;
                        this.CalibratorAnalysisInfo.DownSpeed = this.driverconfig.AutoDensitySpeed;
                    }
                }
                else
                {
                    this.CalibratorAnalysisInfo.UpSpeed = this.driverconfig.Channels.DiffSpeed;
                    this.CalibratorAnalysisInfo.DownSpeed = this.driverconfig.Channels.DiffSpeed;
                }
                result = true;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }
        /// <summary>
        /// Splits a single canister amount into strokes the same way a dispense ingredient is
        /// split, with an empty component code.
        /// </summary>
        public bool AnalysisVerifyJob(CalibratorJob job)
        {
            bool result = false;
            try
            {
                this.DispenseAnalysisInfos = new List<DispenseAnalysisInfo>();
                int pumpmodel = this.driverconfig.Canisters.GetPumpModel(job.CanisterId, job.PreferredAmount);
                var channel = this.driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterId && s.PumpModel == pumpmodel);
                if (pumpmodel == 1)
                {
                    this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, "", job.PreferredAmount, job.PreferredAmount, job.PreferredAmount, true));
                }
                else
                {
                    // Only split methods 0, 1 and 2 add strokes; any other value leaves the list
                    // empty, so the method returns false.
                    switch (this.driverconfig.JobSplitMethod)
                    {
                        case 0:
                            AnalysisAmountByCommon(channel, job.PreferredAmount, "");
                            break;
                        case 1:
                            AnalysisAmountBySpecial1(channel, job.PreferredAmount, "");
                            break;
                        case 2:
                            // The canister record supplies its own DiffMaxStep to the third split
                            // method.
                            var canisters = this.driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == job.CanisterId);                        
                            AnalysisAmountBySpecial2(canisters, channel, job.PreferredAmount, "");
                            break;
                        default:
                            break;
                    }
                }
                result = this.DispenseAnalysisInfos.Count > 0;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }
        /// <summary>
        /// Orders the job's ingredients by sequence and by CurrentPosId, then appends each
        /// ingredient's strokes to one list in that order.
        /// </summary>
        public bool AnalysisDispenseJob(DispenseJob job)
        {
            bool result = false;
            try
            {
                this.DispenseAnalysisInfos = new List<DispenseAnalysisInfo>();
                this.CurrentIndex = 0;
                var ingredients = CommUtility.SetIngredientSort(CommUtility.SetDispenseJobBySequence(this.driverconfig, ref job), this.driverconfig, CurrentPosId);
                // An exception part way through leaves the strokes added so far in the list but
                // still returns false.
                foreach (var ingred in ingredients)
                {
                    int pumpmodel = this.driverconfig.Canisters.GetPumpModel(ingred.CanisterId, ingred.PreferredAmount);
                    var channel = this.driverconfig.Channels.ChannelSet.First(s => s.CanisterId == ingred.CanisterId && s.PumpModel == pumpmodel);
                    // Model 1 channels take the whole amount as one first stroke, so the split
                    // methods never see them.
                    if (pumpmodel == 1)
                    {
                        this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, ingred.ComponentCode, ingred.PreferredAmount, ingred.PreferredAmount, ingred.PreferredAmount, true));
                        continue;
                    }
                    switch (this.driverconfig.JobSplitMethod)
                    {
                        case 0:
                            AnalysisAmountByCommon(channel, ingred.PreferredAmount, ingred.ComponentCode);
                            break;
                        case 1:
                            AnalysisAmountBySpecial1(channel, ingred.PreferredAmount, ingred.ComponentCode);
                            break;
                        case 2:
                            var canisters = this.driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == ingred.CanisterId);
                            AnalysisAmountBySpecial2(canisters, channel, ingred.PreferredAmount, ingred.ComponentCode);
                            break;
                        default:
                            break;
                    }
                }
                result = this.DispenseAnalysisInfos.Count > 0;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }
        /// <summary>
        /// Builds one purge record per eligible channel; the purge amount comes from the channel,
        /// or from the global purge amount when the channel's is not above zero.
        /// </summary>
        public bool AnalysisPurgeJob(MaintenanceJob job)
        {
            bool result = false;
            try
            {
                this.PurgeAnalysisInfos = new List<PurgeAnalysisInfo>();
                var channels = CommUtility.GetCanPugureChannels(this.driverconfig, job.CanisterIds);
                foreach (var channel in channels)
                {
                    double amount = channel.PurgeAmount > 0 ? channel.PurgeAmount : this.driverconfig.Channels.PurgeAmount;
                    int pumpmodel = this.driverconfig.Canisters.GetPumpModel(channel.CanisterId, amount);
                    // Channels are matched by canister and pump model, so only the channel whose
                    // model the canister picks for the purge amount is kept.
                    if (channel.PumpModel != pumpmodel) continue;
                    this.PurgeAnalysisInfos.Add(CommUtility.CreatePurgeAnalysis(this.driverconfig, channel));
                }
                result = this.PurgeAnalysisInfos.Count > 0;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }
        /// <summary>
        /// Fills the job in place: the ids of canisters with Disabled not 1 whose component code is
        /// requested, then the distinct positions of their channels.
        /// </summary>
        public bool AnalysisPrepareJob(DispensePrepareJob job)
        {
            bool result = false;
            try
            {
                job.PosIdSet = new List<int>();
                job.CanisterIdSet = this.driverconfig.Canisters.CanisterSet.Where(s => s.Disabled != 1 && job.ComponentCodeSet.Contains(s.ComponentCode)).Select(s => s.CanisterId).ToList();
                var posids = this.driverconfig.Channels.ChannelSet.Where(s => job.CanisterIdSet.Contains(s.CanisterId)).Select(s => s.Pos).Distinct().ToList();
                // Only one position is added, the one FindFirstPosId picks from the candidates
                // using CurrentPosId; with no candidates the method returns false and PosIdSet
                // stays empty.
                if (posids.Count > 0)
                {
                    job.PosIdSet.Add(CommUtility.FindFirstPosId(posids, this.driverconfig, this.CurrentPosId));
                    result = true;
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }
        /// <summary>
        /// Returns a maintenance job listing the canisters CheckAmountBySequence reports for the
        /// dispense job, or null when it reports none or throws.
        /// </summary>
        public MaintenanceJob CheckIsNeedAddingColor(DispenseJob djob)
        {
            MaintenanceJob mjob = null;
            try
            {
                var canisterIds = CommUtility.CheckAmountBySequence(this.driverconfig, djob);
                if (canisterIds.Count > 0)
                {
                    mjob = new MaintenanceJob
                    {
                        DispenserCode = djob.DispenserCode,
                        JobType = JobType.AddingColor,
                        CanisterIds = canisterIds.ToArray()
                    };
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return mjob;
        }

        /// <summary>
        /// Uses the last CalibrationDatas amount as the full-stroke size; amounts below it go out
        /// as a single first stroke.
        /// </summary>
        private void AnalysisAmountByCommon(ChannelConfig channel, double preferredamount, string componentcode)
        {
            double maxamount = channel.CalibrationDatas.Last().Amount;
            double leaveamount = preferredamount % maxamount;
            int cycles = (int)(preferredamount / maxamount);
            if (cycles <= 0)
            {
                this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, preferredamount, preferredamount, true));
                return;
            }
            // With a remainder, full strokes run until max plus remainder is left, and that tail
            // is halved into two strokes. Example with max 10: 25 gives 10, 7.5 and 7.5, and 15
            // gives 7.5 and 7.5. Each record's DispenserAmount is the running total, and the last
            // carries the whole preferred amount.
            if (leaveamount > 0)
            {
                double leave = preferredamount, sum = 0;
                cycles++;
                for (int i = 1; i < cycles; i++)
                {
                    if (i == cycles - 1)
                    {
                        // The half is rounded to three decimals; the second stroke takes the exact
                        // rest, so the pair still sums to the tail.
                        double gramamount = Math.Round(leave / 2, 3);
                        sum += gramamount;
                        this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, sum, gramamount, i == 1));
                        this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, preferredamount, leave - gramamount, false));
                        break;
                    }
                    else
                    {
                        leave -= maxamount;
                        sum += maxamount;
                        this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, sum, maxamount, i == 1));
                    }
                }
            }
            else
            {
                // Exact multiples dispense as equal full strokes; 20 with max 10 gives two strokes
                // with running totals 10 and 20.
                for (int i = 1; i <= cycles; i++)
                {
                    this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, maxamount * i, maxamount, i == 1));
                }
            }
        }
        /// <summary>
        /// Same stroke layout as the common split, but the tail is cut so the last stroke is never
        /// below the smallest calibration amount, the first CalibrationDatas entry.
        /// </summary>
        private void AnalysisAmountBySpecial1(ChannelConfig channel, double preferredamount, string componentcode)
        {
            double maxamount = channel.CalibrationDatas.Last().Amount;
            double minamount = channel.CalibrationDatas.First().Amount;
            double leaveamount = preferredamount % maxamount;
            int cycles = (int)(preferredamount / maxamount);
            if (cycles <= 0)
            {
                this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, preferredamount, preferredamount, true));
                return;
            }
            if (leaveamount > 0)
            {
                double leave = preferredamount, sum = 0;
                cycles++;
                for (int i = 1; i < cycles; i++)
                {
                    if (i == cycles - 1)
                    {
                        // The tail here is max plus remainder. With max 10 and min 1, a tail of
                        // 10.5 is below 11, giving strokes of 9.5 and 1; a tail of 15 gives 10 and
                        // 5.
                        double diff = leave < maxamount + minamount ? leave - minamount : maxamount;
                        sum += diff;
                        this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, sum, diff, i == 1));
                        this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, preferredamount, leave - diff, false));
                        break;
                    }
                    else
                    {
                        leave -= maxamount;
                        sum += maxamount;
                        this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, sum, maxamount, i == 1));
                    }
                }
            }
            else
            {
                for (int i = 1; i <= cycles; i++)
                {
                    this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, maxamount * i, maxamount, i == 1));
                }
            }
        }
        /// <summary>
        /// The full-stroke size is the amount the calibration maps to DiffMaxStep, taken from the
        /// canister or from the global value when the canister's is not above zero. The rest
        /// matches the common split, including halving the tail.
        /// </summary>
        private void AnalysisAmountBySpecial2(CanisterConfig canister, ChannelConfig channel, double preferredamount, string componentcode)
        {
            int diffMaxStep = canister.DiffMaxStep > 0 ? canister.DiffMaxStep : this.driverconfig.Canisters.DiffMaxStep;
            double maxamount = channel.GetAmountByCalibration(diffMaxStep);
            double leaveamount = preferredamount % maxamount;
            int cycles = (int)(preferredamount / maxamount);
            if (cycles <= 0)
            {
                this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, preferredamount, preferredamount, true));
                return;
            }
            if (leaveamount > 0)
            {
                double leave = preferredamount, sum = 0;
                cycles++;
                for (int i = 1; i < cycles; i++)
                {
                    if (i == cycles - 1)
                    {
                        double gramamount =  Math.Round(leave / 2, 3);;
                        sum += gramamount;
                        this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, sum, gramamount, i == 1));
                        this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, preferredamount, leave - gramamount, false));
                        break;
                    }
                    else
                    {
                        leave -= maxamount;
                        sum += maxamount;
                        this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, sum, maxamount, i == 1));
                    }
                }
            }
            else
            {
                for (int i = 1; i <= cycles; i++)
                {
                    this.DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, componentcode, preferredamount, maxamount * i, maxamount, i == 1));
                }
            }
        }
        /// <summary>
        /// Builds one stroke record: steps come from the calibration for this stroke's amount and
        /// speeds from those steps. Extra and home steps come from the channel, or from the global
        /// channel defaults when the channel's are not above zero.
        /// </summary>
        private DispenseAnalysisInfo CreateDispenseAnalysis(ChannelConfig channel, string componentcode, double preferredamount, double dispenseramount, double currentamount, bool first)
        {
            var info = new DispenseAnalysisInfo();
            int steps = channel.GetStepsByCalibration(currentamount);            
            int extrasteps = channel.ExtraSteps > 0 ? channel.ExtraSteps : this.driverconfig.Channels.ExtraSteps;
            int homesteps = channel.HomeSteps > 0 ? channel.HomeSteps : this.driverconfig.Channels.HomeSteps;
            var speeds = channel.GetSpeedsByStep(steps);
            info.CanisterId = channel.CanisterId;
            info.PosId = channel.Pos;
            info.ChannelId = channel.ChannelId;
            info.PumpModel = channel.PumpModel;
            info.ComponentCode = componentcode;
            info.PreferredAmount = preferredamount;
            // DispenserAmount is the cumulative amount after this stroke; CurrentAmount is this
            // stroke alone.
            info.DispenserAmount = dispenseramount;
            info.CurrentAmount = currentamount;
            info.DispenserSteps = steps;
            info.ExtraSteps = extrasteps;
            // Home steps ride only on an ingredient's first stroke; later strokes carry 0.
            info.HomeSteps = first ? homesteps : 0;
            info.UpSpeed = speeds.Key;
            info.DownSpeed = speeds.Value;
            // Vacuum padding applies only to pump model 2 channels, and only when a floor above
            // zero is set.
            if (channel.PumpModel == 2)
            {
                int vacuumminstep = channel.VacuumMinStep > 0 ? channel.VacuumMinStep : this.driverconfig.Channels.VacuumMinStep;
                if (vacuumminstep > 0)
                {
                    // Per-stroke vacuum floor: pads ExtraSteps so dispense, extra and home steps
                    // together reach VacuumMinStep. Only the home steps this stroke carries count,
                    // so non-first strokes, where HomeSteps is 0, add none. Example: floor 500, 300
                    // dispense, 50 extra, 100 home gives 50 added extra steps.
                    int step = vacuumminstep - steps - extrasteps - info.HomeSteps;
                    if (step > 00)
                    {
                        info.ExtraSteps += step;
                    }
                }
            }
            return info;
        }
    }
}
