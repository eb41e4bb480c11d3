/*
 * Keeps the driver controllers keyed by dispenser code and answers questions about them: whether a
 * driver is initialized or idle, which components each one's canisters hold, which dispenser
 * should take a job, what reminders are pending, and how ingredients split across dispensers. Idle
 * means initialized, with DriverTask equal to 0 and not waiting for a task. Most queries look only
 * at initialized drivers. When several dispensers hold the same component, the first one in
 * dictionary enumeration order is chosen, so that order decides assignment and grouping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.DispenserManage;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;

namespace SollaTra.ColorExpert.Driver.JobManage
{
    internal class DispenserList
    {
        /// <summary>
        /// The setter is private, but callers can still add or remove entries in the dictionary.
        /// </summary>
        public Dictionary<string,DriverController> DispenserDict { get; private set; }



        public DispenserList()
        {
            this.DispenserDict = new Dictionary<string, DriverController>();

        }


        public bool AllDriverIsBusy {
            get
            {
                // True when no driver is idle; it is also true when the dictionary is empty.
                return DispenserDict.All(s => !s.Value.DriverInitState || s.Value.DriverTask != 0 || s.Value.IsWaitTask);
            }
        }


        /// <summary>
        /// 检查驱动是否初始化
        /// </summary>
        /// <param name="dispensercode"></param>
        /// <returns></returns>
        public bool CheckDriverInit(string dispensercode)
        {
            // An unknown code gives false.
            bool initok = false;
       
            if (this.DispenserDict.ContainsKey(dispensercode))
            {
                initok = this.DispenserDict[dispensercode].DriverInitState;
            }
            return initok;
            
        }


        /// <summary>
        /// 检查驱动是否空闲
        /// </summary>
        /// <param name="dispensercode"></param>
        /// <returns></returns>
        public bool CheckDriverBusy(string dispensercode)
        {
            bool isbusy = false;

            if (this.DispenserDict.ContainsKey(dispensercode))
            {
                // True when the driver is idle (initialized, no task, not waiting); false for an
                // unknown code.
                isbusy = this.DispenserDict[dispensercode].DriverInitState && this.DispenserDict[dispensercode].DriverTask==0 && !this.DispenserDict[dispensercode].IsWaitTask;
            }
            return isbusy;

        }


        /// <summary>
        /// 检查驱动是否有指定的配方
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public bool CheckComponents(DispenseJob job)
        {
            // Reads SubJobs[0], so the job needs at least one sub-job. Busy drivers count here,
            // but uninitialized drivers do not.
            bool isset = false;

            var dispenserlist = this.DispenserDict.Where(s => s.Value.DriverInitState).Select(s=>s.Value).ToList();

            if (dispenserlist.Count>0)
            {
                var finlinglist = job.SubJobs[0].ColorIngredients.Select(s => s.ComponentCode).Distinct().ToList();
                foreach (DriverController d in dispenserlist)
                {
                    var compset=d.DriverConfig.Canisters.CanisterSet.Select(s=>s.ComponentCode).Distinct().ToList();
                    // Succeeds when a single dispenser holds every distinct component code.
                    if (finlinglist.TrueForAll(s=>compset.Contains(s)))
                    {
                        isset = true; 
                        break;
                    }
                }

                if (!isset)
                {
                    // In integrated mode the components may be spread across dispensers.
                    // complength goes down for each code that no initialized dispenser holds, so
                    // the check passes only when none is missing. Example: codes A and B, with A
                    // on one dispenser and B on another, leave complength at 2, which gives true.
                    if (DispensersConfig.Instance.Integrated==1)
                    {
                        int complength = finlinglist.Count;
                        foreach (string code in finlinglist)
                        {
                            if (!dispenserlist.Exists(s=>s.DriverConfig.Canisters.CanisterSet.Exists(c=>c.ComponentCode==code)))
                            {
                                complength--;
                            }
                        }

                        isset = complength >= finlinglist.Count;
                    }
                }
            }
            return isset;

        }


        /// <summary>
        /// 设定当前任务对应的驱动
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public bool SetDispenserForJob(DispenseJob job)
        {
             bool isset = false;

             // Unlike CheckComponents, only idle drivers are candidates and there is no integrated
             // fallback. job.DispenserCode is written only on success.
             var dispenserlist = this.DispenserDict.Where(s => s.Value.DriverInitState && s.Value.DriverTask == 0 && !s.Value.IsWaitTask).Select(s => s.Value).ToList();

             if (dispenserlist.Count > 0)
             {
                 var finlinglist = job.SubJobs[0].ColorIngredients.Select(s => s.ComponentCode).Distinct().ToList();
                 foreach (DriverController d in dispenserlist)
                 {
                     var compset = d.DriverConfig.Canisters.CanisterSet.Select(s => s.ComponentCode).Distinct().ToList();
                     if (finlinglist.TrueForAll(s => compset.Contains(s)))
                     {
                         job.DispenserCode = d.DispenserCode;
                         isset = true;
                         break;
                     }
                 }
             }

             return isset;
        }

        /// <summary>
        /// 检查驱动是否存在指定组分
        /// </summary>
        /// <param name="componentcode"></param>
        /// <returns></returns>
        public bool CheckDriverHasComponent(string componentcode, params string[] dispensercodes)
        {
            List<DriverController> driverlist;

            // An empty dispensercodes array means every initialized driver.
            driverlist = this.DispenserDict.Where(s => s.Value.DriverInitState && (dispensercodes.Length==0 || dispensercodes.Contains(s.Key))).Select(s => s.Value).ToList();
            return driverlist.Exists(s =>
                s.DriverConfig.Canisters.CanisterSet.Exists(c => c.ComponentCode == componentcode));
            
        }

        /// <summary>
        /// 检查驱动提醒
        /// </summary>
        /// <returns></returns>
        public Dictionary<string,List<string>> CheckDriverReminds(ref string maindcodesstr, ref string cancodesstr, ref string pugurecodesstr)
        {
            // The returned lists hold dispenser codes that need paint added or a smart purge.
            // Maintenance needs appear only in the text. Each ref string receives the translated
            // messages joined by CRLF, or an empty string when there are none.
            Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
            #region 初始化列表
            dict.Add("AddingColor", new List<string>());
            dict.Add("SmartPurge", new List<string>());
            #endregion

            string mainkey = CommUtility.TranslateInformation(DriverMessageKeys.NeedMaintenance);
            string cankey = CommUtility.TranslateInformation(DriverValidKeys.CurrentLevlEnough);
            string puguekey = CommUtility.TranslateInformation(DriverMessageKeys.NeedSmartPurge);

            List<string> maincodes = new List<string>();
            List<string> cancodes = new List<string>();
            List<string> puguecodes = new List<string>();
            foreach (DriverController d in this.DispenserDict.Values)
            {
                if (d.DriverInitState)
                {
                    if (d.CheckMaintenance())
                    {
                        maincodes.Add(string.Format(mainkey, d.DispenserCode));
                    }

                    // A non-empty result counts as a low-level report and is shown after the
                    // dispenser code.
                    string cankeystr = d.CheckCanisterLevel();
                    if (!string.IsNullOrEmpty(cankeystr))
                    {
                        cancodes.Add(d.DispenserCode+":"+ string.Format(cankey, cankeystr));
                        dict["AddingColor"].Add(d.DispenserCode);
                    }

                    // The purge check runs only when SmartPurge is turned on globally.
                    if (DispensersConfig.Instance.SmartPurge==1 && d.CheckSmartPugure())
                    {
                        puguecodes.Add(string.Format(puguekey, d.DispenserCode));
                        dict["SmartPurge"].Add(d.DispenserCode);
                    }
                }
            }



            maindcodesstr = string.Join("\r\n", maincodes);

            cancodesstr = string.Join("\r\n", cancodes);

            pugurecodesstr = string.Join("\r\n", puguecodes);

             

            return dict;

        }


        /// <summary>
        /// 根据驱动来对组分进行分组
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public Dictionary<string, List<ColorIngredient>> GroupComponents(DispenseJob job)
        {
            // Fills the dictionary only when more than one driver is initialized, and returns it
            // empty otherwise. Each ingredient goes under the first dispenser holding its
            // component, or under "" when none does. Example: A on D1 and on D2, B only on D2,
            // gives D1: [A], D2: [B].
            Dictionary<string, List<ColorIngredient>> dict = new Dictionary<string, List<ColorIngredient>>();

            var dispenserlist = DispenserDict.Where(s => s.Value.DriverInitState).Select(s => s.Value).ToList();
            if (dispenserlist.Count>1)
            {
                foreach (var inged in job.SubJobs[0].ColorIngredients)
                {
                    string dcode = "";
                    foreach (DriverController d in dispenserlist)
                    {
                        if (d.DriverConfig.Canisters.CanisterSet.Exists(s=>s.ComponentCode==inged.ComponentCode))
                        {
                            dcode = d.DispenserCode;
                            break;
                        }
                    }

                    if (!dict.ContainsKey(dcode))
                    {
                        dict.Add(dcode, new List<ColorIngredient>());
                    }

                    dict[dcode].Add(inged);
                }    
            }

            return dict;
        }


        /// <summary>
        /// 指定的配方分组
        /// </summary>
        /// <param name="pasteamountdict"></param>
        /// <param name="dispensercodes"></param>
        /// <returns></returns>
        public Dictionary<string, Dictionary<string,double >> GroupComponents(Dictionary<string, double> pasteamountdict, params string[] dispensercodes)
        {
            Dictionary<string, Dictionary<string, double>> dict = new Dictionary<string, Dictionary<string, double>>();
            // Same grouping as the other overload, keyed by component code, but it can be limited
            // to the given dispenser codes.
            var dispenserlist = DispenserDict.Where(s => s.Value.DriverInitState && (dispensercodes.Length == 0 || dispensercodes.Contains(s.Key))).Select(s => s.Value).ToList();
            if (dispenserlist.Count<=0)
            {
                // With no matching initialized driver, the input dictionary itself is stored under
                // "", not a copy.
                dict.Add("", pasteamountdict); 
            }
            else
            {
                foreach (var kvp in pasteamountdict)
                {
                    string dcode = "";
                    foreach (DriverController d in dispenserlist)
                    {
                        if (d.DriverConfig.Canisters.CanisterSet.Exists(s => s.ComponentCode == kvp.Key))
                        {
                            dcode = d.DispenserCode;
                            break;
                        }
                    }

                    if (!dict.ContainsKey(dcode))
                    {
                        dict.Add(dcode, new Dictionary<string, double>());
                    }

                    // Keys come from a dictionary, so each component is added only once.
                    dict[dcode].Add(kvp.Key,kvp.Value);
                    
                    
                } 
            }
            return dict;
        }
    }
}
