/*
 * Static helpers for the driver layer: translation, logging, rebuilding partly dispensed jobs for
 * a retry, and encoding which dispenser positions are enabled as a hex string. The static language
 * field is shared state, so InitLanguage has to run before TranslateInformation, and it also keeps
 * DispensersConfig.Instance.Language matching the translator. Both ReBuildDispenseJob overloads
 * change the job they are given and return that same object rather than a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SollaTra.Common.Language;
using SollaTra.Common.Log;
using SollaTra.Common.Utility;
using SollaTra.ColorExpert.LanguageKeys;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.DispenserManage;
using System.Linq.Expressions;
namespace SollaTra.ColorExpert.Driver.JobManage
{
    internal class CommUtility
    {
        /// <summary>
        /// Set only by InitLanguage; TranslateInformation reads it without a null check.
        /// </summary>
        private static LanguageTranslate language;
        #region 多语言翻译

        /// <summary>
        /// 语言类型初始化
        /// </summary>
        /// <param name="userdatapath"></param>
        public static void InitLanguage(string userdatapath=null,string languagename=null)
        {
            language = string.IsNullOrEmpty(userdatapath) ? LanguageTranslate.Instance() : LanguageTranslate.Instance(userdatapath);
            // Keeps the config's language in step with later language changes. Each call to
            // InitLanguage adds another handler.
            language.OnLanguageChangedEvent += delegate(EventArgs e)
            {
                DispensersConfig.Instance.Language = language.LanguageName;
            };

            if (!string.IsNullOrEmpty(languagename))
            {
                language.LanguageName = languagename;
               
            }
            // Copied here directly as well, so the config is set even when no change event fires.
            DispensersConfig.Instance.Language = language.LanguageName;


        }


        /// <summary>
        /// 多语言转换
        /// </summary>
        /// <param name="lancode"></param>
        /// <returns></returns>
        public static string TranslateInformation(string lancode)
        {
            // Looks the key up under the Driver module. The built-in default text comes from
            // DriverDefaultLanguage.DefaultLanguage, and lancode itself is passed as that lookup's
            // fallback.
            return language.LanguageTranslateInformation(LanguageModle.Driver.ToString(), lancode, LanguageKeysUtility.GetValue(DriverDefaultLanguage.DefaultLanguage, lancode, lancode));
        }
        #endregion
        #region 日志记录
        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="message"></param>
        public static void WriteInfoLog(string message)
        {
            // Logger.ModelName is shared, so it is set again on every call. Any failure while
            // logging is swallowed so that logging never throws to the caller; the other two
            // writers work the same way.
            try
            {
                Logger.ModelName = "Driver";
                Logger.Write(message, CategoryLog.Info, 1);
            }
            catch 
            {
            }
        }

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

        public static void WriteErrorLog(Exception ex)
        {
            try
            {
                Logger.ModelName = "Driver";
                Logger.Write(ex,CategoryLog.Error,1);
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// 重建dispensejob
        /// </summary>
        /// <param name="oldjob"></param>
        /// <returns></returns>
        public static DispenseJob ReBuildDispenseJob(DispenseJob oldjob)
        {
            // Works only on the first sub-job. Fully dispensed ingredients are removed, and the
            // rest are reduced to what is still missing. If nothing is left, that sub-job is
            // dropped and the next one is tried recursively. Returns null once no sub-jobs remain.
            DispenseJob redojob = null;
            var subjob=oldjob.SubJobs;
            if (subjob.Count > 0)
            {
                // Uses exact equality, so any ingredient whose dispensed amount differs from the
                // preferred amount is kept.
                subjob[0].ColorIngredients.RemoveAll(s => s.DispensedAmount == s.PreferredAmount);
                foreach (ColorIngredient i in subjob[0].ColorIngredients)
                {
                    // Example: preferred 10 and dispensed 4 become preferred 6 and dispensed 0.
                    // Weighings are reduced the same way.
                    i.PreferredAmount -= i.DispensedAmount;
                    i.PreferredWeighing -= i.ActualWeighing;
                    i.DispensedAmount = 0;
                    i.ActualWeighing = 0;
       
                }
                if (subjob[0].ColorIngredients.Count>0)
	            {
                    redojob = oldjob;
                    // Non-integrated jobs get the "RetryRepair" attribute, which is added only
                    // once, however many retries happen.
                    if (!redojob.Integrated)
	                {
                        if (redojob.ExtendedAttributes==null)
	                    {
                            redojob.ExtendedAttributes=new Dictionary<string,string>();
	                    }
                        if (!redojob.ExtendedAttributes.ContainsKey("RetryRepair"))
                        {
                            redojob.ExtendedAttributes.Add("RetryRepair", "1");
                        }
	                }   
	            }
                else
                {
                        // Removing the empty sub-job makes the next one index 0 for the recursive
                        // call.
                        subjob.RemoveAt(0);
                        redojob = ReBuildDispenseJob(oldjob);  
                }
            }
            if (redojob != null)
            {
                // Runs only when a job is returned; on null, oldjob's cache is left as it is.
                redojob.CacheSubJobs.Clear();
            }
            return redojob;
        }

        /// <summary>
        ///  重建 dispensejob
        /// </summary>
        /// <param name="oldjob"></param>
        /// <param name="driver"></param>
        /// <returns></returns>
        public static DispenseJob ReBuildDispenseJob(DispenseJob oldjob, DriverController driver)
        {
            // Keeps only the components the driver's accuracy check accepts, resets them through
            // the driver, and replaces all sub-jobs with a single one that holds them. The job is
            // returned even when that list is empty.
            DispenseJob redojob = oldjob;

            var inglist =
                redojob.ComponentSet().Where(s => driver.CheckDispenseAccuracy(s)).ToList();


            inglist.ForEach(s => driver.ResetColorIngredient(s));
            redojob.SubJobs.Clear();
            redojob.CacheSubJobs.Clear();
            redojob.SubJobs.Add(new SubDispenseJob()
            {
                ColorIngredients = inglist
            });

            if (!redojob.Integrated)
            {
                if (redojob.ExtendedAttributes == null)
                {
                    redojob.ExtendedAttributes = new Dictionary<string, string>();
                }
                if (!redojob.ExtendedAttributes.ContainsKey("RetryRepair"))
                {
                    redojob.ExtendedAttributes.Add("RetryRepair", "1");
                }
            }
            return redojob;
        }

        /// <summary>
        /// 生成channelmap
        /// </summary>
        /// <returns></returns>
        public static string BuildPosEnableInfos(DispenserConfig driverconfig)
        {
            string strchannelmap = "";

         
            #region 生成通道表
            // Rounds PosCount up to a multiple of 16; for example, 20 becomes (1 + 1) * 16 = 32. A
            // PosCount of 0 gives a length of 0 and an empty result.
            int channellenght =(driverconfig.PosCount/16+(driverconfig.PosCount%16==0?0:1))*16;
            char[] chnarr = new char[channellenght];

            for (int c = 1; c <= channellenght; c++)
            {
                // Position c is written at index length - c, so position 1 is the rightmost bit. A
                // '1' is written only when a channel maps to a canister whose Disabled value is 0.
                chnarr[channellenght - c] = '0';
                var temppos = driverconfig.Channels.ChannelSet.FirstOrDefault(s => s.Pos == c);
                if (temppos != null)
                {
                    var canister= driverconfig.Canisters.CanisterSet.FirstOrDefault(s => s.CanisterId == temppos.CanisterId);
                    if (canister!=null && canister.Disabled==0)
                    {
                        chnarr[channellenght - c] = '1'; 
                    }

        
                }
            }

            string bitmap = new string(chnarr);

            
            // Each group of 4 bits becomes one hex digit. Example: with 16 positions and only 1
            // and 3 enabled, the bitmap "0000000000000101" becomes "0005".
            for (int i = 0; i < channellenght / 4; i++)
            {
                strchannelmap = strchannelmap + Convert.ToInt32(bitmap.Substring(i * 4,4),2).ToString("X");
            }
            #endregion


           return strchannelmap; 

        }
    }
}
