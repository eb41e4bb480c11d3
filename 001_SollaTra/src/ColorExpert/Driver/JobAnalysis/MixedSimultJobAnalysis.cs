/*
 * Builds calibration, verification, dispense, purge and preparation results for a dispenser whose
 * pump model is decided by each canister's PumpSeries, and matches channels by canister and model
 * only, never by position. Canisters outside series 2 and 3 always use model 2, and series 2
 * chooses the model from the amount. Series 3 takes the job's model for calibration and
 * verification; when dispensing, it uses model 1 if the amount selects it and otherwise splits the
 * amount across models 2 and 3. Each Analysis method rebuilds one result property from the shared
 * DispenserConfig, and dispense entries come from CreateDispenseAnalysis with an explicitly given
 * model. Each public job method catches and logs exceptions and reports failure as false or null.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;

namespace SollaTra.ColorExpert.Driver.JobAnalysis {
    /// <summary>
    /// 混合模式
    /// </summary>
    internal class MixedSimultJobAnalysis : IDispenserJobAnalysis {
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

        public MixedSimultJobAnalysis(DispenserConfig config) {
            this.driverconfig = config;
        }

        #region Calibrator

        public bool AnalysisCalibratorJob(CalibratorJob job) {
            bool calbool = false;
            try {
                this.CalibratorAnalysisInfo = new CheckData();
                // An unknown CanisterId makes First throw, so the method logs and returns false
                // with CalibratorAnalysisInfo holding only defaults.
                CanisterConfig can = this.driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == job.CanisterId);

                // Series other than 2 or 3 give model 2 whatever the amount; series 3 uses
                // job.PumpModel as given; series 2 asks GetPumpModel with canister and amount.
                int pumpmodel = (can.PumpSeries != 2 && can.PumpSeries != 3) ? 2 : (can.PumpSeries == 3 ? job.PumpModel : this.driverconfig.Canisters.GetPumpModel(job.CanisterId, job.PreferredAmount));
                // Position plays no part: the first channel with this canister and model is used.
                ChannelConfig channel = this.driverconfig.Channels.ChannelSet.First(s => s.CanisterId == job.CanisterId && s.PumpModel == pumpmodel);
                PumpTypeConfig pumptype = this.driverconfig.PumpTypes.PumpTypeSet.First(s => s.TypeCode == channel.PumpType);

                this.CalibratorAnalysisInfo.ChannelId = channel.ChannelId;
                this.CalibratorAnalysisInfo.Amount = job.PreferredAmount;

                // A positive RequenstStep is used as given; otherwise steps are derived from the
                // amount, with halves rounded to even.
                if (job.RequenstStep <= 0) {
                    double singlestep = pumptype.GetSingleStepVolume(pumpmodel);
                    this.CalibratorAnalysisInfo.Step = (int)Math.Round(this.CalibratorAnalysisInfo.Amount / singlestep, 0);
                    if (this.driverconfig.SuckBackMoto == 1) {
                        // A channel's own SuckBackStep wins when positive, else the global one;
                        // zero from both adds nothing.
                        int suckbackstep = channel.SuckBackStep > 0 ? channel.SuckBackStep : this.driverconfig.Channels.SuckBackStep;
                        if (suckbackstep > 0) {
                            // Series 2 converts suck-back steps through the model-1 step volume,
                            // while every other series uses the fixed factor 0.0011044. For
                            // example, 30 suck-back steps with singlestep 0.0055 add round(30 ×
                            // 0.0011044 / 0.0055) = round(6.02) = 6 steps.
                            this.CalibratorAnalysisInfo.Step += can.PumpSeries != 2 ? (int)Math.Round(suckbackstep * 0.0011044 / singlestep) : (int)Math.Round(suckbackstep * pumptype.GetSingleStepVolume(1) / singlestep);
                        }
                    }
                }
                else {
                    this.CalibratorAnalysisInfo.Step = job.RequenstStep;
                }

                // Amounts below DiffVolume always run at DiffSpeed, even for density jobs; larger
                // amounts use step-based speeds or AutoDensitySpeed.
                if (this.CalibratorAnalysisInfo.Amount >= this.driverconfig.Channels.DiffVolume) {
                    if (!job.IsDensity) {
                        // channel.PumpModel equals pumpmodel here because of the channel filter.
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
                CanisterConfig can = this.driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == job.CanisterId);
                // Uses the calibration model rule, so series 3 verification runs on the model the
                // job names instead of splitting the amount.
                int pumpmodel = (can.PumpSeries != 2 && can.PumpSeries != 3) ? 2 : (can.PumpSeries == 3 ? job.PumpModel : this.driverconfig.Canisters.GetPumpModel(job.CanisterId, job.PreferredAmount));
                // One entry with an empty component code; false comes only from an exception.
                this.DispenseAnalysisInfos.Add(this.CreateDispenseAnalysis(job.CanisterId, pumpmodel, "", job.PreferredAmount));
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
                    CanisterConfig can = this.driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == ingred.CanisterId);
                    // Canisters outside series 2 and 3 dispense the whole amount on model 2.
                    if (can.PumpSeries != 2 && can.PumpSeries != 3) {
                        this.DispenseAnalysisInfos.Add(this.CreateDispenseAnalysis(ingred.CanisterId, 2, ingred.ComponentCode, ingred.PreferredAmount));
                    }
                    else {
                        int pumpmodel = this.driverconfig.Canisters.GetPumpModel(ingred.CanisterId, ingred.PreferredAmount);
                        // Series 2 always gets one entry on the amount-selected model; series 3
                        // does too when that model is 1.
                        if (pumpmodel == 1 || can.PumpSeries == 2) {
                            this.DispenseAnalysisInfos.Add(this.CreateDispenseAnalysis(ingred.CanisterId, pumpmodel, ingred.ComponentCode, ingred.PreferredAmount));
                        }
                        else {
                            //分配比例
                            KeyValuePair<double, double> amounts = CommUtility.ComputeUpAndDownAmount(this.driverconfig, ingred.CanisterId, 0, ingred.PreferredAmount);
                            // For series 3 with a model other than 1, Key goes to model 2 and
                            // Value to model 3, and a part of 0 or less adds no entry; e.g. a
                            // split of 4.0 and 0.0 gives a single model-2 entry.
                            if (amounts.Key > 0) {
                                this.DispenseAnalysisInfos.Add(this.CreateDispenseAnalysis(ingred.CanisterId, 2, ingred.ComponentCode, amounts.Key));
                            }
                            if (amounts.Value > 0) {
                                this.DispenseAnalysisInfos.Add(this.CreateDispenseAnalysis(ingred.CanisterId, 3, ingred.ComponentCode, amounts.Value));
                            }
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
                foreach (ChannelConfig cc in pugchannels) {
                    CanisterConfig canister = this.driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == cc.CanisterId);
                    // Only series 2 and 3 canisters keep just the channels whose model matches the
                    // one their purge amount selects; other canisters purge through every channel
                    // GetCanPugureChannels returns.
                    if (canister.PumpSeries == 2 || canister.PumpSeries == 3) {
                        double pugamount = cc.PurgeAmount > 0 ? cc.PurgeAmount : this.driverconfig.Channels.PurgeAmount;
                        int pumpmodel = this.driverconfig.Canisters.GetPumpModel(cc.CanisterId, pugamount);
                        if (cc.PumpModel != pumpmodel) {
                            continue;
                        }
                    }
                    // The purge record is built from the channel alone; the purge amount only
                    // serves the model check.
                    this.PurgeAnalysisInfos.Add(CommUtility.CreatePurgeAnalysis(this.driverconfig, cc));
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
                // Fills the job in place with enabled canisters (Disabled != 1) whose
                // ComponentCode is requested, then the distinct positions of those canisters'
                // channels.
                job.CanisterIdSet = this.driverconfig.Canisters.CanisterSet.Where(s => ((s.Disabled != 1) && (job.ComponentCodeSet.Contains(s.ComponentCode)))).Select(s => s.CanisterId).ToList();
                job.PosIdSet = this.driverconfig.Channels.ChannelSet.Where(s => job.CanisterIdSet.Contains(s.CanisterId)).Select(s => s.Pos).Distinct().ToList();
                // True only when at least one position was found.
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

        /// <summary>
        /// Takes the model from the caller instead of deriving it from the amount, so each split
        /// part lands on the model AnalysisDispenseJob chose; First throws when the canister has no
        /// channel of that model.
        /// </summary>
        private DispenseAnalysisInfo CreateDispenseAnalysis(int canisterid, int pumpmodel, string colorcode, double amount) {
            DispenseAnalysisInfo info = new DispenseAnalysisInfo();
            ChannelConfig channel = this.driverconfig.Channels.ChannelSet.First(s => s.CanisterId == canisterid && s.PumpModel == pumpmodel);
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
            // Steps come from the channel's calibration, and speeds are then looked up from those
            // steps, so steps must be set first.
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
