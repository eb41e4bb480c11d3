/*
 * Builds the same calibration, verification, dispense, purge, prepare and adding-color analyses as
 * the sequence mode, but for channels that dispense at the same time, so amounts are not cut into
 * calibration-sized chunks. Each Analysis method replaces one of three result properties using the
 * DispenserConfig passed to the constructor, and returns true only when something was produced.
 * Exceptions are logged and give false or null. A canister may sit on several positions: with
 * IsManyPos set, its channel is found by canister and position, and a dispense amount is spread
 * over positions by CommUtility.SpitAmountByManyPos. Dispense entries are sorted by
 * CommUtility.SetAnalysisInfosSort after they are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.Config;


namespace SollaTra.ColorExpert.Driver.JobAnalysis
{
    /// <summary>
    /// Sigle dispenser mode for simultaneous channel jobs analysis
    /// </summary>
    class SingleSimultJobAnalysis : IDispenserJobAnalysis
    {
        /// <summary>
        /// Configuration set once by the constructor and read by every method.
        /// </summary>
        DispenserConfig driverconfig;
        /// <summary>
        /// Keeps its default of zero because the constructor does not set it; no method in this
        /// class reads it.
        /// </summary>
        public int CurrentPosId { get; set; }
        public int CurrentIndex { get; set; }

        /// <summary>
        /// These results are replaced at the start of each matching call, so after a failure they
        /// may be empty or partly filled.
        /// </summary>
        public CheckData CalibratorAnalysisInfo { get; private set; }
        public List<DispenseAnalysisInfo> DispenseAnalysisInfos { get; private set; }
        public List<PurgeAnalysisInfo> PurgeAnalysisInfos { get; private set; }

        public SingleSimultJobAnalysis(DispenserConfig config)
        {
            this.driverconfig = config;
        }
       
        /// <summary>
        /// Analysis calibrate from driver job raise from client interface
        /// </summary>
        /// <param name="job">calibrate job</param>
        /// <returns></returns>
        public bool AnalysisCalibratorJob(CalibratorJob job)
        {
            bool isExcuted = false;
            try
            {
                CalibratorAnalysisInfo = new CheckData();
                ChannelConfig channel;
                // For a canister on several positions the position must match as well; otherwise
                // the canister's first channel is used. No match throws, and the method returns
                // false.
                if (job.IsManyPos) channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterId && s.Pos == job.PosId);
                else channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterId);
                PumpTypeConfig pumpType = driverconfig.PumpTypes.PumpTypeSet.First(s => s.TypeCode == channel.PumpType);
                CalibratorAnalysisInfo.ChannelId = channel.ChannelId;
                CalibratorAnalysisInfo.Amount = job.PreferredAmount;
                // A requested step of zero or less means the step count is derived as Amount
                // divided by the single-step volume, rounded to a whole number.
                if (job.RequenstStep <= Default.ZeroFloat)
                {
                    double stepVol = pumpType.GetSingleStepVolume(2);
                    CalibratorAnalysisInfo.Step = (int)Math.Round(CalibratorAnalysisInfo.Amount / stepVol, Default.ZeroInt);
                    // With SuckBackMoto equal to 1, the derived count grows by the suck-back steps
                    // (the channel's value if above zero, else the shared default) scaled by the
                    // fixed factor and divided by the step volume, then rounded. A requested step
                    // is used unchanged, without this addition.
                    if (driverconfig.SuckBackMoto == 1)
                    {
                        int sbStep = channel.SuckBackStep > Default.ZeroInt ? channel.SuckBackStep : driverconfig.Channels.SuckBackStep;
                        CalibratorAnalysisInfo.Step = CalibratorAnalysisInfo.Step + (int)Math.Round(sbStep * 0.0011044 / stepVol);
                    }
                }
                else
                {
                    CalibratorAnalysisInfo.Step = job.RequenstStep;
                }

                //set speeds
                if (CalibratorAnalysisInfo.Amount >= driverconfig.Channels.DiffVolume)
                {
                    // Amounts at or above DiffVolume take pump-table speeds, or AutoDensitySpeed
                    // for density jobs; smaller amounts use DiffSpeed in both directions.
                    if (!job.IsDensity)
                    {
                        var speeds = pumpType.GetSpeedsByStep(CalibratorAnalysisInfo.Step, channel.PumpModel);
                        CalibratorAnalysisInfo.UpSpeed = speeds.Key;
                        CalibratorAnalysisInfo.DownSpeed = speeds.Value;
                    }
                    else
                    {
                        CalibratorAnalysisInfo.UpSpeed = driverconfig.AutoDensitySpeed;
                        CalibratorAnalysisInfo.DownSpeed = driverconfig.AutoDensitySpeed;
                    }
                }
                else
                {
                    CalibratorAnalysisInfo.UpSpeed = driverconfig.Channels.DiffSpeed;
                    CalibratorAnalysisInfo.DownSpeed = driverconfig.Channels.DiffSpeed;
                }

                isExcuted = true;
            }
            catch (Exception err)
            {
                CommUtility.WriteErrorLog(err);
            }
            return isExcuted;
        }

        /// <summary>
        /// Verify job from client interface
        /// </summary>
        /// <param name="job">verify job</param>
        /// <returns></returns>
        public bool AnalysisVerifyJob(CalibratorJob job)
        {
            bool isExcuted = false;
            try
            {
                DispenseAnalysisInfos = new List<DispenseAnalysisInfo>();
                // The whole amount becomes one entry, with no chunking as in sequence mode.
                DispenseAnalysisInfos.Add(CreateDispenseAnalysis(job.IsManyPos, job.CanisterId, job.PosId, "", job.PreferredAmount)); 
                isExcuted = DispenseAnalysisInfos.Count > Default.ZeroInt;
            }
            catch (Exception err)
            {
                CommUtility.WriteErrorLog(err);
            }
            return isExcuted;
        }

        /// <summary>
        /// Dispense job for a covert command for canister ids and amounts which raise 
        /// from client normal book job
        /// </summary>
        /// <param name="job">Job analysised</param>
        public bool AnalysisDispenseJob(DispenseJob job)
        {
            bool isExcuted = false;
            try
            {
                DispenseAnalysisInfos = new List<DispenseAnalysisInfo>();
                CurrentIndex = Default.ZeroInt;
                // SetDispenseJobBySimult receives job by reference and may replace it. Each
                // ingredient it yields becomes one entry, or one entry per position for a canister
                // on several positions.
                foreach (ColorIngredient ingred in CommUtility.SetDispenseJobBySimult(driverconfig, ref job))
                {
                    if (!ingred.IsManyPos)
                    {
                        // The zero position is ignored because, without IsManyPos, the channel is
                        // found by canister alone.
                        DispenseAnalysisInfos.Add(CreateDispenseAnalysis(false, ingred.CanisterId, Default.ZeroInt, ingred.ComponentCode, ingred.PreferredAmount)); 
                    }
                    else
                    {
                        // Each pair holds a position and the share of the amount for that
                        // position; the share becomes that entry's PreferredAmount and
                        // CurrentAmount.
                        var poss = CommUtility.SpitAmountByManyPos(driverconfig, ingred.CanisterId, ingred.PreferredAmount);
                        foreach (var pos in poss)
                        {
                            DispenseAnalysisInfos.Add(CreateDispenseAnalysis(true, ingred.CanisterId, pos.Key, ingred.ComponentCode, pos.Value));
                        }
                    }
                }
                isExcuted = DispenseAnalysisInfos.Count > Default.ZeroInt;
                // The list is sorted only when it is not empty, and the sorted list replaces the
                // built one.
                if (isExcuted) DispenseAnalysisInfos = CommUtility.SetAnalysisInfosSort(DispenseAnalysisInfos, driverconfig);
            }
            catch (Exception err)
            {
                CommUtility.WriteErrorLog(err);
            }
            return isExcuted;
        }

        /// <summary>
        /// Analysis purge from driver job raise from client interface
        /// </summary>
        /// <param name="job">purge job</param>
        /// <returns></returns>
        public bool AnalysisPurgeJob(MaintenanceJob job)
        {
            bool isExcuted = false;
            try
            {
                // One purge entry for each channel that CommUtility.GetCanPugureChannels returns
                // for the requested canister ids; none gives false.
                PurgeAnalysisInfos = new List<PurgeAnalysisInfo>();
                var channels = CommUtility.GetCanPugureChannels(driverconfig, job.CanisterIds);
                foreach (ChannelConfig ch in channels)
                {
                    PurgeAnalysisInfos.Add(CommUtility.CreatePurgeAnalysis(driverconfig, ch));
                }
                isExcuted = PurgeAnalysisInfos.Count > Default.ZeroInt;
            }
            catch (Exception err)
            {
                CommUtility.WriteErrorLog(err);
            }
            return isExcuted;
        }

        /// <summary>
        /// Analysis prepare from driver job raise from client interface
        /// </summary>
        /// <param name="job">purge job</param>
        /// <returns></returns>
        public bool AnalysisPrepareJob(DispensePrepareJob job)
        {
            bool successed = false;
            try
            {
                // Canisters whose Disabled is not 1 and whose component code was requested are
                // written into the job in place.
                job.CanisterIdSet = driverconfig.Canisters.CanisterSet
                    .Where(s => s.Disabled != 1 && job.ComponentCodeSet.Contains(s.ComponentCode)).Select(s => s.CanisterId).ToList();
                // Unlike sequence mode, every distinct position holding one of those canisters is
                // returned, not just one.
                job.PosIdSet = driverconfig.Channels.ChannelSet.Where(s => job.CanisterIdSet.Contains(s.CanisterId)).Select(s => s.Pos).Distinct().ToList();
                // False when no position was found.
                successed = job.PosIdSet != null && job.PosIdSet.Count > Default.ZeroInt;
            }
            catch (Exception err)
            {
                CommUtility.WriteErrorLog(err);
            }
            return successed;
        }

        /// <summary>
        /// Check job sequence is or not need adding color to start dispense job
        /// </summary>
        /// <param name="djob">dispenser jobs</param>
        /// <returns></returns>
        public MaintenanceJob CheckIsNeedAddingColor(DispenseJob djob)
        {
            MaintenanceJob addingJob = null;
            try
            {
                // CommUtility.CheckAmountBySimult gives the canister ids to refill first; with
                // none, no job is built and null is returned.
                List<int> addingCanIds = CommUtility.CheckAmountBySimult(driverconfig, djob);
                if (addingCanIds.Count > Default.ZeroInt)
                {
                    addingJob = new MaintenanceJob
                    {
                        DispenserCode = djob.DispenserCode,
                        JobType = Model.JobType.AddingColor,
                        CanisterIds = addingCanIds.ToArray()
                    };
                }
            }
            catch (Exception err)
            {
                CommUtility.WriteErrorLog(err);
            }
            return addingJob;
        }

        //Create dispense analysis info
        private DispenseAnalysisInfo CreateDispenseAnalysis(bool ismanypos, int canisterid, int posid, string colorcode, double amount)
        {
            // The channel is chosen as in AnalysisCalibratorJob. PreferredAmount and CurrentAmount
            // both take the given amount, DispenserAmount stays zero, and steps and speeds are
            // derived from that amount.
            DispenseAnalysisInfo analysis = new DispenseAnalysisInfo();
            ChannelConfig channel;
            if (ismanypos) channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == canisterid && s.Pos == posid);
            else channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == canisterid);
            analysis.CanisterId = channel.CanisterId;
            analysis.PosId = channel.Pos;
            analysis.ChannelId = channel.ChannelId;
            analysis.PumpModel = channel.PumpModel;
            analysis.ComponentCode = colorcode;
            analysis.PreferredAmount = amount;
            analysis.DispenserAmount = Default.ZeroInt;
            analysis.CurrentAmount = amount;
            analysis.DispenserSteps = channel.GetStepsByCalibration(amount);
            analysis.ExtraSteps = channel.ExtraSteps > Default.ZeroInt ? channel.ExtraSteps : driverconfig.Channels.ExtraSteps;//extra step
            // With no chunking, every entry gets home steps: the channel value if above zero, else
            // the shared default.
            analysis.HomeSteps = channel.HomeSteps > Default.ZeroInt ? channel.HomeSteps : driverconfig.Channels.HomeSteps;
            var speeds = channel.GetSpeedsByStep(analysis.DispenserSteps);
            analysis.UpSpeed = speeds.Key;
            analysis.DownSpeed = speeds.Value;

            return analysis;
        }
    }
}
