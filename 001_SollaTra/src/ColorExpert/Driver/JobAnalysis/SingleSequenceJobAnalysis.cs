/*
 * Turns calibration, verification, dispense, purge, prepare and adding-color requests into step
 * plans for a dispenser whose channels work one after another. Each Analysis method builds a new
 * value for one of three result properties (CalibratorAnalysisInfo, DispenseAnalysisInfos or
 * PurgeAnalysisInfos) from the DispenserConfig given at construction. A caller should read the
 * property after the matching call returns true and before the next call replaces it. Verify and
 * dispense amounts are cut into chunks no larger than the channel's last calibration amount, and
 * CreateDispenseAnalysis turns each chunk into steps, speeds and home and extra steps. Each method
 * catches exceptions, logs them and reports failure as false or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.Config;

namespace SollaTra.ColorExpert.Driver.JobAnalysis
{
    /// <summary>
    /// Sigle dispenser mode for squence channel jobs analysis
    /// </summary>
    class SingleSequenceJobAnalysis : IDispenserJobAnalysis
    {
        /// <summary>
        /// Configuration set once by the constructor and read by every method; it supplies
        /// channels, canisters, pump types and the shared default values.
        /// </summary>
        DispenserConfig driverconfig;
        /// <summary>
        /// Position the dispenser is taken to be at, set to 1 by the constructor; CommUtility uses
        /// it to order ingredients and to pick the position for a prepare job, and this class never
        /// changes it.
        /// </summary>
        public int CurrentPosId { get; set; }
        /// <summary>
        /// Reset to Default.ZeroInt at the start of each dispense analysis; nothing else in this
        /// class reads or writes it.
        /// </summary>
        public int CurrentIndex { get; set; }

        /// <summary>
        /// These results are replaced at the start of each matching call, so after a failed call
        /// they hold a partly built or empty value rather than the previous result.
        /// </summary>
        public CheckData CalibratorAnalysisInfo { get; private set; }
        public List<DispenseAnalysisInfo> DispenseAnalysisInfos { get; private set; }
        public List<PurgeAnalysisInfo> PurgeAnalysisInfos { get; private set; }

        public SingleSequenceJobAnalysis(DispenserConfig config)
        {
            this.driverconfig = config;
            CurrentPosId = 1;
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
                // The CheckData is assigned before the lookups, so if a lookup throws, the
                // property keeps a partly filled object while the method returns false.
                CalibratorAnalysisInfo = new CheckData();
                CalibratorAnalysisInfo.Amount = job.PreferredAmount;
                // First throws when no channel holds the canister; the catch below logs this and
                // the method returns false.
                ChannelConfig channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterId);
                CalibratorAnalysisInfo.ChannelId = channel.ChannelId;
                PumpTypeConfig pumpType = driverconfig.PumpTypes.PumpTypeSet.First(s => s.TypeCode == channel.PumpType);
                // A requested step of zero or less means the step count is derived from the
                // amount: Amount divided by the pump's single-step volume, rounded to a whole
                // number; e.g. amount 5 with step volume 0.01 gives 500 steps.
                if (job.RequenstStep <= Default.ZeroFloat)
                {
                    double stepVol = pumpType.GetSingleStepVolume(2);
                    CalibratorAnalysisInfo.Step = (int)Math.Round(CalibratorAnalysisInfo.Amount / stepVol, Default.ZeroInt);
                }
                else
                {
                    CalibratorAnalysisInfo.Step = job.RequenstStep;
                }

                //set speeds
                if (CalibratorAnalysisInfo.Amount >= driverconfig.Channels.DiffVolume)
                {
                    // This branch runs when Amount is at or above Channels.DiffVolume: ordinary
                    // jobs take the speed pair from the pump type table for the step count and
                    // pump model, and density jobs use AutoDensitySpeed in both directions.
                    // Smaller amounts fall to the else branch and use DiffSpeed in both
                    // directions.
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

                // Reached only when both lookups succeeded and every field has been set.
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
                // The entries are used in list order; each entry's DispenserAmount is a running
                // total that ends at PreferredAmount.
                DispenseAnalysisInfos = new List<DispenseAnalysisInfo>();
                ChannelConfig channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterId);
                // The chunk size is the Amount of the channel's last calibration entry; an empty
                // CalibrationDatas makes Last throw, and the method returns false.
                double oneAmount = channel.CalibrationDatas.Last().Amount;
                // The remainder and the whole-chunk count together decide the split; e.g. 25 with
                // a chunk of 10 gives loopCount 2 and remainder 5.
                double remainAmount = job.PreferredAmount % oneAmount;
                int loopCount = (int)(job.PreferredAmount / oneAmount);
                double curAmount = 0;
                switch (loopCount)
                {
                    // Less than one chunk: one entry for the whole amount, flagged first so it
                    // gets home steps.
                    case 0:
                        DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, "", job.PreferredAmount, job.PreferredAmount, job.PreferredAmount, true));
                        break;
                    case 1:
                        // Between one and two chunks. Rather than a full chunk plus a small rest,
                        // the amount is cut into PreferredAmount / Default.Second rounded to 3
                        // decimals, and the unrounded rest. Only the first part gets home steps.
                        if (remainAmount > Default.ZeroFloat)
                        {
                            curAmount = Math.Round(job.PreferredAmount / Default.Second, 3);
                            DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, "", job.PreferredAmount, curAmount, curAmount, true));
                            DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, "", job.PreferredAmount, job.PreferredAmount, (job.PreferredAmount - curAmount), false));
                        }
                        else
                        {
                            // An exact single chunk becomes one entry.
                            DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, "", job.PreferredAmount, job.PreferredAmount, job.PreferredAmount, true));
                        }
                        break;
                    default:
                        // Two or more chunks with a remainder: every pass but the last emits a
                        // full chunk, and the last pass cuts the final chunk plus remainder like
                        // the case above. E.g. 25 with chunk 10: j=1 emits 10 (running total 10,
                        // 15 left), then j=2 splits the 15 in two and the last running total is
                        // 25.
                        if (remainAmount > Default.ZeroFloat)
                        {
                            double tempAmount = job.PreferredAmount;
                            double tempDispenseAmount = 0;
                            // Raising the count by one makes the loop run once per whole chunk (j
                            // from 1 to the original count), with the last pass doing the split.
                            loopCount = loopCount + 1;
                            for (int j = 1; j < loopCount; j++)
                            {
                                if (j == loopCount - 1)
                                {
                                    double tAmount = Math.Round(tempAmount / Default.Second, 3);
                                    tempDispenseAmount += tAmount;
                                    DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, "", job.PreferredAmount, tempDispenseAmount, tAmount, false));
                                    // The second part is the amount left minus the rounded first
                                    // part, so both parts together give exactly what remained; its
                                    // running total is the full preferred amount.
                                    DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, "", job.PreferredAmount, job.PreferredAmount, (tempAmount - tAmount), false));
                                }
                                else
                                {
                                    tempAmount -= oneAmount;
                                    tempDispenseAmount += oneAmount;
                                    DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, "", job.PreferredAmount, tempDispenseAmount, oneAmount, j == Default.First));
                                }
                            }
                        }
                        else
                        {
                            // Exact multiple: loopCount equal chunks with running totals
                            // oneAmount*j; e.g. 30 with chunk 10 gives totals 10, 20 and 30.
                            for (int j = 1; j <= loopCount; j++)
                            {
                                DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, "", job.PreferredAmount, oneAmount*j, oneAmount , j == Default.First));
                            }
                        }
                        break;
                }
                // False when no entry was produced; an exception skips this line, so the result
                // stays false.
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
                // SetDispenseJobBySequence receives job by reference and may replace it, and
                // SetIngredientSort then orders the ingredients relative to CurrentPosId. Entries
                // are appended in that order.
                foreach (ColorIngredient ingred in CommUtility.SetIngredientSort(CommUtility.SetDispenseJobBySequence(driverconfig, ref job), driverconfig, CurrentPosId))
                {
                    // Each ingredient is split the same way as in AnalysisVerifyJob, with its
                    // ComponentCode carried into every entry. A missing channel or empty
                    // calibration list stops the whole job, leaving the entries built so far in
                    // the list while the method returns false.
                    ChannelConfig channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == ingred.CanisterId);
                    double oneAmount = channel.CalibrationDatas.Last().Amount;
                    double remainAmount = ingred.PreferredAmount % oneAmount;
                    int loopCount = (int)(ingred.PreferredAmount / oneAmount);
                    double curAmount = 0;
                    switch (loopCount)
                    {
                        case 0:
                            DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, ingred.ComponentCode, ingred.PreferredAmount, ingred.PreferredAmount, ingred.PreferredAmount, true));
                            break;
                        case 1:
                            if (remainAmount > Default.ZeroFloat)
                            {
                                curAmount = Math.Round(ingred.PreferredAmount / Default.Second, 3);
                                DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, ingred.ComponentCode, ingred.PreferredAmount, curAmount, curAmount, true));
                                DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, ingred.ComponentCode, ingred.PreferredAmount, ingred.PreferredAmount, (ingred.PreferredAmount - curAmount), false));
                            }
                            else
                            {
                                DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, ingred.ComponentCode, ingred.PreferredAmount, ingred.PreferredAmount, ingred.PreferredAmount, true));
                            }
                            break;
                        default:
                            // Same split of the last whole chunk plus the remainder as in
                            // AnalysisVerifyJob, written with the Default constants in place of
                            // the literal 1.
                            if (remainAmount > Default.ZeroFloat)
                            {
                                double tempAmount = ingred.PreferredAmount;
                                double tempDispenseAmount = Default.ZeroInt;
                                loopCount = loopCount + Default.First;
                                for (int j = Default.First; j < loopCount; j++)
                                {
                                    if (j == loopCount - Default.First)
                                    {
                                        double tAmount = Math.Round(tempAmount / Default.Second, 3);
                                        tempDispenseAmount += tAmount;
                                        DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, ingred.ComponentCode, ingred.PreferredAmount, tempDispenseAmount, tAmount, false));
                                        DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, ingred.ComponentCode, ingred.PreferredAmount, ingred.PreferredAmount, (tempAmount - tAmount), false));
                                    }
                                    else
                                    {
                                        tempAmount -= oneAmount;
                                        tempDispenseAmount += oneAmount;
                                        DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, ingred.ComponentCode, ingred.PreferredAmount, tempDispenseAmount, oneAmount, j == Default.First));
                                    }
                                }
                            }
                            else
                            {
                                // Exact multiple of the chunk size: equal chunks with running
                                // totals of oneAmount*j.
                                for (int j = Default.First; j <= loopCount; j++)
                                {
                                    DispenseAnalysisInfos.Add(CreateDispenseAnalysis(channel, ingred.ComponentCode, ingred.PreferredAmount, oneAmount*j, oneAmount, j == Default.First));
                                }
                            }
                            break;
                    }
                }
                isExcuted = DispenseAnalysisInfos.Count > Default.ZeroInt;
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
                // for the requested canister ids; no channels gives false.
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
                // The job is filled in place. CanisterIdSet gets the canisters whose Disabled is
                // not 1 and whose component code was requested, and PosIdSet gets at most one
                // position.
                job.PosIdSet = new List<int>();
                job.CanisterIdSet = driverconfig.Canisters.CanisterSet
                   .Where(s => s.Disabled != 1 && job.ComponentCodeSet.Contains(s.ComponentCode)).Select(s => s.CanisterId).ToList();
                // Distinct positions of the channels that hold those canisters.
                var poss = driverconfig.Channels.ChannelSet.Where(s => job.CanisterIdSet.Contains(s.CanisterId)).Select(s => s.Pos).Distinct().ToList();
                if (poss.Count > Default.ZeroInt)
                {
                    // Only one position is kept, chosen by CommUtility.FindFirstPosId from the
                    // candidates and CurrentPosId; with no candidates PosIdSet stays empty and the
                    // result is false.
                    job.PosIdSet.Add(CommUtility.FindFirstPosId(poss, driverconfig, CurrentPosId));
                    successed = true;
                }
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
                // CommUtility.CheckAmountBySequence gives the canister ids that must be refilled
                // before the job can run; an empty list means no maintenance job is built.
                List<int> addingCanIds = CommUtility.CheckAmountBySequence(driverconfig, djob);
                if (addingCanIds.Count > Default.ZeroInt)
                {
                    // The adding-color job targets the same dispenser as the dispense job and
                    // lists every canister found.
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
            // Null both when nothing needs adding and when the check threw.
            return addingJob;
        }

        //Create dispense analysis info
        private DispenseAnalysisInfo CreateDispenseAnalysis(ChannelConfig channel, string componentcode, double preferredamount, double dispenseramount, double currentamount, bool first)
        {
            // preferredamount is the ingredient's total, dispenseramount the running total after
            // this entry, and currentamount this entry's own amount; only currentamount drives the
            // steps and speeds.
            DispenseAnalysisInfo analysis = new DispenseAnalysisInfo();
            analysis.CanisterId = channel.CanisterId;
            analysis.PosId = channel.Pos;
            analysis.ChannelId = channel.ChannelId;
            analysis.PumpModel = channel.PumpModel;
            analysis.ComponentCode = componentcode;
            analysis.PreferredAmount = preferredamount;
            analysis.DispenserAmount = dispenseramount;
            analysis.CurrentAmount = currentamount;
            // Steps come from the channel calibration for this chunk's amount, and the speed pair
            // is then looked up from those steps.
            analysis.DispenserSteps = channel.GetStepsByCalibration(currentamount);
            // A channel value of zero or less falls back to the shared Channels default.
            analysis.ExtraSteps = channel.ExtraSteps > Default.ZeroInt ? channel.ExtraSteps : driverconfig.Channels.ExtraSteps;//extra step
            // Home steps go only on the entry flagged first, so a split amount homes once per
            // ingredient; all other entries get zero.
            analysis.HomeSteps = first ? (channel.HomeSteps > Default.ZeroInt ? channel.HomeSteps : driverconfig.Channels.HomeSteps) : Default.ZeroInt;
            var speeds = channel.GetSpeedsByStep(analysis.DispenserSteps);
            analysis.UpSpeed = speeds.Key;
            analysis.DownSpeed = speeds.Value;
            return analysis;
        }
    }
}
