/*
 * Static helpers for a colorant dispenser driver. They check canister levels, maintenance timing
 * and purge timing against a DispenserConfig. They validate dispense, purge, refill and
 * single-position jobs before they run. They also parse fixed-position text replies from the
 * dispenser controller into numbers, parameter objects and error texts. The validators report
 * problems as a language key plus detail, or as a comma list, and an empty result means the job
 * may go ahead. During dispensing, WeighingTreatment and AnalysisBackStepCmd update the shared
 * ColorIngredient and CanisterConfig objects in place, while CalculateSurplus and
 * AnalysisRepairAmount turn a weight shortfall into the next top-up volume and repair status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using SollaTra.Common;
using SollaTra.Common.Utility;
using SollaTra.ColorExpert.LanguageKeys;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.JobAnalysis;

namespace SollaTra.ColorExpert.Driver.DispenserManage
{
    /// <summary>
    /// The class holds no state of its own. Every method works on the config, job and analysis
    /// objects passed in, and several change those objects directly, so callers see canister and
    /// ingredient amounts move as a side effect.
    /// </summary>
    internal class DriverCommon
    {
        //检测是否需要提示保养配方机
        public static bool CheckMaintenance(DispenserConfig driverconfig)
        {
            bool checkstate = false;
            // MaintenanceInterval is in hours, and zero or a negative value turns the reminder
            // off. Example: an interval of 720 with the last maintenance 800 hours ago gives 800
            // >= 720, so the result is true.
            if (driverconfig.MaintenanceInterval > 0)
            {
                checkstate = (DateTime.Now - driverconfig.MaintenanceTime).TotalHours >= driverconfig.MaintenanceInterval;
            }
            return checkstate;
        }
        //检测低液位液瓶，返回结果不为空字符串，表示提示
        public static string CheckCanisterLevel(DispenserConfig driverconfig)
        {
            // Only enabled canisters that have a colorant code count. Each low one becomes
            // "code(id)", so canister 5 holding code X below its WarnLevel yields "X(5)". An empty
            // string means nothing is low.
            var lowerlist = driverconfig.Canisters.CanisterSet.Where(s => s.Disabled != 1 && !string.IsNullOrEmpty(s.ComponentCode) && s.CurrentAmount < s.WarnLevel).Select(s => s.ComponentCode + "(" + s.CanisterId + ")").ToList();
            return string.Join(",", lowerlist);
        }
        //检测智能排废，返回结果为真，表示需要排废
        public static bool CheckSmartPugure(DispenserConfig driverconfig)
        {
            bool checkstate = false;
            // Purging is considered only when Purge is non-zero. It is never considered for a
            // DoubleCarDispense machine whose Semiautomatic is 1.
            if (driverconfig.Purge != 0 && (driverconfig.DispenserType != DispenserType.DoubleCarDispense || driverconfig.Semiautomatic != 1))
            {
                if (driverconfig.Canisters != null && driverconfig.Channels != null)
                {
                    foreach (CanisterConfig can in driverconfig.Canisters.CanisterSet)
                    {
                        // Disabled canisters, canisters with no colorant, and canisters below
                        // MinLevel are skipped, so the answer never asks to purge from a canister
                        // under its minimum.
                        if (can.Disabled == 1 || string.IsNullOrEmpty(can.ComponentCode) || can.CurrentAmount < can.MinLevel) continue;
                        foreach (ChannelConfig ccf in driverconfig.Channels.ChannelSet.Where(s => s.CanisterId == can.CanisterId))
                        {
                            double hours = (DateTime.Now - ccf.LastDispenseTime).TotalHours;
                            // A channel's own PurgeInterval wins when it is positive; otherwise
                            // the channel-set default applies. Example: a last dispense 30 hours
                            // ago, a channel interval of 0 and a default of 24 give 30 >= 24, so
                            // the result is true.
                            double purgeinterval = ccf.PurgeInterval > 0 ? ccf.PurgeInterval : driverconfig.Channels.PurgeInterval;
                            if (hours >= purgeinterval)
                            {
                                // The first overdue channel settles the answer, and later
                                // canisters are not examined.
                                checkstate = true;
                                return checkstate;
                            }
                        }
                    }
                }
            }
            return checkstate;
        }
        //通过位置获取液瓶编号，未找到对应位置时，取第一个液瓶
        public static int GetCanisterIdByPos(DispenserConfig driverconfig, int pos)
        {
            int canisterid = 0;
            // Pos is matched against channel positions. When none matches, the first canister in
            // the set is used, and an empty canister list makes that index access throw.
            ChannelConfig ccf = driverconfig.Channels.ChannelSet.FirstOrDefault(s => s.Pos == pos);
            if (ccf != null)
            {
                canisterid = ccf.CanisterId;
            }
            else
            {
                canisterid = driverconfig.Canisters.CanisterSet[0].CanisterId;
            }
            return canisterid;
        }
        //获取补液的瓶号
        public static List<int> GetNeedAddingCanisters(DispenserConfig driverconfig, bool isall)
        {
            // The candidates are enabled canisters with a colorant code. When isall is true every
            // candidate is returned; otherwise only those whose CurrentAmount is under WarnLevel.
            var canlist = driverconfig.Canisters.CanisterSet.Where(s => s.Disabled != 1 && !string.IsNullOrEmpty(s.ComponentCode));
            if (!isall)
            {
                canlist = canlist.Where(s => s.CurrentAmount < s.WarnLevel);
            }
            return canlist.Select(s => s.CanisterId).ToList();
        }
        //获取可排废的瓶号
        public static int[] GetCanPugureCanisters(DispenserConfig driverconfig, bool issmart)
        {
            // Candidates are enabled canisters that have a colorant and sit at or above MinLevel,
            // so a purge can still draw from them.
            List<int> result = driverconfig.Canisters.CanisterSet.Where(s => s.Disabled != 1 && !string.IsNullOrEmpty(s.ComponentCode) && s.CurrentAmount >= s.MinLevel).Select(s => s.CanisterId).ToList();
            if (issmart)
            {
                List<int> list = new List<int>();
                // In smart mode only canisters with at least one overdue channel survive, using
                // the same interval fallback as CheckSmartPugure. The result then follows channel
                // order rather than canister order.
                foreach (ChannelConfig ccf in driverconfig.Channels.ChannelSet.Where(s => result.Contains(s.CanisterId)).ToList())
                {
                    double hours = (DateTime.Now - ccf.LastDispenseTime).TotalHours;
                    double purgeinterval = ccf.PurgeInterval > 0 ? ccf.PurgeInterval : driverconfig.Channels.PurgeInterval;
                    if (hours >= purgeinterval)
                    {
                        list.Add(ccf.CanisterId);
                    }
                }
                // A canister wired to several overdue channels would otherwise appear once per
                // channel.
                result = list.Distinct().ToList();
            }
            return result.ToArray();
        }
        //检测调色是否能正常进行
        public static KeyValuePair<string, string> CheckDispenseJob(DispenserConfig driverconfig, DispenseJob job, List<DispenseAnalysisInfo> analysiss)
        {
            // A default pair has a null key, and returning it untouched means every check passed.
            // Otherwise the key is a DriverValidKeys message and the value names the colorant or
            // canister at fault.
            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>();
            //检查配方的色剂组分是否有对应液瓶、色剂及有效的加液量
            foreach (ColorIngredient ci in job.SubJobs[0].ColorIngredients)
            {
                // Each ingredient of the first sub-job needs a canister id above zero, a colorant
                // code, and a positive, non-NaN amount. The first failure returns at once.
                if (ci.CanisterId <= 0)
                {
                    kvp = new KeyValuePair<string, string>(DriverValidKeys.ComponentIdNoFindCanister, ci.DisplayComponentCode);
                    return kvp;
                }
                if (string.IsNullOrEmpty(ci.ComponentCode))
                {
                    kvp = new KeyValuePair<string, string>(DriverValidKeys.CanisterColorantNull, ci.CanisterId.ToString());
                    return kvp;
                }
                if (ci.PreferredAmount <= 0 || double.IsNaN(ci.PreferredAmount))
                {
                    kvp = new KeyValuePair<string, string>(DriverValidKeys.BelowMinimumVolume, ci.DisplayComponentCode);
                    return kvp;
                }
            }
            // Later sub-jobs are checked only when there are several sub-jobs, the first has
            // IsFirstSubJob set, and the job is not Integrated. An ingredient with a code passes
            // when some canister holds that code; one without a code passes when its canister id
            // exists.
            if (job.SubJobs.Count > 1 && job.SubJobs[0].IsFirstSubJob && !job.Integrated) //分色调色，检测后续子任务的色剂是否可用。
            {
                for (int i = 1; i < job.SubJobs.Count; i++)
                {
                    foreach (ColorIngredient ci in job.SubJobs[i].ColorIngredients)
                    {
                        // The amount is tested before the colorant. A zero or NaN amount therefore
                        // reports BelowMinimumVolume even when the colorant is also missing.
                        if (ci.PreferredAmount <= 0 || double.IsNaN(ci.PreferredAmount))
                        {
                            kvp = new KeyValuePair<string, string>(DriverValidKeys.BelowMinimumVolume, ci.DisplayComponentCode);
                            return kvp;
                        }
                        if (!string.IsNullOrEmpty(ci.ComponentCode))
                        {
                            // Exists compares the exact code string, and the first colorant with
                            // no matching canister ends the check.
                            if (driverconfig.Canisters.CanisterSet.Exists(s => s.ComponentCode == ci.ComponentCode)) { continue; }
                            kvp = new KeyValuePair<string, string>(DriverValidKeys.ComponentIdNoFindCanister, ci.DisplayComponentCode);
                            return kvp;
                        }
                        else
                        {
                            if (!driverconfig.Canisters.CanisterSet.Exists(s => s.CanisterId == ci.CanisterId))
                            {
                                kvp = new KeyValuePair<string, string>(DriverValidKeys.CanisterColorantNull, ci.CanisterId.ToString());
                                return kvp;
                            }
                        }
                    }
                }
            }
            //判断液瓶里的液量是否够用。
            foreach (int cid in analysiss.Select(s => s.CanisterId).Distinct().ToList())
            {
                // Planned amounts are summed per canister across all analysis entries and rounded
                // to three places. First throws if an entry names a canister absent from the
                // config.
                CanisterConfig cc = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == cid);
                double Number = Math.Round(analysiss.Where(s => s.CanisterId == cid).Sum(s => s.CurrentAmount), 3);
                // The usable span, MaxLevel minus MinLevel, is tested before the current stock, so
                // a demand no full canister could meet gets the max-level key. Example: max 1000,
                // min 100, current 300 and a need of 250. The span 900 passes, but 200 < 250 fails
                // with the current-level key.
                if (Math.Round(cc.MaxLevel - cc.MinLevel, 3) < Number)
                {
                    kvp = new KeyValuePair<string, string>(DriverValidKeys.DispenserAmountExceedMaxLevel, cc.ComponentCode);
                    // Only the first short canister is reported; break leaves the loop holding
                    // that pair.
                    break;
                }
                if (Math.Round(cc.CurrentAmount - cc.MinLevel, 3) < Number)
                {
                    kvp = new KeyValuePair<string, string>(DriverValidKeys.DispenserAmountExceedCurrentLevl, cc.ComponentCode);
                    break;
                }
            }
            return kvp;
        }
        //检测排废是否能正常进行
        public static KeyValuePair<string, string> CheckPurgeJob(DispenserConfig driverconfig, List<PurgeAnalysisInfo> analysiss)
        {
            // Same contract as CheckDispenseJob: a default pair with a null key means the purge
            // may run.
            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>();
            foreach (PurgeAnalysisInfo pai in analysiss)
            {
                // Each entry needs a positive, non-NaN PurgeAmount, and the canister id is the
                // reported detail.
                if (pai.PurgeAmount <= 0 || double.IsNaN(pai.PurgeAmount))
                {
                    kvp = new KeyValuePair<string, string>(DriverValidKeys.BelowMinimumVolume, pai.CanisterId.ToString());
                    break;
                }
                // First throws if an entry names an unknown canister. The headroom is
                // CurrentAmount minus MinLevel, left unrounded.
                CanisterConfig cc = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == pai.CanisterId);
                double NowNumber = cc.CurrentAmount - cc.MinLevel;
                // All entries for the same canister are summed. Two purges of 30 on a canister
                // with 50 above MinLevel fail (50 < 60), even though each alone would fit. The sum
                // is recomputed for every entry of that canister.
                double Number = Math.Round(analysiss.Where(s => s.CanisterId == pai.CanisterId).Sum(s => s.PurgeAmount), 3);
                if (NowNumber < Number)
                {
                    kvp = new KeyValuePair<string, string>(DriverValidKeys.PurgeAmountExceedAllowLevel, pai.CanisterId.ToString());
                    break;
                }
            }
            return kvp;
        }
        //检测补液是否能正常进行
        public static string CheckAddingColorJob(DispenserConfig driverconfig, MaintenanceJob job)
        {
            List<int> error = new List<int>();
            int[] canisterids = job.CanisterIds;
            // A missing or empty id list means every enabled canister is to be refilled.
            if (canisterids == null || canisterids.Length == 0) canisterids = driverconfig.Canisters.CanisterSet.Where(s => s.Disabled != 1).Select(s => s.CanisterId).ToArray();
            foreach (int id in canisterids)
            {
                CanisterConfig cc = driverconfig.Canisters.CanisterSet.FirstOrDefault(s => s.CanisterId == id);
                // Ids that are unknown, disabled or without a colorant are collected. The
                // comma-joined result is empty when every canister can be refilled.
                if (cc == null || cc.Disabled == 1 || string.IsNullOrEmpty(cc.ComponentCode)) { error.Add(id); }
            }
            return string.Join(",", error);
        }
        //验证液瓶号
        public static int CheckCanisterToPositionJob(DispenserConfig driverconfig, SingleDebugJob job)
        {
            // Returns -1 for an unknown or disabled canister, or for one with no channel.
            // Otherwise it returns the Pos of the first channel bound to that canister.
            int position = -1;
            CanisterConfig cc = driverconfig.Canisters.CanisterSet.FirstOrDefault(s => s.CanisterId == job.CanisterId);
            if (cc != null && cc.Disabled != 1)
            {
                ChannelConfig ccf = driverconfig.Channels.ChannelSet.FirstOrDefault(s => s.CanisterId == job.CanisterId);
                if (ccf != null) { position = ccf.Pos; }
            }
            return position;
        }
        //去掉命令开头和结尾的*#
        public static string ConvertCmd(string cmd, int lenth)
        {
            // Input shorter than 4 plus lenth returns "#". Otherwise the lenth characters after
            // the first are taken, so a 9-character command with lenth 5 yields characters 2
            // through 6.
            string result = "#";
            if (cmd.Length >= (4 + lenth))
            {
                result = cmd.Substring(1, lenth);
            }
            return result;
        }
        //解析版本命令返回值
        public static bool AnalysisVersionCmd(string versioncmd, string scmptypeconfig)
        {
            bool result = true;
            // Acceptance is the default. An empty configured type, an empty reply, or a reply that
            // is not exactly 21 characters all return true.
            if (!string.IsNullOrEmpty(scmptypeconfig) && !string.IsNullOrEmpty(versioncmd) && versioncmd.Length == 21)
            {
                //驱动ID值
                string cmptype = versioncmd.Substring(7, 4);
                // Replies carrying AZ00 or AT00 are accepted without comparison, as is an AZ04
                // reply when AZ05 is configured. Any other id must equal the configured type,
                // ignoring case.
                if (cmptype != "AZ00" && cmptype != "AT00")
                {
                    if (cmptype != "AZ04" || scmptypeconfig != "AZ05")
                        result = scmptypeconfig.Equals(cmptype, StringComparison.OrdinalIgnoreCase);
                }
            }
            return result;
        }
        //解析版本命令返回值
        public static int AnalysisVersionCmd(string versioncmd)
        {
            int result = 0;
            if (versioncmd.Length == 21)
            {
                // Reads three decimal digits starting at index 12 of a 21-character reply. Other
                // lengths give 0, and non-digits in that field make Convert.ToInt32 throw.
                result = Convert.ToInt32(versioncmd.Substring(12, 3));
            }
            return result;
        }
        //解析1A命令返回值
        public static int Analysis1ACmd(string srccmd)
        {
            int result = 0;
            // The reply must be longer than 10 characters with "1A" at index 4. The next four
            // characters are read as hex, so "00FF" gives 255; any other reply gives 0.
            if (srccmd.Length > 10 && srccmd.Substring(4, 2) == "1A")
            {
                result = int.Parse(srccmd.Substring(6, 4), System.Globalization.NumberStyles.HexNumber);
            }
            return result;
        }
        //解析传感器命令返回值
        public static void AnalysisSensorCmd(string sensorcmd, ref int sensorid, ref int sensorstate)
        {
            // The two decimal digits at index 4 pack the sensor and its state: 07 gives sensor 3
            // and state 1, 06 gives sensor 3 and state 0.
            int lightvalue = int.Parse(sensorcmd.Substring(4, 2));
            sensorid = lightvalue / 2;
            sensorstate = lightvalue % 2;
        }
        //解析当前空瓶返回值
        public static int AnalysisSGTCmd(string sgtcmd, DispenserConfig driverconfig)
        {
            // The position field starts at index 4. It is two digits when PosCount is under 100
            // and three otherwise, and int.Parse throws on non-digits.
            int leng = driverconfig.PosCount < 100 ? 2 : 3;
            return int.Parse(sgtcmd.Substring(4, leng));
        }
        //解析液瓶返回值
        public static Dictionary<int, int> AnalysisSPCCmd(string spccmd)
        {
            Dictionary<int, int> dic = new Dictionary<int, int>();
            if (spccmd.Length > 7)
            {
                // The payload lies between four leading and three trailing characters. It is read
                // as consecutive three-digit counts, one per position starting at 1, and
                // characters left over past a multiple of three are ignored.
                string sval = spccmd.Substring(4, spccmd.Length - 7);
                int nval = sval.Length / 3;
                for (int i = 0; i < nval; i++)
                {
                    int ival = int.Parse(sval.Substring(i * 3, 3));
                    // Zero counts are dropped, so the payload "005000120" yields {1: 5, 3: 120}.
                    if (ival > 0)
                    {
                        dic.Add(i + 1, ival);
                    }
                }
            }
            return dic;
        }
        //解析是否完成命令返回值
        public static KeyValuePair<int, ColorIngredient> AnalysisSTCCmd(string stccmd, DispenserConfig driverconfig, DispenseJob job)
        {
            // The pair (0, null) is returned when parsing fails or no channel or ingredient
            // matches. Errors are logged, not thrown.
            KeyValuePair<int, ColorIngredient> kvp = new KeyValuePair<int, ColorIngredient>(0, null);
            try
            {
                // A one-digit flag at index 4 is followed by the position number, which runs up to
                // the last three characters.
                int flag = int.Parse(stccmd.Substring(4, 1));
                int posid = int.Parse(stccmd.Substring(5, stccmd.Length - 8));
                // The position maps to its channel, and the channel's canister maps to an
                // ingredient of the first sub-job. First throws when either is missing, which
                // lands in the catch.
                ChannelConfig channel = driverconfig.Channels.ChannelSet.First(s => s.Pos == posid);
                ColorIngredient ingred = job.SubJobs[0].ColorIngredients.First(s => s.CanisterId == channel.CanisterId);
                kvp = new KeyValuePair<int, ColorIngredient>(flag, ingred);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return kvp;
        }
        //称量正常后的数据处理
        public static WeighingResult WeighingTreatment(double weight, bool wstate, DispenserConfig driverconfig, ColorIngredient ingred)
        {
            WeighingResult result = new WeighingResult();
            // IsQualified starts true and is cleared by any reading error, weight warning or
            // tolerance breach. IsRepair marks that a top-up round was evaluated.
            result.IsQualified = true;
            try
            {
                //实际称量值
                double actweighing = weight;
                //称量失败、读数为负、读数不大于上一次的称量值或读数为零时，按预估值处理
                if (!wstate || weight < 0 || (weight <= ingred.ActualWeighing && ingred.ActualWeighing > 0) ||
                    (weight == 0 && (ingred.PreRepairStatus != 0 || ingred.PreferredAmount > driverconfig.RepairAmount)))
                {
                    // A zero reading is rejected only while a top-up round is under way or when
                    // the requested amount exceeds RepairAmount. Zero is therefore accepted for a
                    // first-round dose no larger than RepairAmount.
                    CommUtility.WriteSystemLog("Read scale weighing error.");
                    result.IsQualified = false;
                    // A failed read gets ScaleWeightFailed and no possible-causes line. An
                    // implausible reading gets ScaleReadingsError with that line appended.
                    result.ErrorCode = !wstate ? DriverExceptionKeys.ScaleWeightFailed : DriverExceptionKeys.ScaleReadingsError;
                    result.ErrorText = CommUtility.TranslateInformation(result.ErrorCode) + " [" + ingred.DisplayComponentCode + ": " +
                        LanguageLocal.ConvertDoubleToStringWithCurent(weight) + "g]" + (!wstate ? "" : "\r\n" + CommUtility.TranslateInformation(DriverMessageKeys.BeyondPossibleCauses));
                    //预估称量值
                    actweighing = Math.Round(Math.Round(ingred.ActualWeighing + ingred.CurrentAmount * ingred.Density, 6), 3);
                }
                //目标称量值
                double tolerances = Math.Round(Math.Round(ingred.PreferredWeighing > 0 ? ingred.PreferredWeighing : ingred.PreferredAmount * ingred.Density, 6), 3);
                //色剂组分称量过程中的由于随机波动的液滴流过造成的误差允许值
                double range = driverconfig.GetRangeTolerance(tolerances);
                //目标称量值与实际称量值之间的差值
                double logweighing = Math.Round(Math.Round(tolerances - actweighing, 6), 3);
                //获取称量读数与上一次称量实际读数之间的差值
                double diffweight = Math.Round(actweighing - ingred.ActualWeighing, 3);
                //更新实际称量值及已出液量
                ingred.ActualWeighing = actweighing;
                // From here actweighing is either the reading or, after a bad reading, the
                // previous weight plus CurrentAmount × Density (10.0 g + 2.0 × 1.25 = 12.5 g). The
                // target is PreferredWeighing when set, else PreferredAmount × Density.
                // logweighing is target minus weight and stays positive while short; diffweight is
                // this round's gain. The round's CurrentAmount is added to DispensedAmount and
                // deducted from the canister.
                ingred.DispensedAmount += ingred.CurrentAmount;
                result.CurrentAmount = ingred.CurrentAmount;
                UpdateCurrentAmount(ingred.CanisterId, ingred.CurrentAmount, driverconfig);//刷液晶屏显示的液量
                //出现错误异常
                if (!result.IsQualified & wstate && driverconfig.SkipWarningColor == 1)
                {
                    // With SkipWarningColor set, a readable but implausible reading is stored
                    // as-is. The round then ends without any top-up or tolerance evaluation.
                    ingred.ActualWeighing = weight;
                    return result;
                }
                // Statuses 1 and 2 mean a top-up round is in progress, and status 3 marks the
                // ingredient finished, as set on each exit below.
                if (ingred.PreRepairStatus == 1 || ingred.PreRepairStatus == 2)
                {
                    //小于更正色剂量的理论值退出//两个甩动之间增量足够小退出
                    if (logweighing < 0 || Math.Abs(logweighing) <= Math.Min(Math.Round(Math.Round(driverconfig.Channels.GetMinCalPoint(ingred.CanisterId) * ingred.Density, 6), 3), range))//小于最小液滴容差或者小于等于系统容差退出
                    {
                        // Here the ingredient counts as fully dispensed. The unrecorded remainder,
                        // PreferredAmount minus DispensedAmount, is added to CurrentAmount and
                        // deducted from the canister: 10 requested with 9.8 dispensed moves 0.2
                        // more.
                        double addamount = Math.Round(Math.Round(ingred.PreferredAmount - ingred.DispensedAmount, 6), 3);
                        ingred.PreRepairStatus = 3;
                        ingred.DispensedAmount = ingred.PreferredAmount;
                        ingred.CurrentAmount += addamount;
                        result.CurrentAmount = ingred.CurrentAmount;
                        UpdateCurrentAmount(ingred.CanisterId, addamount, driverconfig);//刷液晶屏显示的液量
                    }
                    else
                    {
                        // oneweight is the gain this round should have produced. A gain falling
                        // short of it by more than WarningPercent, while the weight is still more
                        // than RepairThreshold × Density under target, is treated as a bad
                        // reading. Example: 2.0 × 1.25 = 2.5 g expected and 1.0 g gained gives
                        // (2.5 − 1.0) / 2.5 = 0.6.
                        double oneweight = ingred.CurrentAmount * ingred.Density;
                        //实际称重大于了预估的称重值（正常称重之间的相差不会太大，超过了则肯定有问题），
                        if (result.IsQualified && diffweight < oneweight && (oneweight - diffweight) / oneweight > driverconfig.WarningPercent && logweighing > driverconfig.RepairThreshold * ingred.Density)
                        {
                            CommUtility.WriteSystemLog("The weighing reading exceeds the warning threshold relative to the injection target.");
                            result.IsQualified = false;
                            result.ErrorCode = DriverExceptionKeys.ScaleReadingsError;
                            result.ErrorText = CommUtility.TranslateInformation(result.ErrorCode) + " [" + ingred.DisplayComponentCode + ": " +
                                LanguageLocal.ConvertDoubleToStringWithCurent(ingred.ActualWeighing) + "g]\r\n" + CommUtility.TranslateInformation(DriverMessageKeys.BeyondPossibleCauses);
                            if (driverconfig.SkipWarningColor == 1)
                            {
                                return result;
                            }
                        }
                        // The weight shortfall is converted into a volume before the next round is
                        // chosen.
                        double analysisamount = CalculateSurplus(ingred, logweighing, driverconfig.RatioRepairScene);
                        switch (driverconfig.PreRepairType)
                        {
                            // Types 0 and 1 settle in one step. The remaining requested volume
                            // becomes CurrentAmount, the status goes to 3, and the surplus volume
                            // is added to CumulativeAmount and reported as RepairAmount.
                            case 0:
                            case 1:
                                ingred.PreRepairStatus = 3;
                                ingred.CurrentAmount = Math.Round(Math.Round(ingred.PreferredAmount - ingred.DispensedAmount, 6), 3);
                                ingred.CumulativeAmount += analysisamount;
                                result.RepairAmount = analysisamount;
                                break;
                            case 2:
                            case 3:
                                // Types 2 and 3 also settle at once when already in round 2 or
                                // when the surplus is at most RepairThreshold. Larger surpluses go
                                // to AnalysisRepairAmount, which picks the next status, the next
                                // CurrentAmount and the credited amount.
                                if (ingred.PreRepairStatus == 2 || analysisamount <= driverconfig.RepairThreshold)
                                {
                                    ingred.PreRepairStatus = 3;
                                    ingred.CurrentAmount = Math.Round(Math.Round(ingred.PreferredAmount - ingred.DispensedAmount, 6), 3);
                                    ingred.CumulativeAmount += analysisamount;
                                    result.RepairAmount = analysisamount;
                                }
                                else
                                {
                                    double oneamount;//获取本次的液量
                                    var result_Key_Value = AnalysisRepairAmount(driverconfig, ingred, analysisamount, out oneamount);
                                    ingred.PreRepairStatus = result_Key_Value.Key;
                                    ingred.CurrentAmount = oneamount;
                                    ingred.CumulativeAmount += result_Key_Value.Value;
                                    result.RepairAmount = result_Key_Value.Value;
                                }
                                break;
                        }
                        // Every path through the top-up block returns here, so the tolerance check
                        // below applies only outside top-up rounds.
                        result.IsRepair = true;
                        return result;
                    }
                }
                if (result.IsQualified)
                {
                    // A qualified reading must land within the range from GetRangeTolerance. The
                    // message shows the actual and target weights.
                    if (Math.Abs(logweighing) > range)
                    {
                        result.IsQualified = false;
                        result.ErrorCode = DriverExceptionKeys.BeyondTolerance;
                        result.ErrorText = string.Format(CommUtility.TranslateInformation(result.ErrorCode), ingred.DisplayComponentCode) + " [" +
                            LanguageLocal.ConvertDoubleToStringWithCurent(ingred.ActualWeighing) + "g/" + LanguageLocal.ConvertDoubleToStringWithCurent(tolerances) + "g]";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the reading is reported as not qualified. Ingredient
                // and canister updates made before the exception stay in place.
                CommUtility.WriteErrorLog(ex);
                result.IsQualified = false;
            }
            return result;
        }
        //返回撤滴命令值
        public static Dictionary<string, double> AnalysisBackStepCmd(string backstepcmd, DispenserConfig driverconfig, IDispenserJobAnalysis jobanalysis, DispenseJob job)
        {
            Dictionary<string, double> usedto = new Dictionary<string, double>();
            // Position width follows PosCount as in AnalysisSGTCmd, but here the position starts
            // at index 3.
            int leng = driverconfig.PosCount < 100 ? 2 : 3;
            int posid = int.Parse(backstepcmd.Substring(3, leng));
            // The step count is the seven digits ending three characters before the end of the
            // reply.
            int backsteps = int.Parse(backstepcmd.Substring(backstepcmd.Length - 10, 7));
            DispenseAnalysisInfo info = null;
            // The analysis entry is chosen by reply length. A 16-character reply with two-digit
            // positions carries a pump-model digit at index 5. An 18-character reply carries a
            // two-digit task id at index 6. Any other reply matches by position alone.
            if (backstepcmd.Length == 16 && leng == 2)
            {
                int pumpmodel = int.Parse(backstepcmd.Substring(5, 1));
                // A pump digit of 0 is read as model 2.
                pumpmodel = pumpmodel > 0 ? pumpmodel : 2;
                //当命令只有16长度，且2字符标识位置的时候，按位置和泵类型获取Info①
                info = jobanalysis.DispenseAnalysisInfos.FirstOrDefault(s => s.PosId == posid && s.PumpModel == pumpmodel);
            }
            else if (backstepcmd.Length == 18)
            {
                //当命令长度为18的时候，则taskid在命令有效值之前的2个字符，计算后按实际获取Info②
                int taaskid = int.Parse(backstepcmd.Substring(6, 2));
                //按taskid获取Info
                info = jobanalysis.DispenseAnalysisInfos.FirstOrDefault(s => s.TaskId == taaskid && s.PosId == posid);
            }
            else
            {
                //首个符合条件的Info③
                info = jobanalysis.DispenseAnalysisInfos.FirstOrDefault(s => s.PosId == posid);
            }
            if (info != null)
            {
                // The canister must exist. The ingredient is matched by task and canister, falling
                // back to the first ingredient with the canister's colorant code.
                CanisterConfig canister = driverconfig.Canisters.CanisterSet.First(s => s.CanisterId == info.CanisterId);
                ColorIngredient ingred = job.SubJobs[0].ColorIngredients.FirstOrDefault(s => s.TaskId == info.TaskId && s.CanisterId == info.CanisterId);
                if (ingred == null)
                {
                    ingred = job.SubJobs[0].ColorIngredients.First(s => s.ComponentCode == canister.ComponentCode);
                }
                //计算出实际出液量
                double outamount = Math.Round(Math.Round(info.CurrentAmount * backsteps / info.DispenserSteps, 6), 3);
                //计算出两次出液量直接的差值
                double diff = outamount - info.DispenserAmount;
                // outamount scales the planned volume by reported steps over planned steps: 2.0 ×
                // 250 / 1000 = 0.5. Only the increase over the recorded DispenserAmount (0.3 gives
                // 0.2) is deducted and added, so repeated reports for one entry are not double
                // counted.
                canister.CurrentAmount = Math.Round(Math.Round(canister.CurrentAmount - diff, 6), 3);
                ingred.DispensedAmount = ingred.DispensedAmount + diff;
                info.DispenserAmount = outamount;
                // The dictionary holds one entry keyed by the combined task and colorant code, or
                // none when no analysis entry matched.
                usedto.Add(CommUtility.ZuHeComponentCode(ingred.TaskId, ingred.DisplayComponentCode), diff);
            }
            return usedto;
        }
        //解析同时模式仪器参数
        public static void AnalysisSRCCmd(string srccmd, DriverParamJob job)
        {
            // The parameter code sits at index 4 and its value in the next four hex characters.
            // For example, code "0B" with "0064" sets StepTopDelay to 100.
            string Pre = srccmd.Substring(4, 2);
            int value = int.Parse(srccmd.Substring(6, 4), System.Globalization.NumberStyles.HexNumber);
            switch (Pre)
            {
                case "01":
                    job.SequenceParams.ValveOpenSpeed = value;
                    break;
                case "02":
                    job.SequenceParams.ValveCloseSpeed = value;
                    break;
                case "03":
                    job.SequenceParams.CleanSpeed = value;
                    break;
                case "04":
                    job.SequenceParams.GrailHighSpeed = value;
                    break;
                case "05":
                    job.SequenceParams.GrailLowSpeed = value;
                    break;
                case "06":
                    job.SequenceParams.GrailMiddleSpeed = value;
                    break;
                case "07":
                    job.SequenceParams.GrailAddSubSpeedTime = value;
                    break;
                case "09":
                    job.SequenceParams.AgitationTime = value;
                    break;
                case "0A":
                    job.SequenceParams.AgitationIntervalTime = value;
                    break;
                case "0B":
                    job.SequenceParams.StepTopDelay = value;
                    break;
                case "0C":
                    job.SequenceParams.ValveDelayTime = value;
                    break;
                case "0D":
                    job.SequenceParams.CleaningContorl = value;
                    break;
                case "12":
                    job.SequenceParams.GrailEmptyPosSpeed = value;
                    break;
                case "1A":
                    job.SequenceParams.Sensor1A = value;
                    break;
                case "20":
                    job.SequenceParams.CleanIntervalTime = value;
                    break;
                case "21":
                    job.SequenceParams.CleanNumber = value;
                    break;
                case "22":
                    job.SequenceParams.FirstCleanTime = value;
                    break;
                case "24":
                    job.SequenceParams.BackFlowType = value;
                    break;
                case "25":
                    job.SequenceParams.LaserLightStatus = value;
                    break;
                case "26":
                    job.SequenceParams.LiftingPlatform = value;
                    break;
                case "27":
                    job.SequenceParams.GrailReversal = value;
                    break;
                case "28":
                    job.SequenceParams.PosCount = value;
                    break;
                case "29":
                    job.SequenceParams.ThermometryEnable = value;
                    break;
                case "2A":
                    job.SequenceParams.MinTemperature = value;
                    break;
                case "2B":
                    job.SequenceParams.AlarmTemperature = value;
                    break;
                case "2C":
                    job.SequenceParams.MaxTemperature = value;
                    break;
                case "2D":
                    // PosEnableInfos is built from codes 2D through 34 in order. 2D starts it only
                    // while the field holds "-3". Each later code prepends its four hex digits
                    // only when the length shows the previous word arrived, so out-of-order
                    // replies are ignored. After 34 the string holds 32 hex digits, with 2D's word
                    // rightmost.
                    if (job.SequenceParams.PosEnableInfos == "-3")
                        job.SequenceParams.PosEnableInfos = value.ToString("X4");
                    break;
                case "2E":
                    if (job.SequenceParams.PosEnableInfos.Length == 4)
                        job.SequenceParams.PosEnableInfos = value.ToString("X4") + job.SequenceParams.PosEnableInfos;
                    break;
                case "2F":
                    if (job.SequenceParams.PosEnableInfos.Length == 8)
                        job.SequenceParams.PosEnableInfos = value.ToString("X4") + job.SequenceParams.PosEnableInfos;
                    break;
                case "30":
                    if (job.SequenceParams.PosEnableInfos.Length == 12)
                        job.SequenceParams.PosEnableInfos = value.ToString("X4") + job.SequenceParams.PosEnableInfos;
                    break;
                case "31":
                    if (job.SequenceParams.PosEnableInfos.Length == 16)
                        job.SequenceParams.PosEnableInfos = value.ToString("X4") + job.SequenceParams.PosEnableInfos;
                    break;
                case "32":
                    if (job.SequenceParams.PosEnableInfos.Length == 20)
                        job.SequenceParams.PosEnableInfos = value.ToString("X4") + job.SequenceParams.PosEnableInfos;
                    break;
                case "33":
                    if (job.SequenceParams.PosEnableInfos.Length == 24)
                        job.SequenceParams.PosEnableInfos = value.ToString("X4") + job.SequenceParams.PosEnableInfos;
                    break;
                case "34":
                    if (job.SequenceParams.PosEnableInfos.Length == 28)
                        job.SequenceParams.PosEnableInfos = value.ToString("X4") + job.SequenceParams.PosEnableInfos;
                    break;
                case "35":
                    job.SequenceParams.DripBoxEnable = value;
                    break;
                case "36":
                    job.SequenceParams.ExhaustAirTime = value;
                    break;
                case "37":
                    job.SequenceParams.ExhaustAirInterval = value;
                    break;
                case "38":
                    job.SequenceParams.DisplayScreenEnable = value;
                    break;
                case "39":
                    job.SequenceParams.ReversalPos = value;
                    break;
                case "3A":
                    job.SequenceParams.BackFlowUpSpeed = value;
                    break;
                case "3B":
                    job.SequenceParams.BackFlowDownSpeed = value;
                    break;
                case "3C":
                    job.SequenceParams.BackFlowSteps = value;
                    break;
                case "3D":
                    job.SequenceParams.SwingGroupTimes = value;
                    break;
                case "3E":
                    job.SequenceParams.MaximumPriority = value;
                    break;
                case "60":
                    // The value becomes a 16-character binary string read from the low bit up. Bit
                    // i sets BlockingEnabled for position i under code 60, or i+16 under code 61,
                    // so 0x0005 blocks positions 1 and 3. Missing entries are created with
                    // ChannelEnabled 0.
                    string res = Convert.ToString(value, 2).PadLeft(16, '0');
                    for (int i = 1; i <= res.Length; i++)
                    {
                        PumpParam param = job.SimultParams.PumpParams.FirstOrDefault(s => s.PosId == i);
                        if (param != null)
                        {
                            param.BlockingEnabled = int.Parse(res.Substring(res.Length - i, 1));
                        }
                        else
                        {
                            param = new PumpParam();
                            param.PosId = i;
                            param.BlockingEnabled = int.Parse(res.Substring(res.Length - i, 1));
                            param.ChannelEnabled = 0;
                            job.SimultParams.PumpParams.Add(param);
                        }
                    }
                    break;
                case "61":
                    string res1 = Convert.ToString(value, 2).PadLeft(16, '0');
                    for (int i = 1; i <= res1.Length; i++)
                    {
                        PumpParam param = job.SimultParams.PumpParams.FirstOrDefault(s => s.PosId == i + 16);
                        if (param != null)
                        {
                            param.BlockingEnabled = int.Parse(res1.Substring(res1.Length - i, 1));
                        }
                        else
                        {
                            param = new PumpParam();
                            param.PosId = i + 16;
                            param.BlockingEnabled = int.Parse(res1.Substring(res1.Length - i, 1));
                            param.ChannelEnabled = 0;
                            job.SimultParams.PumpParams.Add(param);
                        }
                    }
                    break;
            }
        }
        //解析同时模式返回值
        public static void AnalysisSRPCmd(string srpcmd, DriverParamJob job)
        {
            // The reply uses fixed offsets: a three-digit DataLength at index 4, eight hex digits
            // of channel enables at index 9, then digit flags from index 17.
            job.SimultParams.DataLength = int.Parse(srpcmd.Substring(4, 3));
            // Bit i of the 32-bit mask, counted from the low end, becomes ChannelEnabled for
            // position i. An absent entry is created with BlockingEnabled 0.
            string channenable = Convert.ToString(int.Parse(srpcmd.Substring(9, 8), System.Globalization.NumberStyles.HexNumber), 2).PadLeft(32, '0');
            for (int i = 1; i <= channenable.Length; i++)
            {
                PumpParam param = job.SimultParams.PumpParams.FirstOrDefault(s => s.PosId == i);
                if (param == null)
                {
                    param = new PumpParam();
                    param.PosId = i;
                    param.BlockingEnabled = 0;
                    param.ChannelEnabled = int.Parse(channenable.Substring(channenable.Length - i, 1));
                    job.SimultParams.PumpParams.Add(param);
                }
                else
                {
                    param.ChannelEnabled = int.Parse(channenable.Substring(channenable.Length - i, 1));
                }
            }
            // Each flag below is one decimal digit, except StirInterval, which spans three.
            // int.Parse throws on any non-digit.
            job.SimultParams.BackFlowEnabled = int.Parse(srpcmd.Substring(17, 1));
            job.SimultParams.OutpourBaseEnabled = int.Parse(srpcmd.Substring(18, 1));
            job.SimultParams.PunchEnabled = int.Parse(srpcmd.Substring(19, 1));
            job.SimultParams.OutpourNum = int.Parse(srpcmd.Substring(20, 1));
            job.SimultParams.StirTime = int.Parse(srpcmd.Substring(21, 1));
            job.SimultParams.StirInterval = int.Parse(srpcmd.Substring(22, 3));
            job.SimultParams.BackFlowInterval = int.Parse(srpcmd.Substring(25, 1));
            job.SimultParams.WaterCycleInterval = int.Parse(srpcmd.Substring(26, 1));
            job.SimultParams.CloseHumidorDelay = int.Parse(srpcmd.Substring(27, 1));
            job.SimultParams.BeforeSuckbackDelay = int.Parse(srpcmd.Substring(28, 1));
            job.SimultParams.ShiftGearEnabled = int.Parse(srpcmd.Substring(29, 1));
            // DataLength gates the extra fields at 25, 31 and 39, so a shorter reply is never read
            // past the fields it declares.
            if (job.SimultParams.DataLength >= 25)
            {
                job.SimultParams.ShieldHumidor = int.Parse(srpcmd.Substring(30, 1));
                job.SimultParams.SingleOutpourNum = int.Parse(srpcmd.Substring(31, 1));
            }
            if (job.SimultParams.DataLength >= 31)
            {
                job.SimultParams.NozzleType = int.Parse(srpcmd.Substring(32, 2));
                job.SimultParams.ExpandStirtime = int.Parse(srpcmd.Substring(34, 1));
                job.SimultParams.ExpandStirInterval = int.Parse(srpcmd.Substring(35, 3));
            }
            if (job.SimultParams.DataLength >= 39)
            {
                // Per-position back-flow enables use the same low-bit-first 32-bit mapping as the
                // channel mask. New entries start with channel and blocking disabled.
                string backenable = Convert.ToString(int.Parse(srpcmd.Substring(38, 8), System.Globalization.NumberStyles.HexNumber), 2).PadLeft(32, '0');
                for (int i = 1; i <= backenable.Length; i++)
                {
                    PumpParam param = job.SimultParams.PumpParams.FirstOrDefault(s => s.PosId == i);
                    if (param != null)
                    {
                        param.BackFlowEnabled = int.Parse(backenable.Substring(backenable.Length - i, 1));
                    }
                    else
                    {
                        param = new PumpParam();
                        param.PosId = i;
                        param.ChannelEnabled = 0;
                        param.BlockingEnabled = 0;
                        param.BackFlowEnabled = int.Parse(backenable.Substring(backenable.Length - i, 1));
                        job.SimultParams.PumpParams.Add(param);
                    }
                }
            }
        }
        //解析同时模式位置定义
        public static void AnalysisSRDCmd(string srdcmd, DriverParamJob job)
        {
            if (srdcmd.Length >= 10)
            {
                // A three-digit hex length N at index 4 sizes the definition that starts at index
                // 7. It is taken only when 3 more characters follow it; otherwise "-1" is stored.
                // An N of zero leaves the field untouched.
                int NValue = int.Parse(srdcmd.Substring(4, 3), System.Globalization.NumberStyles.HexNumber);
                if (NValue > 0)
                {
                    job.SequenceParams.PosTypeInfos = NValue + 10 <= srdcmd.Length ? srdcmd.Substring(7, NValue) : "-1";
                }
            }
        }
        //解析ERC与EXC命令返回值
        public static void AnalysisERCEXCCmd(string ercexccmd, DriverParamJob job, bool isread)
        {
            // Only the parameter code at index 4 is read from these replies.
            string Pre = ercexccmd.Substring(4, 2);
            // Each named parameter receives a marker instead of a value: -1 when isread is true,
            // -2 otherwise.
            int value = isread ? -1 : -2;
            switch (Pre)
            {
                case "01":
                    job.SequenceParams.ValveOpenSpeed = value;
                    break;
                case "02":
                    job.SequenceParams.ValveCloseSpeed = value;
                    break;
                case "03":
                    job.SequenceParams.CleanSpeed = value;
                    break;
                case "04":
                    job.SequenceParams.GrailHighSpeed = value;
                    break;
                case "05":
                    job.SequenceParams.GrailLowSpeed = value;
                    break;
                case "06":
                    job.SequenceParams.GrailMiddleSpeed = value;
                    break;
                case "07":
                    job.SequenceParams.GrailAddSubSpeedTime = value;
                    break;
                case "09":
                    job.SequenceParams.AgitationTime = value;
                    break;
                case "0A":
                    job.SequenceParams.AgitationIntervalTime = value;
                    break;
                case "0B":
                    job.SequenceParams.StepTopDelay = value;
                    break;
                case "0C":
                    job.SequenceParams.ValveDelayTime = value;
                    break;
                case "0D":
                    job.SequenceParams.CleaningContorl = value;
                    break;
                case "12":
                    job.SequenceParams.GrailEmptyPosSpeed = value;
                    break;
                case "1A":
                    job.SequenceParams.Sensor1A = value;
                    break;
                case "20":
                    job.SequenceParams.CleanIntervalTime = value;
                    break;
                case "21":
                    job.SequenceParams.CleanNumber = value;
                    break;
                case "22":
                    job.SequenceParams.FirstCleanTime = value;
                    break;
                case "24":
                    job.SequenceParams.BackFlowType = value;
                    break;
                case "25":
                    job.SequenceParams.LaserLightStatus = value;
                    break;
                case "26":
                    job.SequenceParams.LiftingPlatform = value;
                    break;
                case "27":
                    job.SequenceParams.GrailReversal = value;
                    break;
                case "28":
                    job.SequenceParams.PosCount = value;
                    break;
                case "29":
                    job.SequenceParams.ThermometryEnable = value;
                    break;
                case "2A":
                    job.SequenceParams.MinTemperature = value;
                    break;
                case "2B":
                    job.SequenceParams.AlarmTemperature = value;
                    break;
                case "2C":
                    job.SequenceParams.MaxTemperature = value;
                    break;
                case "2D":
                case "2E":
                case "2F":
                case "30":
                case "31":
                case "32":
                case "33":
                case "34":
                    // Any of the position-enable codes replaces the partly built PosEnableInfos
                    // with the two-character marker. AnalysisSRCCmd's "-3" and length checks then
                    // accept no further words until the field is reset.
                    job.SequenceParams.PosEnableInfos = value.ToString();
                    break;
                case "35":
                    job.SequenceParams.DripBoxEnable = value;
                    break;
                case "36":
                    job.SequenceParams.ExhaustAirTime = value;
                    break;
                case "37":
                    job.SequenceParams.ExhaustAirInterval = value;
                    break;
                case "38":
                    job.SequenceParams.DisplayScreenEnable = value;
                    break;
                case "39":
                    job.SequenceParams.ReversalPos = value;
                    break;
                case "3A":
                    job.SequenceParams.BackFlowUpSpeed = value;
                    break;
                case "3B":
                    job.SequenceParams.BackFlowDownSpeed = value;
                    break;
                case "3C":
                    job.SequenceParams.BackFlowSteps = value;
                    break;
                case "3D":
                    job.SequenceParams.SwingGroupTimes = value;
                    break;
                case "3E":
                    job.SequenceParams.MaximumPriority = value;
                    break;
                case "60":
                case "61":
                    // Either blocking code discards the whole pump parameter list, including
                    // channel and back-flow settings.
                    job.SimultParams.PumpParams = new List<PumpParam>();
                    break;
            }
        }
        //解析硬件故障命令返回值(返回的异常代码可能有两个，一个是错误命令，一个是通讯协议命令)
        public static void AnalysisErrorCmd(DispenserConfig driverconfig, string errorcmd, ref string errorcode, ref string errorname, ref string errortext)
        {
            // Characters 1–3 are the reply name and characters 4–5 the code number, so a name of
            // EVA with 41 gives E41.
            errorcode = "E" + errorcmd.Substring(4, 2);
            errorname = errorcmd.Substring(1, 3);
            if (errorname == "ERC" || errorname == "EXC")
            {
                // ERC and EXC replies skip the code table. errorcode becomes E00 and errortext is
                // the three-letter name.
                errorcode = "E00";
                errortext = errorname;
            }
            else if (errorcode == "E41" && errorname == "EVA") //特殊的状态返回做替换
            {
                errorcode = DriverExceptionKeys.ValveDirectionError;
                errortext = CommUtility.TranslateInformation(errorcode);
            }
            else
            {
                string keys = "";
                // Codes not listed fall back to the E01 key.
                switch (errorcode)
                {
                    case "E02": keys = DriverExceptionKeys.SCMErrorE02; break;
                    case "E03": keys = DriverExceptionKeys.SCMErrorE03; break;
                    case "E04": keys = DriverExceptionKeys.SCMErrorE04; break;
                    case "E05": keys = DriverExceptionKeys.SCMErrorE05; break;
                    case "E06": keys = DriverExceptionKeys.SCMErrorE06; break;
                    case "E07": keys = DriverExceptionKeys.SCMErrorE07; break;
                    case "E08": keys = DriverExceptionKeys.SCMErrorE08; break;
                    case "E09": keys = DriverExceptionKeys.SCMErrorE09; break;
                    case "E10": keys = DriverExceptionKeys.SCMErrorE10; break;
                    case "E11": keys = DriverExceptionKeys.SCMErrorE11; break;
                    case "E12": keys = DriverExceptionKeys.SCMErrorE12; break;
                    case "E13": keys = DriverExceptionKeys.SCMErrorE13; break;
                    case "E14": keys = DriverExceptionKeys.SCMErrorE14; break;
                    case "E15": keys = DriverExceptionKeys.SCMErrorE15; break;
                    case "E16": keys = DriverExceptionKeys.SCMErrorE16; break;
                    case "E17": keys = DriverExceptionKeys.SCMErrorE17; break;
                    case "E18": keys = DriverExceptionKeys.SCMErrorE18; break;
                    case "E19": keys = DriverExceptionKeys.SCMErrorE19; break;
                    case "E20": keys = DriverExceptionKeys.SCMErrorE20; break;
                    case "E21": keys = DriverExceptionKeys.SCMErrorE12; break;
                    case "E22": keys = DriverExceptionKeys.SCMErrorE22; break;
                    case "E23": keys = DriverExceptionKeys.SCMErrorE23; break;
                    case "E24": keys = DriverExceptionKeys.SCMErrorE24; break;
                    case "E25": keys = DriverExceptionKeys.SCMErrorE25; break;
                    case "E26": keys = DriverExceptionKeys.SCMErrorE26; break;
                    case "E31": keys = DriverExceptionKeys.SCMErrorE31; break;
                    case "E32": keys = DriverExceptionKeys.SCMErrorE32; break;
                    case "E33": keys = DriverExceptionKeys.SCMErrorE33; break;
                    case "E34": keys = DriverExceptionKeys.SCMErrorE34; break;
                    case "E35": keys = DriverExceptionKeys.SCMErrorE35; break;
                    case "E36": keys = DriverExceptionKeys.SCMErrorE36; break;
                    case "E37": keys = DriverExceptionKeys.SCMErrorE37; break;
                    case "E38": keys = DriverExceptionKeys.SCMErrorE38; break;
                    case "E39": keys = DriverExceptionKeys.SCMErrorE39; break;
                    case "E40": keys = DriverExceptionKeys.SCMErrorE40; break;
                    case "E41": keys = DriverExceptionKeys.SCMErrorE41; break;
                    case "E42": keys = DriverExceptionKeys.SCMErrorE42; break;
                    case "E43": keys = DriverExceptionKeys.SCMErrorE43; break;
                    case "E44": keys = DriverExceptionKeys.SCMErrorE44; break;
                    case "E45": keys = DriverExceptionKeys.SCMErrorE45; break;
                    case "E46": keys = DriverExceptionKeys.SCMErrorE46; break;
                    case "E47": keys = DriverExceptionKeys.SCMErrorE47; break;
                    case "E48": keys = DriverExceptionKeys.SCMErrorE48; break;
                    case "E49": keys = DriverExceptionKeys.SCMErrorE49; break;
                    case "E50": keys = DriverExceptionKeys.SCMErrorE50; break;
                    case "E51": keys = DriverExceptionKeys.SCMErrorE51; break;
                    case "E52": keys = DriverExceptionKeys.SCMErrorE52; break;
                    case "E53": keys = DriverExceptionKeys.SCMErrorE53; break;
                    case "E61": keys = DriverExceptionKeys.SCMErrorE61; break;
                    case "E63": keys = DriverExceptionKeys.SCMErrorE63; break;
                    case "E64": keys = DriverExceptionKeys.SCMErrorE64; break;
                    case "E65": keys = DriverExceptionKeys.SCMErrorE65; break;
                    case "E71": keys = DriverExceptionKeys.SCMErrorE71; break;
                    default: keys = DriverExceptionKeys.SCMErrorE01; break;
                }
                errortext = CommUtility.TranslateInformation(keys);
                if (errorcmd.Length >= 11 && driverconfig.DispenserType != DispenserType.Unknown)
                {
                    // For replies of 11 or more characters from a known dispenser type, the text
                    // between index 6 and the last three characters is appended without leading
                    // zeros. "0025" adds "(25)", while all zeros adds nothing.
                    string tip = errorcmd.Substring(6, errorcmd.Length - 9).TrimStart(new char[] { '0' });
                    if (!string.IsNullOrEmpty(tip)) errortext = errortext + "(" + tip + ")";
                }
            }
        }
        //刷液晶屏显示的液量
        public static void UpdateCurrentAmounts(List<PurgeAnalysisInfo> jobanalysis, DispenserConfig driverconfig)
        {
            // Purge amounts are accumulated per canister, starting from its CurrentAmount: 100
            // minus 1.5 and 0.5 gives 98. Unknown ids are skipped. The canister objects are not
            // changed here; the totals are handed to SaveCurrentAmounts.
            Dictionary<CanisterConfig, double> currents = new Dictionary<CanisterConfig, double>();
            foreach (PurgeAnalysisInfo info in jobanalysis)
            {
                CanisterConfig cc = driverconfig.Canisters.CanisterSet.FirstOrDefault(s => s.CanisterId == info.CanisterId);
                if (cc != null)
                {
                    if (!currents.ContainsKey(cc))
                        currents.Add(cc, Math.Round(Math.Round(cc.CurrentAmount - info.PurgeAmount, 6), 3));
                    else
                        currents[cc] = Math.Round(Math.Round(currents[cc] - info.PurgeAmount, 6), 3);
                }
            }
            driverconfig.Canisters.SaveCurrentAmounts(currents);
        }
        /// <summary>
        /// Books outputamount for one task. The ingredient, found by task and canister or else by
        /// the canister's colorant code, gains the amount and the canister loses it. Returns null
        /// without changes when the canister is unknown; First throws when no ingredient has the
        /// code.
        /// </summary>
        public static ColorIngredient UpdateCurrentAmount(int taskid, int canisterid, double outputamount, DispenserConfig driverconfig, DispenseJob job)
        {
            ColorIngredient ingred = null;
            CanisterConfig canister = driverconfig.Canisters.CanisterSet.FirstOrDefault(s => s.CanisterId == canisterid);
            if (canister != null)
            {
                ingred = job.SubJobs[0].ColorIngredients.FirstOrDefault(s => s.TaskId == taskid && s.CanisterId == canisterid);
                if (ingred == null)
                {
                    ingred = job.SubJobs[0].ColorIngredients.First(s => s.ComponentCode == canister.ComponentCode);
                }
                ingred.DispensedAmount = ingred.DispensedAmount + outputamount;
                canister.CurrentAmount = Math.Round(Math.Round(canister.CurrentAmount - outputamount, 6), 3);
            }
            return ingred;
        }
        //获取保养提示信息
        public static KeyValuePair<string, string> GetMaintenanceRemind(DispenserConfig driverconfig)
        {
            string title = "", content = "", bending = "";
            // Sequence-type and double-car machines get the brush-cleaning reminder, plus an extra
            // line when OpenBS is 1. Simultaneous machines get the solution-replacement reminder.
            // Any other type returns ("", "").
            switch (driverconfig.DispenserType)
            {
                case DispenserType.SingleSequenceDispense:
                case DispenserType.DoubleSequenceDispense:
                case DispenserType.DiffSequenceDispense:
                case DispenserType.DoubleCarDispense:
                    title = DriverMessageKeys.CleanBrush;
                    bending = driverconfig.OpenBS == 1 ? DriverMessageKeys.PleaseCleanBS : "";
                    break;
                case DispenserType.SingleSimultDispense:
                case DispenserType.DoubleSimultDispense:
                    title = DriverMessageKeys.ReplaceSolution;
                    break;
            }
            if (!string.IsNullOrEmpty(title))
            {
                // The content is the translated title, the optional translated extra line, a blank
                // line, and the translated done-maintenance prompt.
                content = CommUtility.TranslateInformation(title) + "\r\n";
                if (!string.IsNullOrEmpty(bending))
                {
                    content += CommUtility.TranslateInformation(bending) + "\r\n";
                }
                content += "\r\n" + CommUtility.TranslateInformation(DriverMessageKeys.DoneMaintenance);
            }
            return new KeyValuePair<string, string>(title, content);
        }
        public static void AsyncExecuteAction(Action action)
        {
            // Runs the action through the delegate's BeginInvoke and EndInvoke pair and returns
            // without waiting. A failure inside it is only logged by the continuation and never
            // reaches the caller.
            System.Threading.Tasks.Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null).ContinueWith(e =>
            {
                if (e.Exception != null && e.Exception.InnerException != null)
                {
                    CommUtility.WriteErrorLog(e.Exception.InnerException);
                }
            });
        }
        //将出液量实时更新到canister配置中( 会刷新屏幕显示)
        private static void UpdateCurrentAmount(int canisterid, double outputamount, DispenserConfig driverconfig)
        {
            // Unlike the public overload, this one changes only the canister, because
            // WeighingTreatment does the ingredient bookkeeping itself. Unknown ids are ignored.
            CanisterConfig canister = driverconfig.Canisters.CanisterSet.FirstOrDefault(s => s.CanisterId == canisterid);
            if (canister != null)
            {
                // Rounding to six places before three clears floating-point residue from the
                // subtraction, so stored amounts stay at three decimals.
                canister.CurrentAmount = Math.Round(Math.Round(canister.CurrentAmount - outputamount, 6), 3);
            }
        }
        //转化为加液动作所需要的数据
        private static KeyValuePair<int, double> AnalysisRepairAmount(DispenserConfig driverconfig, ColorIngredient ingred, double leftamount, out double oneamount)
        {
            // The key is the next PreRepairStatus and the value is the volume credited to
            // CumulativeAmount. oneamount becomes the next round's CurrentAmount.
            double percent = driverconfig.GetRepairPercent(leftamount);
            // posttype 1, a split round, applies only for the ApChnPercent type with leftamount
            // above IterationAmount and a percent under 1. Every other case gets 2, a single
            // remaining round.
            int posttype = driverconfig.PreRepairType != (int)dPreRepairType.ApChnPercent || leftamount <= driverconfig.IterationAmount || percent >= 1 ? 2 : 1;
            if (driverconfig.Channels.IsAPChannel == 1 && driverconfig.Semiautomatic == 3)
            {
                // When IsAPChannel is 1 and Semiautomatic is 3, amounts go through the
                // pump-model-2 channel's calibration, so the credit matches whole steps.
                ChannelConfig ccf = driverconfig.Channels.ChannelSet.FirstOrDefault(s => s.CanisterId == ingred.CanisterId && s.PumpModel == 2);
                //将需要出液的量转化成步数，这个步数可能包含了换算系数
                int stepsby = ccf.GetStepsByCalibration(leftamount);
                // One step or less is not worth another round. The remainder becomes oneamount,
                // status 3 is returned, and all of leftamount is credited.
                if (stepsby <= 1)
                {
                    oneamount = Math.Round(Math.Round(ingred.PreferredAmount - ingred.DispensedAmount, 6), 3);
                    return new KeyValuePair<int, double>(3, leftamount);
                }
                // A split round takes (1 − percent) of the steps, so 10 steps at a percent of 0.3
                // gives 7. Fewer than 2 steps, or the full count, turns it into a single round of
                // all steps.
                int onesteps = posttype == 2 ? stepsby : (int)Math.Round(Math.Round(stepsby * (1 - percent), 3));
                if (onesteps < 2 || onesteps == stepsby)
                {
                    onesteps = stepsby; posttype = 2;
                }
                // The next CurrentAmount holds back RepairAmount in a single round or the percent
                // share in a split. For example, 5.0 still to dispense at a percent of 0.3 gives
                // 3.5.
                oneamount = Math.Round(Math.Round(posttype == 2 ? ingred.PreferredAmount - ingred.DispensedAmount - driverconfig.RepairAmount : (ingred.PreferredAmount - ingred.DispensedAmount) * (1 - percent), 6), 3);
                double back = ccf.GetAmountByCalibration(onesteps);
                // The credit is the calibrated volume of the chosen steps. In a single round it is
                // used only when it stays at least RepairAmount below leftamount; otherwise the
                // volume of one step fewer than the full count is credited.
                if (posttype == 1 || back < leftamount && leftamount - back >= driverconfig.RepairAmount)
                {
                    return new KeyValuePair<int, double>(posttype, back);
                }
                else
                {
                    return new KeyValuePair<int, double>(posttype, ccf.GetAmountByCalibration(stepsby - 1));
                }
            }
            else
            {
                // oneamount follows the same single or split rule as the calibrated branch.
                oneamount = Math.Round(Math.Round(posttype == 2 ? ingred.PreferredAmount - ingred.DispensedAmount - driverconfig.RepairAmount : (ingred.PreferredAmount - ingred.DispensedAmount) * (1 - percent), 6), 3);
                // Without calibration the credit is computed directly: leftamount minus
                // RepairAmount for a single round, or leftamount × (1 − percent) for a split.
                // Example: 0.8 at a percent of 0.25 gives 0.6.
                double back = Math.Round(Math.Round(posttype == 2 ? leftamount - driverconfig.RepairAmount : leftamount * (1 - percent), 6), 3);
                return new KeyValuePair<int, double>(posttype, back);
            }
        }
        //计算剩余加液量
        private static double CalculateSurplus(ColorIngredient ingred, double dvalue, int sceneflag)
        {
            // dvalue is a weight shortfall in grams. An unknown sceneflag returns it unchanged.
            double surplus = dvalue;
            switch (sceneflag)
            {
                //按累计出液量与实际称重的比例换算
                case 0:
                    // The observed ratio of volume to weight converts grams to volume: 0.5 g × 8 /
                    // 10 = 0.4.
                    surplus = Math.Round(Math.Round(dvalue * ingred.CumulativeAmount / ingred.ActualWeighing, 6), 3);
                    break;
                //按密度换算
                case 1:
                    // Density converts grams directly: 0.5 / 1.25 = 0.4.
                    surplus = Math.Round(Math.Round(dvalue / ingred.Density, 6), 3);
                    break;
                //取两种换算结果的平均值
                case 2:
                    // Averages the ratio and density conversions above.
                    surplus = Math.Round(Math.Round((dvalue * ingred.CumulativeAmount / ingred.ActualWeighing + dvalue / ingred.Density) / 2, 6), 3);
                    break;
            }
            return surplus;
        }
    }
}
