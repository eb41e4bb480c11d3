/*
 * Gives the driver layer its shared helpers. InitLanguage picks a language instance once, and
 * TranslateInformation then uses it. Four logging wrappers tag each entry with the "Driver" module
 * name and swallow any logging failure. Other helpers format sent or received command log lines,
 * split one multi-calibrator job into one calibrator job per parameter entry, and join task ids
 * onto component codes. InitLanguage must run before TranslateInformation, because
 * TranslateInformation reads the static field that InitLanguage sets.
 */
#region

using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.Serialization.Json;
using SollaTra.Common.Log;
using SollaTra.Common.Utility;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.LanguageKeys;
using System.Drawing.Printing;

#endregion

namespace SollaTra.ColorExpert.Driver.DispenserManage
{
    internal class CommUtility
    {
        /// <summary>
        /// This is null until InitLanguage runs, so a TranslateInformation call before then throws
        /// a NullReferenceException.
        /// </summary>
        private static SollaTra.Common.Language.LanguageTranslate language;
        #region 语言方法
        /// <summary>
        /// 初始语言包
        /// </summary>
        /// <param name="userdatapath">路径</param>
        /// <param name="languagename">语言名称</param>
        public static void InitLanguage(string userdatapath = null, string languagename = null)
        { 
            // A null or empty path takes the parameterless Instance overload; any other value
            // takes the path overload.
            language = string.IsNullOrEmpty(userdatapath) ? SollaTra.Common.Language.LanguageTranslate.Instance() : SollaTra.Common.Language.LanguageTranslate.Instance(userdatapath);
            // Only a non-empty name replaces the name the instance already holds.
            if (!string.IsNullOrEmpty(languagename))
            {
                language.LanguageName = languagename;
            }
            // The effective name, whether it was replaced or kept, is copied into the global
            // dispenser config.
            DispensersConfig.Instance.Language = language.LanguageName;
        
          }
 
        /// <summary>
        /// 根据语言代码从语言得到对应语言
        /// </summary>
        /// <param name="lancode"></param>
        /// <returns></returns>
        public static string TranslateInformation(string lancode)
        {
            // The Driver module is searched for lancode. The fallback text comes from
            // DriverDefaultLanguage.DefaultLanguage for the same code, and lancode is also passed
            // as that lookup's last argument.
            return language.LanguageTranslateInformation(LanguageModle.Driver.ToString(),lancode, LanguageKeysUtility.GetValue(DriverDefaultLanguage.DefaultLanguage,lancode, lancode));
        }
        #endregion

        #region LOG 方法

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="message"></param>
        public static void WriteInfoLog(string message)
        {
            // Logging errors are swallowed, so a failing logger never breaks the driver operation
            // that called it; the other three writers do the same.
            try
            {
            // ModelName is static state, so it is set again on every call to keep entries tagged
            // "Driver" even if other code changed it.
            Logger.ModelName = "Driver";
            Logger.Write(message, CategoryLog.Info, 1);
            }
            catch
            { }
        }

        public static void WriteDebugLog(string message)
        {
            try
            {
            Logger.ModelName = "Driver";
            Logger.Write(message, CategoryLog.Debug, 1);
            }
            catch
            { }
        }
        public static void WriteSystemLog(string message)
        {
            try
            {
            Logger.ModelName = "Driver";
            Logger.Write(message, CategoryLog.System, 1);
            }
            catch
            { }
        }

        /// <summary>
        /// 写错误日志
        /// </summary>
        /// <param name="ex"></param>
        public static void WriteErrorLog(Exception ex)
        {
            try
            {
            Logger.ModelName = "Driver";
            Logger.Write(ex, CategoryLog.Error, 1);
            }
            catch
            { }
        }
        #endregion

        /// <summary>
        /// 生成用于日志查看的指令
        /// </summary>
        /// <param name="drivercode"></param>
        /// <param name="task"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static string CreateCmdLog(string drivercode, TaskType task, bool issend, string cmd)
        {
            string str = "";
            // For example, cmd "AB" becomes "AB[" followed by the hex form from CmdDefine and then
            // "]".
            str = cmd +"[" + CmdDefine.ConvertCmdToHex(cmd) + "]";
            // With drivercode "D1" and issend true, the result reads "D1||" + task name + "||Send
            // Cmd:AB[...]".
            return drivercode + "||" + task.ToString() + "||" + (issend ? "Send Cmd:" : "Received Cmd:") + str;
        }

        /// <summary>
        /// 一机多控任务拆分
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public static Dictionary<int, CalibratorJob> ConvertToCalJobs(MultiCalibratorJob job)
        {
            // There is one output entry per CalParamDict entry under the same key, so an empty
            // CalParamDict gives an empty result.
            Dictionary<int, CalibratorJob> jobdict = new Dictionary<int, CalibratorJob>();
            foreach (var item in job.CalParamDict)
            {
                // The job-level fields below are copied unchanged into every split job.
                CalibratorJob cal = new CalibratorJob();
                cal.JobId = job.JobId;
                cal.Sequence = job.Sequence;
                cal.ClientId = job.ClientId;
                cal.DispenserCode = job.DispenserCode;
                cal.JobName = job.JobName;
                cal.JobType = job.JobType;
                cal.JobPriority = job.JobPriority;
                cal.JobState = job.JobState;
                cal.IsBackground = job.IsBackground;
                cal.IsDensity = job.IsDensity;
                cal.IsFirstJob = job.IsFirstJob;
                cal.IsLastJob = job.IsLastJob;
                cal.IsRound = job.IsRound;
                // Canister, channel, pump, step, amounts and speeds come from the entry itself, so
                // they differ per split job.
                cal.CanisterId = item.Value.CanisterId;
                cal.ChannelId = item.Value.ChannelId;
                cal.PumpModel = item.Value.PumpModel;
                cal.RequenstStep = item.Value.RequenstStep;
                cal.PreferredAmount = item.Value.PreferredAmount;
                cal.ActualAmount = item.Value.ActualAmount;
                cal.UpSpeed = item.Value.UpSpeed;
                cal.DownSpeed = item.Value.DownSpeed;
                // Add cannot hit a duplicate key because the keys come from another dictionary.
                jobdict.Add(item.Key, cal);
            }
            return jobdict;
        }


        /// <summary>
        /// 组合配色任务部件编码
        /// </summary>
        public static string ZuHeComponentCode(int taskid,string componentcode)
        {
            // For example, taskid 5 and "C01" give "5|C01"; a zero or negative taskid returns the
            // code unchanged.
            if (taskid > 0)
                return taskid.ToString() + "|" + componentcode;
            return componentcode;
        }

    }
}
