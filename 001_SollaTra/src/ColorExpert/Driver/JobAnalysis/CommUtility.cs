/*
 * Turns the first sub-job's color ingredients into concrete canister, position and amount
 * assignments, using the canister and channel lists held in DispenserConfig. Ingredients that
 * carry a canister id are taken as they are. Ingredients given only by component code are resolved
 * to one or more canisters by usable amount, capacity, least recent channel use or round-robin,
 * depending on the mode (Sequence, Simult or Stillicide). The Check methods return ids of
 * canisters that fall short for a job, using selection rules close to those of the matching
 * SetDispenseJob methods, which write canister data into the job's own ingredient objects. Further
 * helpers split one amount into pump parts or positions, apply pre-repair reductions, build purge
 * settings and order ingredients or positions along a ring of PosCount positions.
 */
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.Common.Log;
using SollaTra.Common.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SollaTra.ColorExpert.Driver.JobAnalysis
{
    /// <summary>
    /// Holds only static methods and no fields. Apart from the static Logger settings touched by
    /// the two log helpers, each method works on the config, job and ingredient objects passed to
    /// it, and several of them change those objects in place.
    /// </summary>
    internal class CommUtility
    {
        /// <summary>
        /// Logger.ModelName is shared static state, so it is set to "Driver" right before each
        /// write to tag this entry. The message is written under the System category with level 1.
        /// Any exception thrown while logging is caught and dropped, so this method itself never
        /// throws.
        /// </summary>
        public static void WriteSystemLog(string message)
        {
            try
            {
                Logger.ModelName = "Driver";
                Logger.Write(message, CategoryLog.System, 1);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Follows the same pattern as WriteSystemLog but passes the exception object under the
        /// Error category. A failure inside the logger is swallowed, so reporting an error never
        /// throws in turn.
        /// </summary>
        public static void WriteErrorLog(Exception ex)
        {
            try
            {
                Logger.ModelName = "Driver";
                Logger.Write(ex, CategoryLog.Error, 1);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 检查原料余量
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="job"></param>
        /// <returns></returns>
        public static List<int> CheckAmountBySequence(DispenserConfig driverconfig, DispenseJob job)
        {
            // Collects ids of canisters that are short for the Sequence mode, checking only
            // SubJobs[0]. A canister is short when its usable amount (CurrentAmount minus
            // MinLevel, rounded to 3 places) is below the preferred amount and its capacity
            // (MaxLevel minus MinLevel) could still hold that amount. If NotEnoughSplit is 1,
            // capacity does not matter. Ingredients with no matching enabled canister add nothing,
            // and one id can appear more than once if several ingredients name it.
            var shortcanids = new List<int>();

            var canconfigs = driverconfig.Canisters.CanisterSet;
            foreach (var ingred in job.SubJobs[0].ColorIngredients)
            {
                if (ingred.CanisterId > 0)
                {
                    // For a fixed canister id, the canister must also be enabled (Disabled not 1)
                    // and have a component code. Example: CurrentAmount 50, MinLevel 10, MaxLevel
                    // 200 and preferred 60 give usable 40 < 60 and capacity 190 >= 60, so the id
                    // is reported. With preferred 250 the capacity test fails, and the id is
                    // reported only if NotEnoughSplit is 1.
                    if (canconfigs.Exists(s => s.CanisterId == ingred.CanisterId && s.Disabled != 1 && !string.IsNullOrEmpty(s.ComponentCode) && Math.Round(s.CurrentAmount - s.MinLevel, 3) < ingred.PreferredAmount && (Math.Round(s.MaxLevel - s.MinLevel, 3) >= ingred.PreferredAmount || driverconfig.Canisters.NotEnoughSplit == 1)))
                    {
                        shortcanids.Add(ingred.CanisterId);
                    }
                }
                else
                {
                    // An ingredient without a canister id is matched by ComponentCode among
                    // enabled canisters. With no match it is skipped; with one match the same
                    // short test as above applies.
                    var tempconfigs = canconfigs.Where(s => s.Disabled != 1 && s.ComponentCode == ingred.ComponentCode).ToList();
                    if (tempconfigs.Count > 0)
                    {
                        if (tempconfigs.Count == 1)
                        {
                            var canconfig = tempconfigs[0];
                            if (Math.Round(canconfig.CurrentAmount - canconfig.MinLevel, 3) < ingred.PreferredAmount && (Math.Round(canconfig.MaxLevel - canconfig.MinLevel, 3) >= ingred.PreferredAmount || driverconfig.Canisters.NotEnoughSplit == 1))
                            {
                                shortcanids.Add(canconfig.CanisterId);
                            }
                        }
                        else if (!tempconfigs.Exists(s => Math.Round(s.CurrentAmount - s.MinLevel, 3) >= ingred.PreferredAmount))
                        {
                            // Reached only when no single matching canister has enough usable
                            // amount. The candidates are joined to their channels and ordered by
                            // LastDispenseTime, oldest first, and Distinct keeps each canister's
                            // first appearance. So canids[0] is the canister whose channel
                            // dispensed least recently, and it is the one considered for
                            // refilling.
                            var canids = (from a in (from b in tempconfigs
                                                     join p in driverconfig.Channels.ChannelSet on b.CanisterId equals p.CanisterId
                                                     select new { b, p })
                                          orderby a.p.LastDispenseTime ascending
                                          select a.p.CanisterId).Distinct().ToList();
                            // Only the capacity or NotEnoughSplit test is left here, because the
                            // enclosing condition already proved that every candidate is below the
                            // preferred amount.
                            var canconfig = tempconfigs.First(s => s.CanisterId == canids[0]);
                            if (Math.Round(canconfig.MaxLevel - canconfig.MinLevel, 3) >= ingred.PreferredAmount || driverconfig.Canisters.NotEnoughSplit == 1)
                            {
                                shortcanids.Add(canconfig.CanisterId);
                            }
                        }
                    }
                }
            }
            return shortcanids;
        }

        /// <summary>
        /// 检查原料余量
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="job"></param>
        /// <returns></returns>
        public static List<int> CheckAmountBySimult(DispenserConfig driverconfig, DispenseJob job)
        {
            // Collects short canister ids for the Simult mode from SubJobs[0]. Fixed-id and
            // single-match ingredients use the same test as CheckAmountBySequence. When several
            // enabled canisters share the component, the method follows the same fullest-first
            // ordering and split formula as SetDispenseJobBySimult.
            var shortcanids = new List<int>();

            var canconfigs = driverconfig.Canisters.CanisterSet;
            foreach (var ingred in job.SubJobs[0].ColorIngredients)
            {
                if (ingred.CanisterId > 0)
                {
                    if (canconfigs.Exists(s => s.CanisterId == ingred.CanisterId && s.Disabled != 1 && !string.IsNullOrEmpty(s.ComponentCode) && Math.Round(s.CurrentAmount - s.MinLevel, 3) < ingred.PreferredAmount && (Math.Round(s.MaxLevel - s.MinLevel, 3) >= ingred.PreferredAmount || driverconfig.Canisters.NotEnoughSplit == 1)))
                    {
                        shortcanids.Add(ingred.CanisterId);
                    }
                }
                else
                {
                    var tempconfigs = canconfigs.Where(s => s.Disabled != 1 && s.ComponentCode == ingred.ComponentCode).ToList();
                    if (tempconfigs.Count > 0)
                    {
                        if (tempconfigs.Count == 1)
                        {
                            var canconfig = tempconfigs[0];
                            if (Math.Round(canconfig.CurrentAmount - canconfig.MinLevel, 3) < ingred.PreferredAmount && (Math.Round(canconfig.MaxLevel - canconfig.MinLevel, 3) >= ingred.PreferredAmount || driverconfig.Canisters.NotEnoughSplit == 1))
                            {
                                shortcanids.Add(canconfig.CanisterId);
                            }
                        }
                        else
                        {
                            // Sorts by usable amount, largest first, so the first cc entries below
                            // are the fullest canisters and tempconfigs[0] is the fullest one.
                            tempconfigs = tempconfigs.OrderByDescending(s => s.CurrentAmount - s.MinLevel).ToList();

                            // A split is used only when more than one barrel is allowed, the
                            // amount exceeds LargeDefineAmount and the amount is at least twice
                            // PluralMinAmount. Since there are at least two candidates, MaxBarrel
                            // is above 1 and the amount holds at least two PluralMinAmount units,
                            // cc is always at least 2 in this branch.
                            if (driverconfig.Canisters.MaxBarrel > 1 && ingred.PreferredAmount > driverconfig.Canisters.LargeDefineAmount && ingred.PreferredAmount >= driverconfig.Canisters.PluralMinAmount * 2)
                            {
                                var cc = Math.Min(tempconfigs.Count, driverconfig.Canisters.MaxBarrel);
                                if (driverconfig.Canisters.PluralMinAmount > 0)
                                {
                                    cc = Math.Min(cc, (int)(ingred.PreferredAmount / driverconfig.Canisters.PluralMinAmount));
                                }

                                // Each canister is tested against its equal share. Example:
                                // preferred 300, three candidates, MaxBarrel 2 and PluralMinAmount
                                // 100 give cc = min(3, 2) = 2, then min(2, 300 / 100 = 3) = 2. The
                                // two fullest canisters are each checked against 150.
                                var amount = Math.Round(ingred.PreferredAmount / cc, 3);
                                for (var i = 0; i < cc; i++)
                                {
                                    var canconfig = tempconfigs[i];
                                    // NotEnoughSplit is not consulted in this branch, so a share
                                    // that exceeds a canister's capacity never marks that canister
                                    // short.
                                    if (Math.Round(canconfig.CurrentAmount - canconfig.MinLevel, 3) < amount && Math.Round(canconfig.MaxLevel - canconfig.MinLevel, 3) >= amount)
                                    {
                                        shortcanids.Add(canconfig.CanisterId);
                                    }
                                }
                            }
                            else
                            {
                                // Without a split only the fullest canister is considered, so the
                                // ingredient is reported short only when even the best candidate
                                // lacks the amount.
                                var canconfig = tempconfigs[0];
                                if (Math.Round(canconfig.CurrentAmount - canconfig.MinLevel, 3) < ingred.PreferredAmount)
                                {
                                    if (Math.Round(canconfig.MaxLevel - canconfig.MinLevel, 3) >= ingred.PreferredAmount || driverconfig.Canisters.NotEnoughSplit == 1)
                                    {
                                        shortcanids.Add(canconfig.CanisterId);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return shortcanids;
        }

        /// <summary>
        /// 检查原料余量
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="job"></param>
        /// <returns></returns>
        public static List<int> CheckAmountByStillicide(DispenserConfig driverconfig, DispenseJob job)
        {
            // Collects short canister ids for the Stillicide mode. It first assigns every
            // ingredient of SubJobs[0] to a canister, then sums the amounts per canister. Several
            // small ingredients that land on one canister can therefore make it short together,
            // even if each one fits alone.
            var shortcanids = new List<int>();

            var ingreds = new List<ColorIngredient>();
            var canconfigs = driverconfig.Canisters.CanisterSet;
            foreach (var ingred in job.SubJobs[0].ColorIngredients)
            {
                if (ingred.CanisterId > 0)
                {
                    if (canconfigs.Exists(s => s.Disabled != 1 && s.CanisterId == ingred.CanisterId && !string.IsNullOrEmpty(s.ComponentCode)))
                    {
                        // A fixed-id ingredient is kept only when its canister is enabled and has
                        // a component code. The copy carries no ComponentCode, so the round-robin
                        // counter below does not count it.
                        ingreds.Add(new ColorIngredient { CanisterId = ingred.CanisterId, PreferredAmount = ingred.PreferredAmount });
                    }
                }
                else
                {
                    var tempconfigs = canconfigs.Where(s => s.Disabled != 1 && s.ComponentCode == ingred.ComponentCode).ToList();
                    if (tempconfigs.Count > 0)
                    {
                        if (tempconfigs.Count == 1)
                        {
                            ingreds.Add(new ColorIngredient { CanisterId = tempconfigs[0].CanisterId, ComponentCode = ingred.ComponentCode, PreferredAmount = ingred.PreferredAmount });
                        }
                        else
                        {
                            // Round-robin across channels: cc counts how many earlier entries of
                            // this component were already assigned, and it indexes into the
                            // channel list ordered by oldest LastDispenseTime. Example: with
                            // channels A (older) then B, the first ingredient of the component
                            // goes to A, the second to B and the third back to A. A canister with
                            // channels at several positions appears once per position, so it can
                            // get more than one turn in a round.
                            var cc = ingreds.Count(s => s.ComponentCode == ingred.ComponentCode);
                            var channelconfigs = GetSelectChannelConfigs(driverconfig, tempconfigs);
                            var channel = channelconfigs[cc % channelconfigs.Count];
                            ingreds.Add(new ColorIngredient { CanisterId = channel.CanisterId, ComponentCode = ingred.ComponentCode, PreferredAmount = ingred.PreferredAmount });
                        }
                    }
                }
            }

            // Each assigned canister is tested once, against the sum of all amounts routed to it.
            foreach (var cid in ingreds.Select(s => s.CanisterId).ToList().Distinct())
            {
                var canconfig = canconfigs.FirstOrDefault(s => s.CanisterId == cid);
                var samount = ingreds.Where(s => s.CanisterId == cid).Sum(s => s.PreferredAmount);
                // Short means the usable amount is below the sum while capacity can still hold it.
                // There is no NotEnoughSplit exception in this mode, so a sum larger than capacity
                // never reports the canister.
                if (Math.Round(canconfig.CurrentAmount - canconfig.MinLevel, 3) < samount && Math.Round(canconfig.MaxLevel - canconfig.MinLevel, 3) >= samount)
                {
                    shortcanids.Add(cid);
                }
            }

            return shortcanids;
        }

        /// <summary>
        /// 设置调色任务按顺序添加
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="job"></param>
        /// <returns></returns>
        public static List<ColorIngredient> SetDispenseJobBySequence(DispenserConfig driverconfig, ref DispenseJob job)
        {
            // Resolves each ingredient of SubJobs[0] to one canister and position for the Sequence
            // mode. The ingredient objects themselves are updated, so the job sees the new
            // CanisterId, PosId, codes, RGB and Density, as does the returned list, which keeps
            // input order. An ingredient whose component code matches no canister is left out of
            // the list. Canisters here are not filtered by Disabled.
            var ingreds = new List<ColorIngredient>();
            foreach (var ingred in job.SubJobs[0].ColorIngredients)
            {
                if (ingred.CanisterId > 0)
                {
                    // The position comes from the first channel listed for the canister, so a
                    // canister with channels at several positions always uses its first one in
                    // this mode.
                    var canconfig = driverconfig.Canisters.CanisterSet.FirstOrDefault(s => s.CanisterId == ingred.CanisterId);
                    var chanconfig = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == ingred.CanisterId);
                    ingred.CanisterId = canconfig.CanisterId;
                    ingred.PosId = chanconfig.Pos;
                    ingred.ComponentCode = canconfig.ComponentCode;
                    ingred.DisplayComponentCode = canconfig.ComponentCode;
                    ingred.RGB = canconfig.ComponentRGB;
                    ingred.Density = canconfig.ComponentDensity;
                    ingreds.Add(ingred);
                }
                else
                {
                    var canconfigs = driverconfig.Canisters.CanisterSet.Where(s => s.ComponentCode == ingred.ComponentCode).ToList();
                    if (canconfigs.Count == 1)
                    {
                        var chanconfig = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == canconfigs[0].CanisterId);
                        ingred.CanisterId = canconfigs[0].CanisterId;
                        ingred.PosId = chanconfig.Pos;
                        ingred.ComponentCode = canconfigs[0].ComponentCode;
                        ingred.DisplayComponentCode = canconfigs[0].ComponentCode;
                        ingred.RGB = canconfigs[0].ComponentRGB;
                        ingred.Density = canconfigs[0].ComponentDensity;
                        ingreds.Add(ingred);
                    }
                    else if (canconfigs.Count > 1)
                    {
                        // With several candidates, code, RGB and Density are taken from the first
                        // candidate, whichever canister is chosen below.
                        ingred.ComponentCode = canconfigs[0].ComponentCode;
                        ingred.DisplayComponentCode = canconfigs[0].ComponentCode;
                        ingred.RGB = canconfigs[0].ComponentRGB;
                        ingred.Density = canconfigs[0].ComponentDensity;
                        // Candidates are ordered by their channel's LastDispenseTime, oldest
                        // first. The loop takes the first one whose usable amount covers the
                        // preferred amount.
                        var canids = (from a in (from b in canconfigs
                                                 join p in driverconfig.Channels.ChannelSet on b.CanisterId equals p.CanisterId
                                                 select new { b, p })
                                      orderby a.p.LastDispenseTime ascending
                                      select a.p.CanisterId).Distinct().ToList();
                        foreach (var cid in canids)
                        {
                            var canconfig = canconfigs.First(s => s.CanisterId == cid);
                            if (Math.Round(canconfig.CurrentAmount - canconfig.MinLevel, 3) >= ingred.PreferredAmount)
                            {
                                ingred.CanisterId = cid;
                                break;
                            }
                        }

                        // CanisterId is still 0 or below only if no candidate had enough, in which
                        // case the least recently used canister is taken anyway. This test works
                        // because the branch is entered only for ingredients whose CanisterId was
                        // not positive.
                        if (ingred.CanisterId <= 0)
                        {
                            ingred.CanisterId = canids[0];
                        }
                        // The position is that of the first channel of the chosen canister.
                        ingred.PosId = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == ingred.CanisterId).Pos;
                        ingreds.Add(ingred);
                    }
                }
            }
            return ingreds;
        }

        /// <summary>
        /// 设置调色任务按同步添加
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="job"></param>
        /// <returns></returns>
        public static List<ColorIngredient> SetDispenseJobBySimult(DispenserConfig driverconfig, ref DispenseJob job)
        {
            // Resolves ingredients for the Simult mode. Unlike the Sequence version, it sets no
            // PosId on normal entries and copies IsManyPos (1 becomes true). Ingredients whose
            // fixed id or component code matches no canister are dropped. Large amounts of a
            // component held in several canisters are split into new ingredient objects, one per
            // canister.
            var ingreds = new List<ColorIngredient>();
            foreach (var ingred in job.SubJobs[0].ColorIngredients)
            {
                if (ingred.CanisterId > 0)
                {
                    var canconfig = driverconfig.Canisters.CanisterSet.FirstOrDefault(s => s.CanisterId == ingred.CanisterId);
                    // A fixed id that matches no canister is skipped rather than raising an error.
                    if (canconfig != null)
                    {
                        ingred.CanisterId = canconfig.CanisterId;
                        ingred.ComponentCode = canconfig.ComponentCode;
                        ingred.DisplayComponentCode = canconfig.ComponentCode;
                        ingred.RGB = canconfig.ComponentRGB;
                        ingred.Density = canconfig.ComponentDensity;
                        ingred.IsManyPos = canconfig.IsManyPos == 1;
                        ingreds.Add(ingred);
                    }
                }
                else
                {
                    var canconfigs = driverconfig.Canisters.CanisterSet.Where(s => s.ComponentCode == ingred.ComponentCode).ToList();
                    if (canconfigs.Count > 0)
                    {
                        if (canconfigs.Count == 1)
                        {
                            ingred.CanisterId = canconfigs[0].CanisterId;
                            ingred.ComponentCode = canconfigs[0].ComponentCode;
                            ingred.DisplayComponentCode = canconfigs[0].ComponentCode;
                            ingred.RGB = canconfigs[0].ComponentRGB;
                            ingred.Density = canconfigs[0].ComponentDensity;
                            ingred.IsManyPos = canconfigs[0].IsManyPos == 1;
                            ingreds.Add(ingred);
                        }
                        else
                        {
                            // Sorts fullest canister first. Its data is copied into the original
                            // ingredient, which is what gets dispensed when no split happens.
                            canconfigs = canconfigs.OrderByDescending(s => s.CurrentAmount - s.MinLevel).ToList();
                            ingred.CanisterId = canconfigs[0].CanisterId;
                            ingred.ComponentCode = canconfigs[0].ComponentCode;
                            ingred.DisplayComponentCode = canconfigs[0].ComponentCode;
                            ingred.RGB = canconfigs[0].ComponentRGB;
                            ingred.Density = canconfigs[0].ComponentDensity;
                            ingred.IsManyPos = canconfigs[0].IsManyPos == 1;

                            // Uses the same split condition and cc formula as CheckAmountBySimult,
                            // so cc is at least 2 here.
                            if (driverconfig.Canisters.MaxBarrel > 1 && ingred.PreferredAmount > driverconfig.Canisters.LargeDefineAmount && ingred.PreferredAmount >= driverconfig.Canisters.PluralMinAmount * 2)
                            {
                                var cc = Math.Min(canconfigs.Count, driverconfig.Canisters.MaxBarrel);
                                if (driverconfig.Canisters.PluralMinAmount > 0)
                                {
                                    cc = Math.Min(cc, (int)(ingred.PreferredAmount / driverconfig.Canisters.PluralMinAmount));
                                }

                                var amount = Math.Round(ingred.PreferredAmount / cc, 3);
                                for (var i = 0; i < cc; i++)
                                {
                                    var ingr = new ColorIngredient();
                                    ingr.CanisterId = canconfigs[i].CanisterId;
                                    ingr.ComponentCode = ingred.ComponentCode;
                                    ingr.DisplayComponentCode = ingred.DisplayComponentCode;
                                    ingr.RGB = ingred.RGB;
                                    ingr.Density = ingred.Density;
                                    // All shares are equal except the last, which takes the
                                    // remainder so the parts add up exactly to the preferred
                                    // amount. Example: 100 over 3 canisters gives 33.333, 33.333
                                    // and 100 - 66.666 = 33.334.
                                    ingr.PreferredAmount = i < cc - 1 ? amount : Math.Round(Math.Round(ingred.PreferredAmount - amount * (cc - 1), 6), 3);
                                    // Split parts are marked single-position whatever the
                                    // canister's IsManyPos setting is.
                                    ingr.IsManyPos = false;
                                    ingreds.Add(ingr);
                                }
                                // When the amount is split, the original ingredient is not added
                                // to the result. PosId -1 marks it in the job's list, which still
                                // holds it, while only the new parts are returned.
                                ingred.PosId = -1;
                            }
                            else
                            {
                                ingreds.Add(ingred);
                            }
                        }
                    }
                }
            }
            return ingreds;
        }

        /// <summary>
        /// 设置调色任务按序列添加
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="job"></param>
        /// <returns></returns>
        public static List<ColorIngredient> SetDispenseJobByStillicide(DispenserConfig driverconfig, ref DispenseJob job)
        {
            // Resolves ingredients for the Stillicide mode, setting TaskId to 1 when it is not
            // positive and assigning both canister and position. Matching by component code
            // ignores Disabled, and an ingredient with no match is dropped. The result is
            // reordered by TaskId, then PosId.
            var ingreds = new List<ColorIngredient>();
            foreach (var ingred in job.SubJobs[0].ColorIngredients)
            {
                if (ingred.CanisterId > 0)
                {
                    var canconfig = driverconfig.Canisters.CanisterSet.FirstOrDefault(s => s.CanisterId == ingred.CanisterId);
                    var chanconfig = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == ingred.CanisterId);
                    ingred.TaskId = ingred.TaskId > 0 ? ingred.TaskId : 1;
                    ingred.CanisterId = canconfig.CanisterId;
                    ingred.PosId = chanconfig.Pos;
                    ingred.ComponentCode = canconfig.ComponentCode;
                    ingred.DisplayComponentCode = canconfig.ComponentCode;
                    ingred.RGB = canconfig.ComponentRGB;
                    ingred.Density = canconfig.ComponentDensity;
                    ingreds.Add(ingred);
                }
                else
                {
                    var canconfigs = driverconfig.Canisters.CanisterSet.Where(s => s.ComponentCode == ingred.ComponentCode).ToList();
                    if (canconfigs.Count == 1)
                    {
                        var chanconfig = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == canconfigs[0].CanisterId);
                        ingred.TaskId = ingred.TaskId > 0 ? ingred.TaskId : 1;
                        ingred.CanisterId = canconfigs[0].CanisterId;
                        ingred.PosId = chanconfig.Pos;
                        ingred.ComponentCode = canconfigs[0].ComponentCode;
                        ingred.DisplayComponentCode = canconfigs[0].ComponentCode;
                        ingred.RGB = canconfigs[0].ComponentRGB;
                        ingred.Density = canconfigs[0].ComponentDensity;
                        ingreds.Add(ingred);
                    }
                    else if (canconfigs.Count > 1)
                    {
                        // Round-robin as in CheckAmountByStillicide: the count of earlier entries
                        // with this component code picks the next channel in oldest-first order.
                        // Here fixed-id entries also carry their canister's component code, so
                        // they take part in the count.
                        var cc = ingreds.Count(s => s.ComponentCode == ingred.ComponentCode);
                        var channelconfigs = GetSelectChannelConfigs(driverconfig, canconfigs);
                        var channel = channelconfigs[cc % channelconfigs.Count];
                        var canconfig = canconfigs.FirstOrDefault(s => s.CanisterId == channel.CanisterId);
                        ingred.TaskId = ingred.TaskId > 0 ? ingred.TaskId : 1;
                        ingred.CanisterId = canconfig.CanisterId;
                        ingred.PosId = channel.Pos;
                        ingred.ComponentCode = canconfig.ComponentCode;
                        ingred.RGB = canconfig.ComponentRGB;
                        ingred.Density = canconfig.ComponentDensity;
                        ingreds.Add(ingred);
                    }
                }
            }

            // OrderBy and ThenBy are stable, so entries with equal TaskId and PosId keep their
            // input order.
            ingreds = ingreds.OrderBy(s => s.TaskId).ThenBy(s => s.PosId).ToList();
            return ingreds;
        }

        /// <summary>
        /// 解析需要添加的原料
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="ingd"></param>
        /// <returns></returns>
        public static List<ColorIngredient> AnalysisColorIngredient(DispenserConfig driverconfig, ColorIngredient ingd)
        {
            // Expands one ingredient into the portions to dispense, each a copy with its own
            // canister id, amount and weighing. A fixed canister id, or a component with no
            // matching canister, returns the ingredient unchanged. Portions are built only when
            // the amount exceeds LargeDefineAmount and no single candidate holds it.
            var ingreds = new List<ColorIngredient>();

            if (ingd.CanisterId > 0)
            {
                ingreds.Add(ingd);
            }
            else
            {
                var tempconfigs = driverconfig.Canisters.CanisterSet.Where(s => s.ComponentCode == ingd.ComponentCode).ToList();
                if (tempconfigs.Count <= 0)
                {
                    ingreds.Add(ingd);
                }
                else
                {
                    // With one candidate, or with total capacity too small and splitting disabled,
                    // the whole amount goes to the first candidate. && binds tighter than ||, so
                    // the capacity test only matters when there are several candidates.
                    if (tempconfigs.Count == 1 || Math.Round(tempconfigs.Sum(s => s.MaxLevel - s.MinLevel), 3) < ingd.PreferredAmount && driverconfig.Canisters.NotEnoughSplit != 1)
                    {
                        ingd.CanisterId = tempconfigs[0].CanisterId;
                        ingreds.Add(ingd);
                    }
                    else if (ingd.PreferredAmount <= driverconfig.Canisters.LargeDefineAmount || tempconfigs.Exists(s => Math.Round(s.CurrentAmount - s.MinLevel, 3) >= ingd.PreferredAmount))
                    {
                        // Small amounts, or amounts that one candidate can cover, are returned
                        // with CanisterId still not positive, so the canister choice is left open.
                        // FindCansterIdBySequence is one method here that resolves such an
                        // ingredient.
                        ingreds.Add(ingd);
                    }
                    else
                    {
                        // Usable amounts below PluralMinAmount count as zero. If the rest covers
                        // the amount, it is split greedily over current stock, fullest first.
                        // Example with PluralMinAmount 100 and preferred 500: usable 350 and 300
                        // give portions 350 then 150. Usable 450 and 300 give 400 then 100,
                        // because taking 450 would leave 50, which is below the minimum portion.
                        if (Math.Round(tempconfigs.Sum(s => s.CurrentAmount - s.MinLevel < driverconfig.Canisters.PluralMinAmount ? 0 : s.CurrentAmount - s.MinLevel), 3) >= ingd.PreferredAmount)
                        {
                            //计算扣除点胶量的余量
                            tempconfigs = tempconfigs.OrderByDescending(s => Math.Round(s.CurrentAmount - s.MinLevel, 3)).ToList();
                            var pamount = ingd.PreferredAmount;
                            var pweighing = ingd.PreferredWeighing;
                            foreach (var tempconfig in tempconfigs)
                            {
                                if (pamount <= 0)
                                {
                                    break;
                                }

                                // Rounding to 6 places first clears floating-point noise from the
                                // subtraction before the final rounding to 3 places. The same
                                // pattern is used throughout.
                                var camount = Math.Round(Math.Round(tempconfig.CurrentAmount - tempconfig.MinLevel, 6), 3);
                                var paddamount = 0.0;
                                if (pamount <= camount)
                                {
                                    paddamount = pamount;
                                }
                                else
                                {
                                    // When taking the whole stock would leave a remainder smaller
                                    // than PluralMinAmount, this portion is cut so that exactly
                                    // PluralMinAmount is left for the next canister.
                                    paddamount = pamount - camount < driverconfig.Canisters.PluralMinAmount ? Math.Round(Math.Round(pamount - driverconfig.Canisters.PluralMinAmount, 6), 3) : camount;
                                }

                                // Weighing is split in the same proportion as the amount, and both
                                // remainders carry forward, so the last portion receives whatever
                                // weighing is left. Example: weighing 50 for amount 500 and a
                                // portion of 400 give 40, leaving 10 for the remaining 100.
                                var weighing = Math.Round(Math.Round((pweighing * paddamount / pamount), 6), 3);
                                // Each portion starts as a deep copy of the original, then gets
                                // its own canister, amount and weighing.
                                var cltmpd = ModelExpand.DeepClone(ingd);
                                cltmpd.CanisterId = tempconfig.CanisterId;
                                cltmpd.PreferredAmount = paddamount;
                                cltmpd.PreferredWeighing = weighing;
                                ingreds.Add(cltmpd);

                                pamount = Math.Round(Math.Round(pamount - paddamount, 6), 3);
                                pweighing = Math.Round(Math.Round(pweighing - weighing, 6), 3);
                            }
                        }
                        else
                        {
                            //计算未扣除点胶量的余量
                            var canids = (from a in (from b in tempconfigs
                                                     join p in driverconfig.Channels.ChannelSet on b.CanisterId equals p.CanisterId
                                                     select new { b, p })
                                          orderby a.p.LastDispenseTime ascending
                                          select a.p.CanisterId).Distinct().ToList();
                            // Stock is not enough even when every canister is counted, so the
                            // amount is split by capacity (MaxLevel minus MinLevel) instead.
                            // Canisters are visited in order of least recent channel use, and each
                            // portion is no larger than one canister's capacity.
                            var pamount = ingd.PreferredAmount;
                            var pweighing = ingd.PreferredWeighing;
                            // The candidate list is walked again and again until the whole amount
                            // is assigned, so one canister can receive several portions. Example:
                            // two canisters of capacity 200, amount 700 and PluralMinAmount 50
                            // give portions 200, 200, 200 and 100.
                            while (pamount > 0)
                            {
                                foreach (var id in canids)
                                {
                                    if (pamount <= 0)
                                    {
                                        break;
                                    }

                                    var tempconfig = tempconfigs.First(s => s.CanisterId == id);
                                    var camount = Math.Round(Math.Round(tempconfig.MaxLevel - tempconfig.MinLevel, 6), 3);
                                    var paddamount = 0.0;
                                    if (pamount <= camount)
                                    {
                                        paddamount = pamount;
                                    }
                                    else
                                    {
                                        // Applies the same minimum-portion rule as above, except
                                        // that the remainder is rounded to 3 places before the
                                        // comparison.
                                        paddamount = Math.Round(pamount - camount, 3) < driverconfig.Canisters.PluralMinAmount ? Math.Round(Math.Round(pamount - driverconfig.Canisters.PluralMinAmount, 6), 3) : camount;
                                    }

                                    var weighing = Math.Round(Math.Round((pweighing * paddamount / pamount), 6), 3);
                                    var cltmpd = ModelExpand.DeepClone(ingd);
                                    cltmpd.CanisterId = tempconfig.CanisterId;
                                    cltmpd.PreferredAmount = paddamount;
                                    cltmpd.PreferredWeighing = weighing;
                                    ingreds.Add(cltmpd);

                                    pamount = Math.Round(Math.Round(pamount - paddamount, 6), 3);
                                    pweighing = Math.Round(Math.Round(pweighing - weighing, 6), 3);
                                }
                            }
                        }
                    }
                }
            }

            return ingreds;
        }

        /// <summary>
        /// 计算上下部分加料量
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="canisterid"></param>
        /// <param name="posid"></param>
        /// <param name="preferamount"></param>
        /// <returns></returns>
        public static KeyValuePair<double, double> ComputeUpAndDownAmount(DispenserConfig driverconfig, int canisterid, int posid, double preferamount)
        {
            // Splits an amount into two parts, returned as Key (up amount) and Value (down
            // amount), for a canister served by a pump A channel and a pump B channel. A posid of
            // 0 accepts any position; otherwise both channels must be at that position. amount1
            // and amount2 are what each channel delivers at diffmaxstep steps according to its
            // calibration, and diffamount shifts the split near each boundary, as the cases below
            // show.
            double upamount = 0, downamount = 0;

            var canaster = driverconfig.Canisters.CanisterSet.FirstOrDefault(s => s.CanisterId == canisterid);
            var chanconfig1 = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == canisterid && s.PumpModel == (int)dPumpModel.A && (posid == 0 || s.Pos == posid));
            var chanconfig2 = driverconfig.Channels.ChannelSet.First(s => s.CanisterId == canisterid && s.PumpModel == (int)dPumpModel.B && (posid == 0 || s.Pos == posid));
            // Per-canister DiffMaxStep and DiffAmount take precedence. A value of 0 or below falls
            // back to the dispenser-wide setting.
            var diffmaxstep = canaster.DiffMaxStep > 0 ? canaster.DiffMaxStep : driverconfig.Canisters.DiffMaxStep;
            var diffamount = canaster.DiffAmount > 0 ? canaster.DiffAmount : driverconfig.Canisters.DiffAmount;

            var amount1 = chanconfig1.GetAmountByCalibration(diffmaxstep);
            var amount2 = chanconfig2.GetAmountByCalibration(diffmaxstep);

            // Stages: up to amount1, everything goes up. Up to amount1 + diffamount, the down part
            // is exactly diffamount (amount1 10, diffamount 1 and preferred 10.5 give 9.5 and 1).
            // Up to amount1 + amount2, the up part is capped at amount1. Up to amount1 + amount2 +
            // diffamount, the up part becomes amount1 + diffamount.
            if (preferamount <= amount1)
            {
                upamount = preferamount;
                downamount = 0;
            }
            else if (preferamount <= amount1 + diffamount)
            {
                upamount = Math.Round(Math.Round(preferamount - diffamount, 6), 3);
                downamount = diffamount;
            }
            else if (preferamount <= amount1 + amount2)
            {
                upamount = amount1;
                downamount = Math.Round(Math.Round(preferamount - amount1, 6), 3);
            }
            else if (preferamount <= amount1 + amount2 + diffamount)
            {
                upamount = amount1 + diffamount;
                downamount = Math.Round(Math.Round(preferamount - amount1 - diffamount, 6), 3);
            }
            else
            {
                // Beyond one full pair, count is how many whole amount1 + amount2 cycles fit, and
                // leftamount is placed by the same stage rules on top of count * amount1. Example:
                // amount1 10, amount2 8, diffamount 1 and preferred 45 give count 2 and leftamount
                // 9. Since 9 is above 1 and within 10, up is 29 and down is 16.
                var count = (int)(preferamount / (amount1 + amount2));
                var leftamount = preferamount - count * (amount1 + amount2);
                if (leftamount <= diffamount)
                {
                    upamount = count * amount1 + diffamount;
                    downamount = Math.Round(Math.Round(preferamount - upamount, 6), 3);
                }
                else if (leftamount <= amount1)
                {
                    upamount = count * amount1 + leftamount;
                    downamount = Math.Round(Math.Round(preferamount - upamount, 6), 3);
                }
                else if (leftamount <= amount1 + diffamount)
                {
                    upamount = Math.Round(Math.Round(count * amount1 + leftamount - diffamount, 6), 3);
                    downamount = Math.Round(Math.Round(preferamount - upamount, 6), 3);
                }
                else
                {
                    upamount = (count + 1) * amount1;
                    downamount = Math.Round(Math.Round(preferamount - upamount, 6), 3);
                }
            }
            return new KeyValuePair<double, double>(upamount, downamount);
        }

        /// <summary>
        /// 计算大小步加料量
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="canisterid"></param>
        /// <param name="preferamount"></param>
        /// <param name="bigstep"></param>
        /// <returns></returns>
        public static KeyValuePair<double, double> ComputeBigAndSmallAmount(DispenserConfig driverconfig, int canisterid, double preferamount, out int bigstep)
        {
            // Splits an amount into a part delivered as a whole number of calibrated steps (Key)
            // and a remainder (Value). It uses the first pump A channel of the canister and the
            // MinAmount of that channel's pump type. bigstep returns the step count for the Key
            // part.
            var chanconfig = driverconfig.Channels.ChannelSet.FirstOrDefault(s => s.CanisterId == canisterid && s.PumpModel == (int)dPumpModel.A);
            var pumpconfig = driverconfig.PumpTypes.PumpTypeSet.FirstOrDefault(s => s.TypeCode == chanconfig.PumpType);
            // Gets the step count the calibration gives for the full amount. At zero or below no
            // big part is possible, and the whole amount is returned as the remainder.
            bigstep = chanconfig.GetStepsByCalibration(preferamount);
            if (bigstep > 0)
            {
                var staticamount = chanconfig.GetAmountByCalibration(bigstep);
                // Steps undershoot: the leftover becomes the small part unless it is below
                // MinAmount. In that case the whole amount is put in the big part and bigstep is
                // unchanged.
                if (staticamount <= preferamount)
                {
                    var leftamount = Math.Round(Math.Round(preferamount - staticamount, 6), 3);
                    if (leftamount < pumpconfig.MinAmount)
                    {
                        return new KeyValuePair<double, double>(preferamount, 0);
                    }
                    return new KeyValuePair<double, double>(staticamount, leftamount);
                }
                else
                {
                    // Steps overshoot: one step fewer is used and the rest becomes the small part.
                    // diff equals the overshoot; if it is below MinAmount, the whole amount stays
                    // in the big part at the original step count. Example: if the calibration maps
                    // 20 steps to 2.0 and 19 to 1.9, preferamount 1.95 and MinAmount 0.02 give
                    // diff 0.05, so bigstep becomes 19 and the result is 1.9 and 0.05.
                    var preamount = chanconfig.GetAmountByCalibration(bigstep - 1);
                    var rightamount = Math.Round(Math.Round(preferamount - preamount, 6), 3);
                    var diff = Math.Round(Math.Round(Math.Round(staticamount - preamount, 6), 3) - rightamount, 3);
                    if (diff < pumpconfig.MinAmount)
                    {
                        return new KeyValuePair<double, double>(preferamount, 0);
                    }
                    bigstep = bigstep - 1;
                    return new KeyValuePair<double, double>(preamount, rightamount);
                }
            }
            return new KeyValuePair<double, double>(0, preferamount);
        }
        /// <summary>
        /// 原料分配到多个工位
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="canisterid"></param>
        /// <param name="preferamount"></param>
        /// <returns></returns>
        public static Dictionary<int, double> SpitAmountByManyPos(DispenserConfig driverconfig, int canisterid, double preferamount)
        {
            // Spreads one canister's amount over its positions and returns position id mapped to
            // amount. With no positions the dictionary is empty; with one position the whole
            // amount goes there.
            var haddconfigs = new Dictionary<int, double>();
            var posids = driverconfig.Channels.GetPosIds(canisterid);
            if (posids.Count > 1)
            {
                // Uses the same large-amount condition as the Simult split. When PluralMinAmount
                // is above 0 the amount holds at least two of it, so cc is at least 2. The first
                // cc positions in GetPosIds order get equal shares, with the remainder on the
                // last.
                if (preferamount > driverconfig.Canisters.LargeDefineAmount && preferamount >= driverconfig.Canisters.PluralMinAmount * 2)
                {
                    var cc = driverconfig.Canisters.PluralMinAmount > 0 ? Math.Min(posids.Count, (int)(preferamount / driverconfig.Canisters.PluralMinAmount)) : posids.Count;
                    var amount = Math.Round(preferamount / cc, 3);
                    for (var i = 0; i < cc; i++)
                    {
                        haddconfigs.Add(posids[i], i < cc - 1 ? amount : Math.Round(Math.Round(preferamount - amount * (cc - 1), 6), 3));
                    }
                }
                else
                {
                    // Otherwise the whole amount goes to one position: that of the channel with
                    // the oldest LastDispenseTime among channels whose Pos is in the list.
                    var chanconfig = driverconfig.Channels.ChannelSet.Where(s => posids.Contains(s.Pos)).OrderBy(s => s.LastDispenseTime).First();
                    haddconfigs.Add(chanconfig.Pos, preferamount);
                }
            }
            else if (posids.Count == 1)
            {
                haddconfigs.Add(posids[0], preferamount);
            }
            return haddconfigs;
        }

        /// <summary>
        /// 获得需要冲洗的通道
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="cids"></param>
        /// <returns></returns>
        public static List<ChannelConfig> GetCanPugureChannels(DispenserConfig driverconfig, int[] cids)
        {
            // Returns every channel of the listed canisters, so a canister with several positions
            // or pumps yields several channels. An empty array gives an empty list.
            return driverconfig.Channels.ChannelSet.Where(s => cids.Contains(s.CanisterId)).ToList();
        }

        /// <summary>
        /// 生成冲洗任务分析信息
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        public static PurgeAnalysisInfo CreatePurgeAnalysis(DispenserConfig driverconfig, ChannelConfig channel)
        {
            // Builds the purge settings for one channel. PurgeAmount, ExtraSteps and HomeSteps use
            // the channel's own value when it is above 0, and the dispenser-wide channel default
            // otherwise.
            var purge = new PurgeAnalysisInfo();
            purge.CanisterId = channel.CanisterId;
            purge.PosId = channel.Pos;
            purge.ChannelId =  channel.ChannelId;
            purge.PumpModel = channel.PumpModel;
            purge.PurgeAmount = Math.Round(channel.PurgeAmount > 0 ? channel.PurgeAmount : driverconfig.Channels.PurgeAmount, 3);
            // Steps come from the channel's calibration for the rounded amount. The speeds chosen
            // for that step count give the Key as UpSpeed and the Value as DownSpeed.
            purge.PurgeStep = channel.GetStepsByCalibration(purge.PurgeAmount);
            purge.ExtraSteps = channel.ExtraSteps > 0 ? channel.ExtraSteps : driverconfig.Channels.ExtraSteps;
            purge.HomeSteps = channel.HomeSteps > 0 ? channel.HomeSteps : driverconfig.Channels.HomeSteps;
            var speeds = channel.GetSpeedsByStep(purge.PurgeStep);
            purge.UpSpeed = speeds.Key;
            purge.DownSpeed = speeds.Value;
            return purge;
        }

        /// <summary>
        /// 设置原料排序
        /// </summary>
        /// <param name="ingreds"></param>
        /// <param name="driverconfig"></param>
        /// <param name="currentcan"></param>
        /// <returns></returns>
        public static List<ColorIngredient> SetIngredientSort(List<ColorIngredient> ingreds, DispenserConfig driverconfig, int currentcan)
        {
            // Orders the ingredients to dispense; zero or one item returns a new copy of the list.
            // DescSort and AscSort order only by amount. The other rules order by position
            // starting from currentcan, and MaxFirst and MaxLast first pull out the largest
            // amount. Under those two rules Remove acts on the caller's list, which loses that
            // item.
            if (ingreds.Count <= 1)
            {
                return ingreds.ToList();
            }

            if (driverconfig.Canisters.DispenseOrderRule == (int)dDispenseOrderRule.DescSort)
            {
                return ingreds.OrderByDescending(s => s.PreferredAmount).ToList();
            }
            else if (driverconfig.Canisters.DispenseOrderRule == (int)dDispenseOrderRule.AscSort)
            {
                return ingreds.OrderBy(s => s.PreferredAmount).ToList();
            }

            ColorIngredient maxcon = null;
            if (driverconfig.Canisters.DispenseOrderRule == (int)dDispenseOrderRule.MaxFirst || driverconfig.Canisters.DispenseOrderRule == (int)dDispenseOrderRule.MaxLast)
            {
                // If several ingredients share the largest amount, the first in list order is
                // taken.
                var maxamount = ingreds.Max(s => s.PreferredAmount);
                maxcon = ingreds.First(s => s.PreferredAmount == maxamount);
                ingreds.Remove(maxcon);

                if (driverconfig.Canisters.DispenseOrderRule == (int)dDispenseOrderRule.MaxFirst)
                {
                    // With MaxFirst the route is planned from the largest item's position, since
                    // that item is dispensed first.
                    currentcan = maxcon.PosId;
                }
            }

            // Position order is a one-way sweep unless GrailReversal is 1. Even then, a Usual
            // dispenser with EmptyPosition and DispenseEmptyPos both set to 1 still uses the
            // sweep. Otherwise the nearest-next route on a ring of PosCount positions is used.
            // FindFirstPosId makes the same choice.
            if (driverconfig.GrailReversal != 1 || driverconfig.DispenserType == dDispenserType.Usual && driverconfig.Canisters.EmptyPosition == 1 && driverconfig.Canisters.DispenseEmptyPos==1)
            {
                ingreds = IngredientCommonSort(ingreds, currentcan);
            }
            else
            {
                ingreds = IngredientShortestSort(ingreds, currentcan, driverconfig.PosCount);
            }

            if (maxcon != null)
            {
                if (driverconfig.Canisters.DispenseOrderRule == (int)dDispenseOrderRule.MaxFirst)
                {
                    ingreds.Insert(0, maxcon);
                }
                else
                {
                    ingreds.Add(maxcon);
                }
            }

            return ingreds;
        }

        /// <summary>
        /// 设置解析信息排序
        /// </summary>
        /// <param name="snalysisinfos"></param>
        /// <param name="driverconfig"></param>
        /// <returns></returns>
        public static List<DispenseAnalysisInfo> SetAnalysisInfosSort(List<DispenseAnalysisInfo> snalysisinfos, DispenserConfig driverconfig)
        {
            // Reorders by DispenserSteps only under DescSort or AscSort, and only with more than
            // one item. In every other case the same list instance passed in is returned, not a
            // copy.
            var sortanalysisinfos = snalysisinfos;
            if (snalysisinfos.Count > 1)
            {
                switch (driverconfig.Canisters.DispenseOrderRule)
                {
                    case (int)dDispenseOrderRule.DescSort:
                        sortanalysisinfos = snalysisinfos.OrderByDescending(s => s.DispenserSteps).ToList();
                        break;
                    case (int)dDispenseOrderRule.AscSort:
                        sortanalysisinfos = snalysisinfos.OrderBy(s => s.DispenserSteps).ToList();
                        break;
                }
            }

            return sortanalysisinfos;
        }

        /// <summary>
        /// 根据预修配置计算实际点胶量
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="ingred"></param>
        /// <param name="isapchannel">是否AP通道</param>
        /// <returns></returns>
        public static double SplitPreAmount(DispenserConfig driverconfig, ColorIngredient ingred, bool isapchannel)
        {
            // Sets the ingredient's CurrentAmount, PreRepairStatus and CumulativeAmount, and
            // returns the amount to dispense now. The default is the full amount with status 0. A
            // reduction applies only when PreRepairEnable is 1 and the preferred amount is above
            // RepairThreshold.
            ingred.CurrentAmount = ingred.PreferredAmount;
            ingred.PreRepairStatus = 0;

            if (driverconfig.PreRepairEnable == 1 && ingred.PreferredAmount > driverconfig.RepairThreshold)
            {
                switch (driverconfig.PreRepairType)
                {
                    case (int)dPreRepairType.RepairAmount:
                        // A fixed RepairAmount is subtracted only when it is below the threshold.
                        // Because the preferred amount is above the threshold, this keeps the
                        // result positive. Status 2 marks this kind of reduction.
                        if (driverconfig.RepairAmount < driverconfig.RepairThreshold)
                        {
                            ingred.CurrentAmount = Math.Round(Math.Round(ingred.PreferredAmount - driverconfig.RepairAmount, 6), 3);
                            ingred.PreRepairStatus = 2;
                        }
                        break;
                    case (int)dPreRepairType.RepairPercent:
                        var repaircent = driverconfig.GetRepairPercent(ingred.PreferredAmount);
                        // Applies a percent reduction, skipped for AP channels and when the
                        // percent is 1 or more. Example: if GetRepairPercent returns 0.05 for 100,
                        // CurrentAmount becomes 95 and the status is 1.
                        if (repaircent < 1 && !isapchannel)
                        {
                            ingred.CurrentAmount = Math.Round(Math.Round(ingred.PreferredAmount * (1 - repaircent), 6), 3);
                            ingred.PreRepairStatus = 1;
                        }
                        break;
                    case (int)dPreRepairType.AllChnPercent:
                    // Both channel-percent types reduce the same way but also apply to AP
                    // channels, since isapchannel is not checked here.
                    case (int)dPreRepairType.ApChnPercent:
                        var chnrepaircent = driverconfig.GetRepairPercent(ingred.PreferredAmount);
                        if (chnrepaircent < 1)
                        {
                            ingred.CurrentAmount = Math.Round(Math.Round(ingred.PreferredAmount * (1 - chnrepaircent), 6), 3);
                            ingred.PreRepairStatus = 1;
                        }
                        break;
                }
            }

            // CumulativeAmount starts equal to the amount actually dispensed in this step.
            ingred.CumulativeAmount = ingred.CurrentAmount;

            return ingred.CurrentAmount;
        }

        public static int FindCansterIdBySequence(ColorIngredient ingred, DispenserConfig driverconfig)
        {
            // Returns the canister id an ingredient would use in the Sequence mode, without
            // changing the ingredient. That is its own id if positive, or the only match by
            // component code. Among several matches it is the least recently used canister with
            // enough usable amount, falling back to the least recently used one. Returns 0 when no
            // canister has the component.
            var cansterid = 0;
            if (ingred.CanisterId > 0)
            {
                cansterid = ingred.CanisterId;
            }
            else
            {
                var canconfigs = driverconfig.Canisters.CanisterSet.Where(s => s.ComponentCode == ingred.ComponentCode).ToList();
                if (canconfigs.Count == 1)
                {
                    cansterid = canconfigs[0].CanisterId;
                }
                else if (canconfigs.Count > 1)
                {
                    var canids = (from a in (from b in canconfigs
                                             join p in driverconfig.Channels.ChannelSet on b.CanisterId equals p.CanisterId
                                             select new { b, p })
                                  orderby a.p.LastDispenseTime ascending
                                  select a.p.CanisterId).Distinct().ToList();
                    cansterid = canids[0];
                    foreach (var id in canids)
                    {
                        var conf = canconfigs.First(s => s.CanisterId == id);
                        if (Math.Round(conf.CurrentAmount - conf.MinLevel, 3) >= ingred.PreferredAmount)
                        {
                            cansterid = id;
                            break;
                        }
                    }
                }
            }
            return cansterid;
        }

        /// <summary>
        /// 获得第一个工位ID
        /// </summary>
        /// <param name="posidset"></param>
        /// <param name="driverconfig"></param>
        /// <param name="currentcan"></param>
        /// <returns></returns>
        public static int FindFirstPosId(List<int> posidset, DispenserConfig driverconfig, int currentcan)
        {
            // Picks the first position to visit from posidset, making the same sweep-or-ring
            // choice as SetIngredientSort. A single entry is returned directly.
            var posid = 0;
            if (posidset.Count <= 1)
            {
                posid = posidset[0];
            }
            else if (driverconfig.GrailReversal != 1 || driverconfig.DispenserType == dDispenserType.Usual && driverconfig.Canisters.EmptyPosition == 1 && driverconfig.Canisters.DispenseEmptyPos == 1)
            {
                // Sweep: the smallest position at or after currentcan, wrapping to the smallest
                // overall. Example: {2, 5, 9} with currentcan 6 gives 9; with currentcan 10 it
                // gives 2.
                var tempids = posidset.OrderBy(s => s).ToList();
                posid = tempids[0];
                foreach (var tempid in tempids)
                {
                    if (tempid >= currentcan)
                    {
                        posid = tempid;
                        break;
                    }
                }
            }
            else
            {
                // Ring: the position nearest to currentcan by GetLenght, with ties going to the
                // earliest in posidset. The lookup finds the graph's start node, which is inserted
                // first.
                var gnodes = CreateGNodes(posidset, currentcan, driverconfig.PosCount);
                var minrank = gnodes.First(g => g.NodeId == currentcan).DNodes.Min(d => d.Rank);
                posid = gnodes.First(g => g.NodeId == currentcan).DNodes.First(d => d.Rank == minrank).NodeId;
            }
            return posid;
        }

        /// <summary>
        /// 常规排序
        /// </summary>
        /// <param name="ingreds"></param>
        /// <param name="currentcan"></param>
        /// <returns></returns>
        private static List<ColorIngredient> IngredientCommonSort(List<ColorIngredient> ingreds, int currentcan)
        {
            // Sweep order: positions at or after currentcan in ascending order, then the ones
            // before it in ascending order. Example: currentcan 5 and positions 1, 7, 3, 9 give 7,
            // 9, 1, 3.
            var list = new List<ColorIngredient>();
            var cons1 = new List<ColorIngredient>();
            var cons2 = new List<ColorIngredient>();
            foreach (var ingred in ingreds)
            {
                if (ingred.PosId >= currentcan)
                {
                    cons1.Add(ingred);
                }
                else
                {
                    cons2.Add(ingred);
                }
            }
            list.AddRange(cons1.OrderBy(s => s.PosId));
            list.AddRange(cons2.OrderBy(s => s.PosId));
            return list;
        }

        /// <summary>
        /// 最短路径排序
        /// </summary>
        /// <param name="ingreds"></param>
        /// <param name="currentcan"></param>
        /// <param name="cancount"></param>
        /// <returns></returns>
        private static List<ColorIngredient> IngredientShortestSort(List<ColorIngredient> ingreds, int currentcan, int cancount)
        {
            // Greedy nearest-next route: from the current position, move to the closest remaining
            // position on a ring of cancount positions, with ties going to the earlier ingredient.
            // Example: cancount 12, currentcan 1 and positions 11, 3, 6 make 11 and 3 both 2 away,
            // and 11 comes first. From 11, position 3 is 4 away and 6 is 5 away, so the order is
            // 11, 3, 6.
            var list = new List<ColorIngredient>();
            var gnodes = CreateGNodes(ingreds.Select(s => s.PosId).ToList(), currentcan, cancount);
            var count = ingreds.Count;
            var currentid = currentcan;
            while (count > 0)
            {
                var gnode = gnodes.First(g => g.NodeId == currentid);
                var minrank = gnode.DNodes.Min(d => d.Rank);
                currentid = gnode.DNodes.First(d => d.Rank == minrank).NodeId;
                // Removing the visited position from every node's candidates stops it from being
                // chosen again.
                gnodes.ForEach(g => g.DNodes.RemoveAll(s => s.NodeId == currentid));
                var cons = ingreds.First(s => s.PosId == currentid);
                list.Add(cons);
                count--;
            }
            return list;
        }

        /// <summary>
        /// 获得可用原料通道集合
        /// </summary>
        /// <param name="driverconfig"></param>
        /// <param name="canisters"></param>
        /// <returns></returns>
        private static List<ChannelConfig> GetSelectChannelConfigs(DispenserConfig driverconfig, List<CanisterConfig> canisters)
        {
            // Lists the channels of the given canisters ordered by LastDispenseTime, oldest first,
            // keeping one channel per canister and position pair. Since OrderBy is stable, the
            // channel kept is the oldest of each pair.
            var tempconfigs = (from a in driverconfig.Channels.ChannelSet
                               join p in canisters on a.CanisterId equals p.CanisterId
                               select a).OrderBy(s => s.LastDispenseTime).ToList();
            var configs = new List<ChannelConfig>();
            foreach (var cc in tempconfigs)
            {
                if (!configs.Exists(s => s.CanisterId == cc.CanisterId && s.Pos == cc.Pos))
                {
                    configs.Add(cc);
                }
            }
            return configs;
        }

        /// <summary>
        /// 创建G nodes
        /// </summary>
        /// <param name="canids"></param>
        /// <param name="currentcan"></param>
        /// <param name="cancount"></param>
        /// <returns></returns>
        private static List<GNode> CreateGNodes(List<int> canids, int currentcan, int cancount)
        {
            // Builds a distance graph. The first node is the current position, with an edge to
            // every target; each target then gets an edge to every target with a different id.
            // Rank holds the ring distance.
            var nodes = new List<GNode>();
            var ids = new List<int>(canids);
            ids.Insert(0, currentcan);
            for (var i = 0; i < ids.Count; i++)
            {
                var node = new GNode();
                node.NodeId = ids[i];
                node.DNodes = new List<DNode>();
                for (var j = 0; j < canids.Count; j++)
                {
                    // i == 0 is the start node, which links to every target, even one at the
                    // current position.
                    if (i == 0 || ids[i] != canids[j])
                    {
                        var dnode = new DNode();
                        dnode.NodeId = canids[j];
                        dnode.Rank = GetLenght(ids[i], canids[j], cancount);
                        node.DNodes.Add(dnode);
                    }
                }
                nodes.Add(node);
            }
            return nodes;
        }

        private static int GetLenght(int startid, int endid, int count)
        {
            // Gives the shortest distance between two positions on a ring of count positions,
            // going either way. Example: count 12 and positions 2 and 11 give 9, then min(9, 3) =
            // 3.
            var length = Math.Abs(endid - startid);
            return Math.Min(length, count - length);
        }
    }
}
