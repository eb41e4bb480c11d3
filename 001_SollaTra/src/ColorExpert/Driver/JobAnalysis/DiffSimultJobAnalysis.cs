/*
 * Turns calibration, verification, dispense, purge, prepare and refill-check jobs into per-channel
 * analysis records for simultaneous dispensing. Channel lookups can also be narrowed to one
 * position when a canister is flagged IsManyPos. Each Analysis method first replaces its result
 * property, which callers read after a true return; exceptions are logged and reported as false,
 * or as null for the refill check. Dispense ingredients come from
 * CommUtility.SetDispenseJobBySimult. Multi-position ingredients are split per position by
 * SpitAmountByManyPos, each part may be split again across pump models 2 and 3, and the finished
 * list is reordered by CommUtility.SetAnalysisInfosSort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.Config;

namespace SollaTra.ColorExpert.Driver.JobAnalysis
{
    /// <summary>
    /// 计算并行的任务
    /// </summary>
    internal class DiffSimultJobAnalysis : IDispenserJobAnalysis
    {
        public int CurrentPosId { get; set; }
        public int CurrentIndex { get; set; }
        private DispenserConfig driverconfig;

        public CheckData CalibratorAnalysisInfo { get; private set; }
        public List<DispenseAnalysisInfo> DispenseAnalysisInfos { get; private set; }
        public List<PurgeAnalysisInfo> PurgeAnalysisInfos { get; private set; }

        public DiffSimultJobAnalysis( DispenserConfig config)
        {
            driverconfig = config;
        }

        public bool AnalysisCalibratorJob(CalibratorJob job)
        {
            bool isok = false;
            try
            {
                CalibratorAnalysisInfo = new CheckData();
                // When IsManyPos is false the position clause is true for every channel; otherwise
                // only the channel at job.PosId qualifies. The pump model always comes from the
                // job, with no amount-based choice.
                var channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterId && s.PumpModel == job.PumpModel&&(!job.IsManyPos||s.Pos==job.PosId));
                var pumptype= driverconfig.PumpTypes.PumpTypeSet.First(s => s.TypeCode == channel.PumpType);
                CalibratorAnalysisInfo.ChannelId = channel.ChannelId;
                CalibratorAnalysisInfo.Amount = job.PreferredAmount;
                if (job.RequenstStep <= 0)
                {
                    var singlestepvolume = pumptype.GetSingleStepVolume(job.PumpModel);
                    // Steps are the amount over the single-step volume, rounded midpoint-to-even;
                    // for example, 2.0 over 0.008 gives 250. No rating-step bonus is added in this
                    // calibration path.
                    CalibratorAnalysisInfo.Step = (int)Math.Round(CalibratorAnalysisInfo.Amount / singlestepvolume,0);
                }
                else
                {
                    CalibratorAnalysisInfo.Step = job.RequenstStep;
                }
                // Below DiffVolume both strokes use DiffSpeed. At or above it, density jobs use
                // AutoDensitySpeed and others use the pump type's speed pair for the step count.
                if (CalibratorAnalysisInfo.Amount >= driverconfig.Channels.DiffVolume)
                {
                    if (!job.IsDensity)
                    {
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
                // The job's position and IsManyPos flag pass straight through, so a multi-position
                // canister is verified on the channel at job.PosId.
                DispenseAnalysisInfos.Add(CreateDispenseAnalysis(job.IsManyPos,job.CanisterId,job.PosId, job.PumpModel, "", job.PreferredAmount));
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
                // Reset to 0 before a new dispense list is built.
                CurrentIndex = 0;
                // The job is passed by ref, so this call can replace it before its ingredients are
                // walked.
                foreach (var ingred in CommUtility.SetDispenseJobBySimult(driverconfig,ref job))
                {
                    if (!ingred.IsManyPos)
                    {
                        // Single-position ingredients go through the plain channel lookup, with
                        // position 0 ignored because ismanypos is false.
                        int pumpmodel = driverconfig.Canisters.GetPumpModel(ingred.CanisterId, ingred.PreferredAmount);
                        // Only pump model 1 gives a single record here. Any other model sends the
                        // amount through ComputeUpAndDownAmount, as the next branch shows.
                        if (pumpmodel == 1)
                        {
                            DispenseAnalysisInfos.Add(CreateDispenseAnalysis(false, ingred.CanisterId, 0, pumpmodel, ingred.ComponentCode, ingred.PreferredAmount));
                        }
                        else
                        {
                            // Key becomes a pump-model-2 record and Value a pump-model-3 record. A
                            // zero part adds nothing.
                            var computeamount = CommUtility.ComputeUpAndDownAmount(driverconfig, ingred.CanisterId, 0, ingred.PreferredAmount);
                            if (computeamount.Key > 0)
                            {
                                DispenseAnalysisInfos.Add(CreateDispenseAnalysis(false, ingred.CanisterId, 0, 2, ingred.ComponentCode, computeamount.Key));
                            }
                            if (computeamount.Value > 0)
                            {
                                DispenseAnalysisInfos.Add(CreateDispenseAnalysis(false, ingred.CanisterId, 0, 3, ingred.ComponentCode, computeamount.Value));
                            }
                        }
                    }
                    else
                    {
                        // Each pair is a position (Key) and that position's share of the amount
                        // (Value). The pump model is chosen per share, so positions of one
                        // ingredient can use different pumps.
                        foreach (var poskeyvalue in CommUtility.SpitAmountByManyPos(driverconfig, ingred.CanisterId, ingred.PreferredAmount))
                        {
                            int pumpmodel = driverconfig.Canisters.GetPumpModel(ingred.CanisterId, poskeyvalue.Value);
                            if (pumpmodel == 1)
                            {
                                DispenseAnalysisInfos.Add(CreateDispenseAnalysis(true, ingred.CanisterId, poskeyvalue.Key, pumpmodel, ingred.ComponentCode, poskeyvalue.Value));
                            }
                            else
                            {
                                // The position is passed along so the split into up and down
                                // amounts is computed for that position's channels.
                                var computeamount = CommUtility.ComputeUpAndDownAmount(driverconfig, ingred.CanisterId, poskeyvalue.Key, poskeyvalue.Value);
                                if (computeamount.Key > 0)
                                {
                                    DispenseAnalysisInfos.Add(CreateDispenseAnalysis(true, ingred.CanisterId, poskeyvalue.Key, 2, ingred.ComponentCode, computeamount.Key));
                                }
                                if (computeamount.Value > 0)
                                {
                                    DispenseAnalysisInfos.Add(CreateDispenseAnalysis(true, ingred.CanisterId, poskeyvalue.Key, 3, ingred.ComponentCode, computeamount.Value));
                                }
                            }
                        }
                    }
                }
                isok = DispenseAnalysisInfos.Count > 0;
                // Sorting only runs on a non-empty list, and the list is replaced by the one
                // SetAnalysisInfosSort returns. The order built by the loops above is therefore
                // not the final order.
                if (isok)
                {
                    //排序
                    DispenseAnalysisInfos = CommUtility.SetAnalysisInfosSort(DispenseAnalysisInfos,driverconfig);
                }

            }
            catch (Exception ex)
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
                    // A channel is purged only when its pump model matches the one chosen for its
                    // purge amount.
                    if (channel.PumpModel == pumpmodel)
                    {
                        PurgeAnalysisInfos.Add(CommUtility.CreatePurgeAnalysis(driverconfig, channel));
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
                // Collects enabled canisters (Disabled != 1) carrying a requested component code.
                // The next line then collects the distinct positions of their channels, and at
                // least one position is needed for true.
                job.CanisterIdSet = driverconfig.Canisters.CanisterSet.Where(s => s.Disabled != 1 && job.ComponentCodeSet.Contains(s.ComponentCode)).Select(s => s.CanisterId).ToList();
                job.PosIdSet = driverconfig.Channels.ChannelSet.Where(s => job.CanisterIdSet.Contains(s.CanisterId)).Select(s => s.Pos).Distinct().ToList();
                isok = job.PosIdSet != null && job.PosIdSet.Count > 0;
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
                // A non-empty id list from CheckAmountBySimult becomes an AddingColor maintenance
                // job; an empty list or an exception leaves the result null.
                var canids = CommUtility.CheckAmountBySimult(driverconfig, djob);
                if (canids.Count > 0)
                {
                    job = new MaintenanceJob()
                    {
                        DispenserCode = djob.DispenserCode,
                        JobType = JobType.AddingColor,
                        CanisterIds = canids.ToArray()
                    };
                }
            }
            catch(Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return job;
        }

        /// <summary>
        /// Builds one record from the first channel matching canister and pump model, plus position
        /// when ismanypos is true; posid is ignored otherwise. DispenserAmount starts at 0 and
        /// CurrentAmount at the requested amount. Steps come from channel calibration, extra and
        /// home steps fall back to global values when not positive, and speeds follow from the step
        /// count.
        /// </summary>
        private DispenseAnalysisInfo CreateDispenseAnalysis(bool ismanypos,int canisterid, int posid, int pumpmodel, string colorcode, double amount)
        {
            DispenseAnalysisInfo info = new DispenseAnalysisInfo();
            var channel = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == canisterid && s.PumpModel == pumpmodel&&(!ismanypos||s.Pos==posid));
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
            var channelspeed = channel.GetSpeedsByStep(info.DispenserSteps);
            info.UpSpeed = channelspeed.Key;
            info.DownSpeed = channelspeed.Value;
            return info;
        }
    }


}
