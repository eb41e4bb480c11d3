/*
 * Turns calibration, verification, dispense, purge, prepare and refill-check jobs into per-channel
 * analysis records for dispensing in sequence. It does this by looking up canister, channel and
 * pump-type entries in the DispenserConfig held from construction. Each Analysis method first
 * replaces its result property (CalibratorAnalysisInfo, DispenseAnalysisInfos or
 * PurgeAnalysisInfos), so callers read that property after a call returns true. Any exception,
 * including a failed First lookup, is logged through CommUtility.WriteErrorLog and reported as
 * false, or as null for the refill check. Dispense jobs are first reordered by
 * CommUtility.SetDispenseJobBySequence, and each ingredient then becomes one or two records built
 * by CreateDispenseAnalysis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.Config;

namespace SollaTra.ColorExpert.Driver.JobAnalysis
{
    internal class GNode
    {
        public int NodeId { get; set; }
        public List<DNode> DNodes { get; set; }
    }

    internal class DNode
    {

        public int NodeId { get; set; }
        public int Rank { get; set; }
    }

    /// <summary>
    /// 计算排列顺序的任务
    /// </summary>
    internal class DiffSequenceJobAnalysis:IDispenserJobAnalysis
    {
        public int CurrentPosId { get; set; }
        public int CurrentIndex { get; set; }
        private DispenserConfig driverconfig;

        public CheckData CalibratorAnalysisInfo { get; private set; }
        public List<DispenseAnalysisInfo> DispenseAnalysisInfos { get; private set; }
        public List<PurgeAnalysisInfo> PurgeAnalysisInfos { get; private set; }

        public DiffSequenceJobAnalysis(DispenserConfig config)
        {
            driverconfig = config;
        }

        public bool AnalysisCalibratorJob(CalibratorJob job)
        {
            bool isok = false;
            try
            {
                CalibratorAnalysisInfo = new CheckData();
                // First throws when no canister, channel or pump type matches; the catch below
                // turns that into a false return, with CalibratorAnalysisInfo left partly filled.
                var canconfig = driverconfig.Canisters.CanisterSet.First(s=>s.CanisterId==job.CanisterId);
                // Series-2 canisters pick their pump model from the requested amount; other
                // canisters use the model carried by the job. The channel below must exist for
                // that exact canister and model pair.
                int pumpmodel = canconfig.PumpSeries == 2 ? driverconfig.Canisters.GetPumpModel(job.CanisterId, job.PreferredAmount): job.PumpModel;
                var channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterId && s.PumpModel== pumpmodel);
                var pumptype = driverconfig.PumpTypes.PumpTypeSet.First(s => s.TypeCode == channel.PumpType);
                CalibratorAnalysisInfo.Amount = job.PreferredAmount;
                CalibratorAnalysisInfo.ChannelId = channel.ChannelId;             
                // A positive RequenstStep is used as given, and the rating-step bonus below is
                // then skipped.
                if (job.RequenstStep <= 0)
                {
                    var singlestepvolume = pumptype.GetSingleStepVolume(pumpmodel);
                    // Steps are the amount divided by the pump's single-step volume, rounded to a
                    // whole number with Math.Round's default midpoint-to-even rule. For example,
                    // 1.0 over 0.004 gives 250, and 62.5 rounds to 62.
                    CalibratorAnalysisInfo.Step = (int)Math.Round(CalibratorAnalysisInfo.Amount / singlestepvolume, 0);
                    // The channel's own rating amount and rating step win when positive; otherwise
                    // the global channel defaults apply. For example, an amount of 0.5 against a
                    // rating amount of 1.0 with rating step 10 turns 125 steps into 135.
                    double ratingamount = channel.RatingAmount > 0 ? channel.RatingAmount : driverconfig.Channels.RatingAmount;
                    if (CalibratorAnalysisInfo.Amount <= ratingamount)
                    {
                        CalibratorAnalysisInfo.Step += channel.RatingStep > 0 ? channel.RatingStep : driverconfig.Channels.RatingStep;
                    }
                }
                else
                {
                    CalibratorAnalysisInfo.Step = job.RequenstStep;
                }
                // Amounts below DiffVolume always run at DiffSpeed on both strokes, whether or not
                // the job is a density job.
                if (CalibratorAnalysisInfo.Amount >= driverconfig.Channels.DiffVolume)
                {
                    if (!job.IsDensity)
                    {
                        // The speed pair's Key is the up speed and its Value the down speed.
                        // channel.PumpModel equals pumpmodel here, because the channel was matched
                        // on it.
                        var speed = pumptype.GetSpeedsByStep(CalibratorAnalysisInfo.Step, channel.PumpModel);
                        CalibratorAnalysisInfo.UpSpeed = speed.Key;
                        CalibratorAnalysisInfo.DownSpeed = speed.Value;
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
                isok = true;
            }
            catch(Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return isok;
        }

        public bool AnalysisVerifyJob(CalibratorJob job)
        {
            bool isok = false;
            try
            {
                DispenseAnalysisInfos = new List<DispenseAnalysisInfo>();
                var canconfig = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == job.CanisterId);
                int pumpmodel = canconfig.PumpSeries == 2 ? driverconfig.Canisters.GetPumpModel(job.CanisterId, job.PreferredAmount) : job.PumpModel;
                // A verify job yields exactly one record with an empty component code. Its channel
                // is chosen the same way as for calibration.
                DispenseAnalysisInfos.Add(CreateDispenseAnalysis(job.CanisterId, pumpmodel, "", job.PreferredAmount));
                isok = DispenseAnalysisInfos.Count > 0;
            }
            catch(Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return isok;
        }


        public bool AnalysisDispenseJob(DispenseJob job)
        {
            bool isok = false;
            try
            {
                DispenseAnalysisInfos = new List<DispenseAnalysisInfo>();
                // Reset to -1 before a new dispense list is built.
                CurrentIndex = -1;
                // The job is passed by ref, so the sequencing call can replace it; the order it
                // returns becomes the order of DispenseAnalysisInfos.
                foreach (var ingred in CommUtility.SetDispenseJobBySequence(driverconfig,ref job))
                {

                    var canconfig = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == ingred.CanisterId);
                    int pumpmodel = driverconfig.Canisters.GetPumpModel(ingred.CanisterId, ingred.PreferredAmount);
                    // Pump model 1, or any series-2 canister, gets a single record on the model
                    // GetPumpModel chose.
                    if (pumpmodel == 1 || canconfig.PumpSeries == 2)
                    {
                        DispenseAnalysisInfos.Add(CreateDispenseAnalysis(ingred.CanisterId, pumpmodel, ingred.ComponentCode, ingred.PreferredAmount));
                    }
                    else
                    {
                        // Otherwise the amount is split in two, with Key going to pump model 2 and
                        // Value to pump model 3. Zero parts are skipped, so one ingredient gives
                        // zero, one or two records.
                        var computeamount = CommUtility.ComputeUpAndDownAmount(driverconfig, ingred.CanisterId, 0, ingred.PreferredAmount);
                        if (computeamount.Key > 0)
                        {
                            DispenseAnalysisInfos.Add(CreateDispenseAnalysis(ingred.CanisterId, 2, ingred.ComponentCode, computeamount.Key));
                        }
                        if (computeamount.Value > 0)
                        {
                            DispenseAnalysisInfos.Add(CreateDispenseAnalysis(ingred.CanisterId, 3, ingred.ComponentCode, computeamount.Value));
                        }
                    }
                }
                // Succeeds only when at least one record was built; an ingredient list that yields
                // nothing returns false.
                isok = DispenseAnalysisInfos.Count > 0;

            }
            catch(Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return isok;
        }

        public bool AnalysisPurgeJob(MaintenanceJob job)
        {
            bool isok = false;
            try
            {
                PurgeAnalysisInfos = new List<PurgeAnalysisInfo>();
                var purgechannels = CommUtility.GetCanPugureChannels(driverconfig, job.CanisterIds);
                foreach (var channel in purgechannels)
                {
                    // A channel's positive PurgeAmount overrides the global purge amount.
                    var amount = channel.PurgeAmount > 0 ? channel.PurgeAmount : driverconfig.Channels.PurgeAmount;
                    int pumpmodel = driverconfig.Canisters.GetPumpModel(channel.CanisterId, amount);
                    // Only the channel whose pump model is the one GetPumpModel picks for that
                    // purge amount is purged, so other channels of the same canister are left out.
                    if (channel.PumpModel == pumpmodel)
                    {
                       PurgeAnalysisInfos.Add(CommUtility.CreatePurgeAnalysis(driverconfig,channel));
                    }
                }
                isok = PurgeAnalysisInfos.Count > 0;
            }
            catch(Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return isok;
        }

        public bool AnalysisPrepareJob(DispensePrepareJob job)
        {
            bool isok = false;
            try 
            {
                // Writes back into the job: the ids of canisters not flagged Disabled == 1 whose
                // component code was requested. The next line adds the distinct positions of those
                // canisters' channels, and success needs at least one position.
                job.CanisterIdSet = driverconfig.Canisters.CanisterSet.Where(s => s.Disabled != 1 && job.ComponentCodeSet.Contains(s.ComponentCode)).Select(s=>s.CanisterId).ToList();
                job.PosIdSet = driverconfig.Channels.ChannelSet.Where(s => job.CanisterIdSet.Contains(s.CanisterId)).Select(s => s.Pos).Distinct().ToList();
                isok = job.PosIdSet!=null&&job.PosIdSet.Count>0;
            }
            catch(Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return isok;
        }

        public MaintenanceJob CheckIsNeedAddingColor(DispenseJob djob)
        {
            MaintenanceJob job = null;
            try
            {
                // The ids CheckAmountBySequence returns are stored as CanisterIds of an
                // AddingColor job. The result stays null when the list is empty or the check
                // throws.
                var posids = CommUtility.CheckAmountBySequence(driverconfig, djob);
                if (posids.Count > 0)
                {
                    job = new MaintenanceJob()
                    {
                         DispenserCode=djob.DispenserCode,
                         JobType= JobType.AddingColor,
                         CanisterIds=posids.ToArray()
                    };
                }
            }
            catch(Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return job;
        }

        #region 处理方法

        /// <summary>
        /// Builds one record from the first channel matching canister and pump model. It starts
        /// with DispenserAmount 0 and CurrentAmount equal to the requested amount. Steps come from
        /// the channel calibration, extra and home steps fall back to the global values when not
        /// positive, and speeds are chosen from the step count.
        /// </summary>
        private DispenseAnalysisInfo CreateDispenseAnalysis(int canisterid, int pumpmodel, string colorcode, double amount)
        {
            DispenseAnalysisInfo info = new DispenseAnalysisInfo();
            var channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == canisterid && s.PumpModel == pumpmodel);
            info.CanisterId = channel.CanisterId;
            info.PosId = channel.Pos;
            info.ChannelId = channel.ChannelId;
            info.PumpModel = channel.PumpModel;
            info.ComponentCode = colorcode;
            info.PreferredAmount = amount;
            info.DispenserAmount = 0;
            info.CurrentAmount = amount;
            info.DispenserSteps = channel.GetStepsByCalibration(amount);
            info.ExtraSteps = channel.ExtraSteps > 0 ? channel.ExtraSteps : driverconfig.Channels.ExtraSteps;
            info.HomeSteps = channel.HomeSteps > 0 ? channel.HomeSteps : driverconfig.Channels.HomeSteps;
            var  channelspeed = channel.GetSpeedsByStep(info.DispenserSteps);
            info.UpSpeed = channelspeed.Key;
            info.DownSpeed = channelspeed.Value;
            return info;
        }
        #endregion
    }
}
