/*
 * Turns calibration, verification, dispense, purge, prepare and refill-check jobs for a
 * two-carriage dispenser into per-channel work items, using the dispenser configuration given to
 * the constructor. Each Analysis method rebuilds its own output first, then picks a channel by
 * canister and by the pump model chosen for the requested amount. It fills steps and speeds from
 * the channel or pump-type settings, and falls back to the channel-wide defaults where a channel's
 * own value is zero or less. Failures are written to the error log and reported as a false or null
 * return instead of being thrown. Callers read the results from the public properties after a true
 * return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;

namespace SollaTra.ColorExpert.Driver.JobAnalysis
{
	internal class DoubleCarJobAnalysis : IDispenserJobAnalysis
    {
        private DispenserConfig driverconfig;
        public int CurrentPosId { get; set; }
        /// <summary>
        /// Reset to 0 at the start of each dispense analysis; nothing else in this class changes
        /// it.
        /// </summary>
        public int CurrentIndex { get; set; }
        /// <summary>
        /// Replaced by every call to AnalysisCalibratorJob, so it only holds the most recent
        /// calibration analysis.
        /// </summary>
        public CheckData CalibratorAnalysisInfo { get; private set; }
        public List<DispenseAnalysisInfo> DispenseAnalysisInfos { get; private set; }
        public List<PurgeAnalysisInfo> PurgeAnalysisInfos { get; private set; }
        public DoubleCarJobAnalysis(DispenserConfig config)
        {
            this.driverconfig = config;
        }
        public bool AnalysisCalibratorJob(CalibratorJob job)
        {
            bool result = false;
            try
            {
                CalibratorAnalysisInfo = new CheckData();
                CalibratorAnalysisInfo.Amount = job.PreferredAmount;
                // The pump model depends on the amount as well as the canister, so one canister
                // can map to different channels for different amounts.
                var pumpmodel=this.driverconfig.Canisters.GetPumpModel(job.CanisterId, CalibratorAnalysisInfo.Amount);
                // First throws if no channel has both this canister and this pump model; the catch
                // below turns that into a false return.
                var channel = this.driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterId && s.PumpModel == pumpmodel);
                CalibratorAnalysisInfo.ChannelId =channel.ChannelId;
                var pumpType = this.driverconfig.PumpTypes.PumpTypeSet.First(s => s.TypeCode == channel.PumpType);
                // A requested step of zero or less means the step count is worked out from the
                // volume. For example, an amount of 2.0 with a single-step volume of 0.01 rounds
                // to 200 steps; if the amount is at or below the rating amount, say 5, a rating
                // step of 10 is added to give 210.
                if (job.RequenstStep <= 0)
                {
                    double d = pumpType.GetSingleStepVolume(pumpmodel);
                    CalibratorAnalysisInfo.Step = (int)Math.Round(CalibratorAnalysisInfo.Amount / d);
                    double amount = channel.RatingAmount > 0 ? channel.RatingAmount : driverconfig.Channels.RatingAmount;
                    if (CalibratorAnalysisInfo.Amount <= amount)
                    {
                        CalibratorAnalysisInfo.Step += channel.RatingStep > 0 ? channel.RatingStep : driverconfig.Channels.RatingStep;
                    }
                }
                else
                {
                    CalibratorAnalysisInfo.Step = job.RequenstStep;
                }
                // Amounts below DiffVolume always use the fixed DiffSpeed in both directions,
                // whatever the density flag.
                if (CalibratorAnalysisInfo.Amount >= driverconfig.Channels.DiffVolume)
                {
                    if (!job.IsDensity)
                    {
                        // channel.PumpModel equals pumpmodel here, because the channel lookup
                        // above filters on it.
                        KeyValuePair<int, int> eachspeed = pumpType.GetSpeedsByStep(CalibratorAnalysisInfo.Step, channel.PumpModel);
                        CalibratorAnalysisInfo.UpSpeed = eachspeed.Key;
                        CalibratorAnalysisInfo.DownSpeed = eachspeed.Value;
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
                result = true;
            }
            catch (Exception e)
            {
                CommUtility.WriteErrorLog(e);
            }
            return result;
        }
        public bool AnalysisVerifyJob(CalibratorJob job)
        {
            bool result = false;
            try
            {
                DispenseAnalysisInfos = new List<DispenseAnalysisInfo>();
                // Accumulator mode needs all three settings at once: IsAPChannel 1, Semiautomatic
                // 3 and the double-car dispenser type.
                if (driverconfig.Channels.IsAPChannel == 1 && driverconfig.Semiautomatic == 3 && driverconfig.DispenserType == DispenserType.DoubleCarDispense)
                {
                    int pmode;
                    // Splits the amount into a big portion (Key, pump model 2) and a small portion
                    // (Value, pump model 1); pmode comes back through the out parameter.
                    var amountset=CommUtility.ComputeBigAndSmallAmount(driverconfig, job.CanisterId, job.PreferredAmount, out pmode);
                    // Only portions greater than zero become work items, so one amount can yield
                    // zero, one or two items.
                    if (amountset.Key > 0)
                        DispenseAnalysisInfos.Add(this.CreateDispenseAnalysis(0, job.CanisterId, "", amountset.Key, 2, pmode));
                    if (amountset.Value > 0)
                        DispenseAnalysisInfos.Add(this.CreateDispenseAnalysis(0, job.CanisterId, "", amountset.Value, 1, pmode));
                }
                else
                {
                    DispenseAnalysisInfos.Add(this.CreateDispenseAnalysis(0, job.CanisterId, "", job.PreferredAmount));
                }
                // Returns true only if at least one work item was produced.
                result = DispenseAnalysisInfos.Count > 0;
            }
            catch (Exception e)
            {
                CommUtility.WriteErrorLog(e);
            }
            return result;
        }
        public bool AnalysisDispenseJob(DispenseJob job)
        {
            bool result = false;
            try
            {
                DispenseAnalysisInfos = new List<DispenseAnalysisInfo>();
                CurrentIndex = 0;
                // Amounts are split only when weighing is enabled, the service temporary config is
                // not in use, and the job has no ShieldWeight attribute set to "1".
                bool splitflag = driverconfig.WeighingEnable == 1 && !Configuration.IsServiceTmpConfig
                    && ((job.ExtendedAttributes == null) || !job.ExtendedAttributes.ContainsKey("ShieldWeight")
                    || job.ExtendedAttributes["ShieldWeight"] != "1");
                bool isaccumulator = driverconfig.Channels.IsAPChannel == 1 && driverconfig.Semiautomatic == 3 && driverconfig.DispenserType == DispenserType.DoubleCarDispense;
                // Semiautomatic 2 orders the ingredients by stillicide and every other mode orders
                // them by sequence; the job is passed by ref, so these helpers may replace it.
                var colorset = driverconfig.Semiautomatic == 2 ? CommUtility.SetDispenseJobByStillicide(driverconfig, ref job)
                : CommUtility.SetDispenseJobBySequence(driverconfig, ref job);

                foreach (ColorIngredient ci in colorset)
                {
                    // With splitting off, the ingredient's preferred amount is used unchanged.
                    var amount = !splitflag ? ci.PreferredAmount : CommUtility.SplitPreAmount(driverconfig, ci, isaccumulator);
                    if (isaccumulator)
                    {
                        int pmode;
                        var amountset = CommUtility.ComputeBigAndSmallAmount(driverconfig, ci.CanisterId, amount, out pmode);
                        // The big portion uses pump model 2 and the pmode from the split as its
                        // step count.
                        if (amountset.Key > 0)
                            DispenseAnalysisInfos.Add(CreateDispenseAnalysis(ci.TaskId, ci.CanisterId, ci.ComponentCode,amountset.Key, 2, pmode));
                        // The small portion uses pump model 1, so its step count comes from
                        // calibration and the 0 passed as the last argument is not used.
                        if (amountset.Value > 0)
                            DispenseAnalysisInfos.Add(CreateDispenseAnalysis(ci.TaskId, ci.CanisterId, ci.ComponentCode, amountset.Value, 1, 0));
                    }
                    else
                    {
                        DispenseAnalysisInfos.Add(this.CreateDispenseAnalysis(ci.TaskId, ci.CanisterId, ci.ComponentCode, amount));
                    }
                }
                result = DispenseAnalysisInfos.Count > 0;
            }
            catch (Exception e)
            {
                CommUtility.WriteErrorLog(e);
            }
            return result;
        }
        public bool AnalysisPurgeJob(MaintenanceJob job)
        {
            bool result = false;
            try
            {
                PurgeAnalysisInfos = new List<PurgeAnalysisInfo>();
                // Only channels returned by this helper for the requested canisters are considered
                // for purging.
                var channelset = CommUtility.GetCanPugureChannels(driverconfig, job.CanisterIds);
                foreach (ChannelConfig c in channelset)
                {
                    // A channel's own purge amount wins when it is positive; otherwise the
                    // channel-wide default applies.
                    double amount = c.PurgeAmount > 0 ? c.PurgeAmount : driverconfig.Channels.PurgeAmount;
                    int pmodel=driverconfig.Canisters.GetPumpModel(c.CanisterId, amount);
                    // A channel is skipped when its pump model is not the one the canister would
                    // use for that purge amount.
                    if (c.PumpModel != pmodel)
                        continue;
                    else
                        PurgeAnalysisInfos.Add(CommUtility.CreatePurgeAnalysis(driverconfig, c));
                }
                result = PurgeAnalysisInfos.Count > 0;
            }
            catch (Exception e)
            {
                CommUtility.WriteErrorLog(e);
            }
            return result;
        }
        public bool AnalysisPrepareJob(DispensePrepareJob job)
        {
            bool result = false;
            try
            {
                // Writes its results back into the job: the canisters that are not disabled and
                // whose component code was requested, and then the distinct positions of their
                // channels.
                job.CanisterIdSet = driverconfig.Canisters.CanisterSet.Where(s => s.Disabled != 1 && job.ComponentCodeSet.Contains(s.ComponentCode))
                    .Select(s => s.CanisterId).ToList();
                job.PosIdSet = driverconfig.Channels.ChannelSet.Where(s => job.CanisterIdSet.Contains(s.CanisterId))
                    .Select(s => s.Pos).Distinct().ToList();
                // An empty position list, for example when no enabled canister matches, gives
                // false.
                result = job.PosIdSet != null && job.PosIdSet.Count > 0;
            }
            catch (Exception e)
            {
                CommUtility.WriteErrorLog(e);
            }
            return result;
        }
        public MaintenanceJob CheckIsNeedAddingColor(DispenseJob djob)
        {
            MaintenanceJob result = null;
            try
            {
                // Picks the amount check that matches the ordering mode used in
                // AnalysisDispenseJob and returns the IDs of the canisters that need colour added.
                var cid=driverconfig.Semiautomatic == 2 ? CommUtility.CheckAmountByStillicide(driverconfig, djob)
                : CommUtility.CheckAmountBySequence(driverconfig, djob);
                // Returns null when no canister needs refilling, and also on error; otherwise
                // returns an AddingColor maintenance job for the same dispenser.
                if (cid.Count > 0)
                {
                    result = new MaintenanceJob()
                    {
                        DispenserCode = djob.DispenserCode,
                        JobType = JobType.AddingColor,
                        CanisterIds = cid.ToArray()
                    };
                }
            }
            catch (Exception e)
            {
                CommUtility.WriteErrorLog(e);
            }
            return result;
        }
        /// <summary>
        /// Chooses the channel from the pump model for this amount, takes the step count from the
        /// channel's calibration, and takes speeds from the channel by step count.
        /// </summary>
        private DispenseAnalysisInfo CreateDispenseAnalysis(int taskid, int canisterid, string colorcode, double amount)
        {
            DispenseAnalysisInfo result = new DispenseAnalysisInfo();
            var pumpmode=this.driverconfig.Canisters.GetPumpModel(canisterid, amount);
            var channel = this.driverconfig.Channels.ChannelSet.First(s => s.CanisterId == canisterid&&s.PumpModel==pumpmode);
            result.TaskId = taskid;
            result.CanisterId = channel.CanisterId;
            result.PosId = channel.Pos;
            result.ChannelId = channel.ChannelId;
            result.PumpModel = channel.PumpModel;
            result.ComponentCode = colorcode;
            result.PreferredAmount = amount;
            // Nothing has been dispensed yet, so the whole amount is still outstanding in
            // CurrentAmount.
            result.DispenserAmount = 0;
            result.CurrentAmount = amount;
            result.DispenserSteps = channel.GetStepsByCalibration(amount);
            // A channel value of zero or less falls back to the default for all channels, for both
            // extra and home steps.
            result.ExtraSteps = channel.ExtraSteps > 0 ? channel.ExtraSteps : driverconfig.Channels.ExtraSteps;
            result.HomeSteps = channel.HomeSteps > 0 ? channel.HomeSteps : driverconfig.Channels.HomeSteps;
            var speedset = channel.GetSpeedsByStep(result.DispenserSteps);
            result.UpSpeed = speedset.Key;
            result.DownSpeed = speedset.Value;
            return result;
        }
        /// <summary>
        /// The caller names the pump model directly instead of deriving it from the amount; unlike
        /// the four-argument overload, this one does not fill ExtraSteps or HomeSteps.
        /// </summary>
        private DispenseAnalysisInfo CreateDispenseAnalysis(int taskid, int canisterid, string colorcode, double amount, int pmode, int bigstep)
        {
            DispenseAnalysisInfo result = new DispenseAnalysisInfo();
            var channel = this.driverconfig.Channels.ChannelSet.First(s => s.CanisterId == canisterid&&s.PumpModel==pmode);
            result.TaskId = taskid;
            result.CanisterId = channel.CanisterId;
            result.PosId = channel.Pos;
            result.ChannelId = channel.ChannelId;
            result.PumpModel = channel.PumpModel;
            result.ComponentCode = colorcode;
            result.PreferredAmount = amount;
            result.DispenserAmount = 0;
            result.CurrentAmount = amount;
            // Pump model 1 converts the amount by calibration; any other model uses bigstep as
            // given. For example, pmode 2 with bigstep 3 gives 3 steps, whatever the amount.
            result.DispenserSteps = pmode == 1 ? channel.GetStepsByCalibration(amount) : bigstep;
            // Speeds follow the final step count, so they reflect whichever branch set the steps.
            var speedset = channel.GetSpeedsByStep(result.DispenserSteps);
            result.UpSpeed = speedset.Key;
            result.DownSpeed = speedset.Value;
            return result;
        }
    }
}
