/*
 * Wraps CommUtility lookups for job analysis. FindCansterId turns any exception from the
 * sequence-based canister lookup into an error log entry and a result of 0.
 * AnalysisColorIngredient passes straight through, putting the config argument first as
 * CommUtility's call order expects.
 */
using SollaTra.Common.Log;
using SollaTra.Common.Utility;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace SollaTra.ColorExpert.Driver.JobAnalysis
{
    internal class PublicUtility
    {
        /// <summary>
        /// 根据序号查询出罐子ID
        /// </summary>
        /// <param name="ingred"></param>
        /// <param name="driverconfig"></param>
        /// <returns></returns>
        public static int FindCansterId(ColorIngredient ingred, DispenserConfig driverconfig)
        {
            // This stays 0 when the lookup throws, so callers cannot tell a failure from a lookup
            // that returned 0.
            int canid = 0;
            try
            {
                canid = CommUtility.FindCansterIdBySequence(ingred, driverconfig);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return canid;
        }

        /// <summary>
        /// 任务分析
        /// </summary>
        /// <param name="ingd"></param>
        /// <param name="driverconfig"></param>
        /// <returns></returns>
        public static List<ColorIngredient> AnalysisColorIngredient(ColorIngredient ingd, DispenserConfig driverconfig)
        {
            // There is no exception handling here, so errors from the analysis reach the caller.
            return CommUtility.AnalysisColorIngredient(driverconfig, 
             ingd);

        }



    }
}
