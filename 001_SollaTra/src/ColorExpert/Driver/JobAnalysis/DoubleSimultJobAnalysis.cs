/*
 * Turns calibration, verification, dispense, purge and preparation jobs into per-channel analysis
 * records for a dispenser. Channels are chosen by canister and pump model, and also by position
 * when a canister spans several positions. Each Analysis method rebuilds one result property
 * (CalibratorAnalysisInfo, DispenseAnalysisInfos or PurgeAnalysisInfos) from the shared
 * DispenserConfig and reports success as a bool; on false that property may hold an empty or
 * partly filled result. Dispense and verify entries both come from CreateDispenseAnalysis, which
 * picks the pump model from the amount and fills steps and speeds from the channel's calibration.
 * Each public job method catches every exception, logs it through CommUtility.WriteErrorLog and
 * returns false or null instead of throwing.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;

namespace SollaTra.ColorExpert.Driver.JobAnalysis {
    /// <summary>
    /// 双动力模式
    /// </summary>
    internal class DoubleSimultJobAnalysis : IDispenserJobAnalysis {
        /// <summary>
        /// Source of canister, channel, pump type and speed settings for every method; assigned
        /// once in the constructor and only read afterwards.
        /// </summary>
        private DispenserConfig driverconfig;

        #region Properties

        public int CurrentPosId { get; set; }
        /// <summary>
        /// Reset to 0 by AnalysisDispenseJob whenever a new dispense list is built; no other code
        /// in this class reads or changes it.
        /// </summary>
        public int CurrentIndex { get; set; }
        public CheckData CalibratorAnalysisInfo { get; private set; }
        public List<DispenseAnalysisInfo> DispenseAnalysisInfos { get; private set; }
        public List<PurgeAnalysisInfo> PurgeAnalysisInfos { get; private set; }

        #endregion

        public DoubleSimultJobAnalysis(DispenserConfig config) {
            this.driverconfig = config;
        }

        #region Calibrator

        public bool AnalysisCalibratorJob(CalibratorJob job) {
            bool calbool = false;
            try {
                this.CalibratorAnalysisInfo = new CheckData();

                // The pump model is chosen from both the canister and the requested amount, and
                // the channel below must carry exactly that model.
                int pumpmodel = this.driverconfig.Canisters.GetPumpModel(job.CanisterId, job.PreferredAmount);
                // Position is matched only when the job spans several positions; otherwise the
                // first channel with this canister and model is taken. If none matches, First
                // throws, the catch logs it and false is returned with CalibratorAnalysisInfo
                // holding only defaults.
                ChannelConfig channel = this.driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterId &&
                s.PumpModel == pumpmodel && (job.IsManyPos ? s.Pos == job.PosId : true));
                PumpTypeConfig pumptype = this.driverconfig.PumpTypes.PumpTypeSet.First(s => s.TypeCode == channel.PumpType);

                this.CalibratorAnalysisInfo.ChannelId = channel.ChannelId;
                this.CalibratorAnalysisInfo.Amount = job.PreferredAmount;

                // A positive RequenstStep is used as given; zero or negative means the step count
                // is derived from the amount.
                if (job.RequenstStep <= 0) {
                    double singlestep = pumptype.GetSingleStepVolume(pumpmodel);
                    // Math.Round without a mode rounds halves to even, e.g. 1.0 / 0.01 gives 100
                    // steps, while a quotient of exactly 2.5 gives 2.
                    this.CalibratorAnalysisInfo.Step = (int)Math.Round(this.CalibratorAnalysisInfo.Amount / singlestep, 0);
                    // With suck-back enabled, its steps are added on top. For model 2 they are
                    // converted through volume: SuckBackStep 20, model-1 step volume 0.002 and
                    // model-2 step volume 0.01 add round(20 × 0.002 / 0.01) = 4 steps, while other
                    // models add SuckBackStep unchanged.
                    if (this.driverconfig.SuckBackMoto == 1) {
                        if (pumpmodel == 2) {
                            double singleuteststep = pumptype.GetSingleStepVolume(1);
                            this.CalibratorAnalysisInfo.Step += (int)Math.Round(this.driverconfig.Channels.SuckBackStep * singleuteststep / singlestep);
                        }
                        else {
                            this.CalibratorAnalysisInfo.Step += this.driverconfig.Channels.SuckBackStep;
                        }
                    }
                }
                else {
                    this.CalibratorAnalysisInfo.Step = job.RequenstStep;
                }

                // Amounts below DiffVolume always run at DiffSpeed in both directions, even for
                // density jobs; larger amounts take speeds looked up by step count, or
                // AutoDensitySpeed for density jobs. channel.PumpModel equals pumpmodel here
                // because of the channel filter.
                if (this.CalibratorAnalysisInfo.Amount >= this.driverconfig.Channels.DiffVolume) {
                    if (!job.IsDensity) {
                        KeyValuePair<int, int> speeds = pumptype.GetSpeedsByStep(this.CalibratorAnalysisInfo.Step, channel.PumpModel);
                        this.CalibratorAnalysisInfo.UpSpeed = speeds.Key;
                        this.CalibratorAnalysisInfo.DownSpeed = speeds.Value;
                    }
                    else {
                        this.CalibratorAnalysisInfo.UpSpeed = this.driverconfig.AutoDensitySpeed;
                        this.CalibratorAnalysisInfo.DownSpeed = this.driverconfig.AutoDensitySpeed;
                    }
                }
                else {
                    this.CalibratorAnalysisInfo.UpSpeed = this.driverconfig.Channels.DiffSpeed;
                    this.CalibratorAnalysisInfo.DownSpeed = this.driverconfig.Channels.DiffSpeed;
                }
                calbool = true;
            }
            catch (Exception ex) {
                CommUtility.WriteErrorLog(ex);
            }
            return calbool;
        }

        #endregion

        #region Dispense

        public bool AnalysisVerifyJob(CalibratorJob job) {
            bool verbool = false;
            try {
                this.DispenseAnalysisInfos = new List<DispenseAnalysisInfo>();
                // Verification builds a single entry with an empty component code from the
                // calibration job's canister, position and amount, so false comes only from an
                // exception.
                this.DispenseAnalysisInfos.Add(this.CreateDispenseAnalysis(job.IsManyPos, job.CanisterId, job.PosId, "", job.PreferredAmount));
                verbool = this.DispenseAnalysisInfos.Count > 0;
            }
            catch (Exception ex) {
                CommUtility.WriteErrorLog(ex);
            }
            return verbool;
        }

        public bool AnalysisDispenseJob(DispenseJob job) {
            bool disbool = false;
            try {
                this.DispenseAnalysisInfos = new List<DispenseAnalysisInfo>();
                // CurrentIndex restarts at 0 together with the freshly built list.
                this.CurrentIndex = 0;
                List<ColorIngredient> ingredients = CommUtility.SetDispenseJobBySimult(this.driverconfig, ref job);
                foreach (ColorIngredient ingred in ingredients) {
                    // Single-position ingredients get one entry with position 0, which
                    // CreateDispenseAnalysis ignores when ismanypos is false; multi-position
                    // ingredients get one entry per position/amount pair from SpitAmountByManyPos.
                    if (!ingred.IsManyPos) {
                        this.DispenseAnalysisInfos.Add(this.CreateDispenseAnalysis(false, ingred.CanisterId, 0, ingred.ComponentCode, ingred.PreferredAmount));
                    }
                    else {
                        //将容量分到每个机头上
                        foreach (KeyValuePair<int, double> aminfo in CommUtility.SpitAmountByManyPos(this.driverconfig, ingred.CanisterId, ingred.PreferredAmount)) {
                            this.DispenseAnalysisInfos.Add(this.CreateDispenseAnalysis(true, ingred.CanisterId, aminfo.Key, ingred.ComponentCode, aminfo.Value));
                        }
                    }
                }
                // An exception part way leaves DispenseAnalysisInfos holding the entries built so
                // far while the method returns false.
                disbool = this.DispenseAnalysisInfos.Count > 0;
                if (disbool) {
                    // Sorting runs only on a non-empty list and replaces it with the list
                    // SetAnalysisInfosSort returns.
                    this.DispenseAnalysisInfos = CommUtility.SetAnalysisInfosSort(this.DispenseAnalysisInfos, this.driverconfig);
                }
            }
            catch (Exception ex) {
                CommUtility.WriteErrorLog(ex);
            }
            return disbool;
        }

        #endregion

        #region Maintence

        public bool AnalysisPurgeJob(MaintenanceJob job) {
            bool pugbool = false;
            try {
                this.PurgeAnalysisInfos = new List<PurgeAnalysisInfo>();
                List<ChannelConfig> pugchannels = CommUtility.GetCanPugureChannels(this.driverconfig, job.CanisterIds);
                foreach (ChannelConfig channel in pugchannels) {
                    // A channel's own PurgeAmount wins when positive, else the global one. The
                    // channel is kept only if its pump model is the one that amount selects, so a
                    // canister purges only through its matching-model channels.
                    double pugamount = channel.PurgeAmount > 0 ? channel.PurgeAmount : this.driverconfig.Channels.PurgeAmount;
                    int pumpmodel = this.driverconfig.Canisters.GetPumpModel(channel.CanisterId, pugamount);
                    if (channel.PumpModel == pumpmodel) {
                        // The purge record is built from the channel alone; pugamount only serves
                        // the model check above.
                        this.PurgeAnalysisInfos.Add(CommUtility.CreatePurgeAnalysis(this.driverconfig, channel));
                    }
                }
                pugbool = this.PurgeAnalysisInfos.Count > 0;
            }
            catch (Exception ex) {
                CommUtility.WriteErrorLog(ex);
            }
            return pugbool;
        }

        #endregion

        #region Check

        public bool AnalysisPrepareJob(DispensePrepareJob job) {
            bool priparebool = false;
            try {
                // Fills the job in place: CanisterIdSet gets each canister not marked Disabled ==
                // 1 whose ComponentCode is requested, and PosIdSet gets the distinct positions of
                // those canisters' channels. For example, channels at positions 1, 1 and 2 give
                // [1, 2].
                job.CanisterIdSet = this.driverconfig.Canisters.CanisterSet.Where(s => ((s.Disabled != 1) && (job.ComponentCodeSet.Contains(s.ComponentCode)))).Select(s => s.CanisterId).ToList();
                job.PosIdSet = this.driverconfig.Channels.ChannelSet.Where(s => job.CanisterIdSet.Contains(s.CanisterId)).Select(s => s.Pos).Distinct().ToList();
                // True only when at least one position was found; unknown or fully disabled
                // component codes give false.
                priparebool = (job.PosIdSet != null && job.PosIdSet.Count > 0);
            }
            catch (Exception ex) {
                CommUtility.WriteErrorLog(ex);
            }
            return priparebool;
        }

        public MaintenanceJob CheckIsNeedAddingColor(DispenseJob djob) {
            MaintenanceJob needjob = null;
            try {
                // The flagged canister IDs become the AddingColor job's CanisterIds; an empty list
                // or an exception yields null.
                List<int> managamount = CommUtility.CheckAmountBySimult(this.driverconfig, djob);
                if (managamount.Count > 0) {
                    needjob = new MaintenanceJob() {
                        DispenserCode = djob.DispenserCode,
                        JobType = JobType.AddingColor,
                        CanisterIds = managamount.ToArray(),
                    };
                }
            }
            catch (Exception ex) {
                CommUtility.WriteErrorLog(ex);
            }
            return needjob;
        }

        #endregion

        #region Private

        private DispenseAnalysisInfo CreateDispenseAnalysis(bool ismanypos, int canisterid, int posid, string colorcode, double amount) {
            DispenseAnalysisInfo info = new DispenseAnalysisInfo();
            // The pump model is derived again from the amount, so each split part of a
            // multi-position ingredient picks its own model.
            int pumpmodel = this.driverconfig.Canisters.GetPumpModel(canisterid, amount);
            // Same channel rule as calibration; a missing channel throws and aborts the whole
            // analysis through the caller's catch.
            ChannelConfig channel = this.driverconfig.Channels.ChannelSet.First(s =>
                s.CanisterId == canisterid && s.PumpModel == pumpmodel && (ismanypos ? s.Pos == posid : true));
            info.CanisterId = channel.CanisterId;
            info.PosId = channel.Pos;
            info.ChannelId = channel.ChannelId;
            info.PumpModel = channel.PumpModel;
            info.ComponentCode = colorcode;
            info.PreferredAmount = amount;
            // Each entry starts with nothing dispensed and CurrentAmount equal to the requested
            // amount.
            info.DispenserAmount = 0;
            info.CurrentAmount = amount;
            // Steps come from the channel's calibration for this amount, and the speeds below are
            // looked up from those steps, so steps must be set first.
            info.DispenserSteps = channel.GetStepsByCalibration(amount);
            // Channel values of 0 or less fall back to the global ExtraSteps and HomeSteps.
            info.ExtraSteps = channel.ExtraSteps > 0 ? channel.ExtraSteps : this.driverconfig.Channels.ExtraSteps;
            info.HomeSteps = channel.HomeSteps > 0 ? channel.HomeSteps : this.driverconfig.Channels.HomeSteps;
            KeyValuePair<int, int> speeds = channel.GetSpeedsByStep(info.DispenserSteps);
            info.UpSpeed = speeds.Key;
            info.DownSpeed = speeds.Value;
            return info;
        }

        #endregion
    }
}
