/*
 * Collects log rows that have not been uploaded yet and packs them into one "Logs" XML element,
 * using the PushTimeStap table to record how far each log table has been sent. Each upload query
 * selects rows whose Id is greater than the MaxId stored for its table name. GetUpLoadLogs or
 * GetAddingColorUpLoadLogs keeps the highest Id it packed in instance fields, and UpdateMaxIds
 * then writes those values to PushTimeStap and clears the fields. Until UpdateMaxIds runs, another
 * Get call returns the same rows again, so the Get call and UpdateMaxIds have to be made on the
 * same instance and in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using System.Xml.Linq;
using SollaTra.Common.Utility;

namespace SollaTra.ColorExpert.MaintenanceLog
{
    /// <summary>
    /// 日志上传类
    /// </summary>
    class LogUpLoad
    {
        #region 常量定义

        /// <summary>
        /// With MaxId 120 stored for AddingColor and rows 121 to 125 present, five rows are
        /// returned; if PushTimeStap has no row for the table, the subquery gives NULL and no row
        /// matches.
        /// </summary>
        private const string sql_upload_AddingColor = @"SELECT Id,DispenserCode,CanisterId,ColorantsCode,AddingAmount,LotCode,InputDate,Remarks FROM AddingColor WHERE Id>(SELECT MaxId FROM PushTimeStap WHERE TableName='AddingColor')";
        private const string sql_upload_PumpPurge = @"SELECT Id,DispenserCode,CanisterId,ColorantsCode,PumpId,PurgeAmount,InputDate,Remarks FROM PumpPurge WHERE Id>(SELECT MaxId FROM PushTimeStap WHERE TableName='PumpPurge')";
        private const string sql_upload_BackFlow = @"SELECT Id,DispenserCode,CanisterId,BFTimes,InputDate,Remarks FROM BackFlow WHERE Id>(SELECT MaxId FROM PushTimeStap WHERE TableName='BackFlow')";
        /// <summary>
        /// Sets the watermark for one table name; UpdateMaxIds runs it once per table that has a
        /// new maximum.
        /// </summary>
        private const string sql_update_MaxId = @"UPDATE PushTimeStap SET MaxId=@MaxId WHERE TableName=@TableName";

        #endregion

        #region 成员字段

        /// <summary>
        /// Highest Id packed by the last Get call for each table; 0 means there is nothing to write
        /// back.
        /// </summary>
        private int addingColorMaxId;
        private int pumpPurgeMaxId;
        private int backFlowMaxId;

        #endregion

        #region 构造函数

        /// <summary>
        /// 无参构造函数
        /// </summary>
        public LogUpLoad()
        {
            try
            {
                // Sets the shared database path on the helper type, used by every SqlliteHelper
                // caller.
                SqlliteHelper.SqlPath = Properties.Settings.Default.DatabasePath;
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Init LogUpLoad Class Failed!", ex);
            }
        }

        #endregion

        #region 接口函数

        /// <summary>
        /// 获取新的上传日志集合
        /// </summary>
        public XElement GetUpLoadLogs()
        {
            // Created before the try block, so the caller always gets a Logs element, empty if
            // reading fails.
            XElement xeUploadLogs = new XElement("Logs");
            try
            {
                // The private readers have no try block of their own, so an exception in any of
                // them skips the remaining steps and goes to the catch below.
                List<AddingColorLog> addingColors = GetAddingColorLogs();
                List<PumpPurgeLog> pumpPurges = GetPumpPurgeLogs();
                List<BackFlowLog> backFlows = GetBackFlowLogs();

                List<XElement> xeAddingColors = addingColors.Select(s => CreatAddingColorXE(s)).ToList();
                List<XElement> xePumpPurges = pumpPurges.Select(s => CreatPumpPurgeXE(s)).ToList();
                List<XElement> xeBackFlows = backFlows.Select(s => CreatBackFlowXE(s)).ToList();

                // Adding a list adds each element as a child; empty lists add nothing, and the
                // children appear as adding-color entries, then purge entries, then back-flow
                // entries.
                xeUploadLogs.Add(xeAddingColors);
                xeUploadLogs.Add(xePumpPurges);
                xeUploadLogs.Add(xeBackFlows);

                // Set only after all three reads and the XML have succeeded; on failure the fields
                // keep the values they had before the call. Five new rows with Ids 121 to 125 give
                // addingColorMaxId 125.
                addingColorMaxId = addingColors.Count > 0 ? addingColors.Max(s => s.Id) : 0;
                pumpPurgeMaxId = pumpPurges.Count > 0 ? pumpPurges.Max(s => s.Id) : 0;
                backFlowMaxId = backFlows.Count > 0 ? backFlows.Max(s => s.Id) : 0;
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get UpLoad Logs Failed!", ex);
            }
            return xeUploadLogs;
        }

        /// <summary>
        /// 获取新的上传日志集合
        /// </summary>
        public XElement GetAddingColorUpLoadLogs()
        {
            // Packs only AddingColor rows. The other two max ids are cleared, since their rows are
            // not part of this batch.
            pumpPurgeMaxId = 0;
            backFlowMaxId = 0;
            XElement xeUploadLogs = new XElement("Logs");
            try
            {
                // Only the AddingColor table is read, with the same watermark rule as
                // GetUpLoadLogs.
                List<AddingColorLog> addingColors = GetAddingColorLogs();

                List<XElement> xeAddingColors = addingColors.Select(s => CreatAddingColorXE(s)).ToList();

                xeUploadLogs.Add(xeAddingColors);

                // No new rows gives 0, which UpdateMaxIds treats as nothing to write.
                addingColorMaxId = addingColors.Count > 0 ? addingColors.Max(s => s.Id) : 0;
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get Adding Color UpLoad Logs Failed!", ex);
            }
            return xeUploadLogs;
        }

        /// <summary>
        /// 更新日志上传最大序列号
        /// </summary>
        public void UpdateMaxIds()
        {
            // Each table is written separately; if one update throws, the tables already written
            // keep their new MaxId and the remaining fields keep their values.
            try
            {
                // The > 0 check skips tables with no new rows, so this method does not write 0
                // over a stored MaxId.
                if (addingColorMaxId > 0)
                {
                    SQLiteParameter[] parmItems = {
                       new SQLiteParameter("@MaxId",addingColorMaxId),
                       new SQLiteParameter("@TableName","AddingColor"),
                    };
                    SqlliteHelper.ExecSql(sql_update_MaxId, parmItems);
                    // Cleared after writing, so a second UpdateMaxIds without a new Get call
                    // writes nothing.
                    addingColorMaxId = 0;
                }
                if (pumpPurgeMaxId > 0)
                {
                    SQLiteParameter[] parmItems = {
                       new SQLiteParameter("@MaxId",pumpPurgeMaxId),
                       new SQLiteParameter("@TableName","PumpPurge"),
                    };
                    SqlliteHelper.ExecSql(sql_update_MaxId, parmItems);
                    pumpPurgeMaxId = 0;
                }
                if (backFlowMaxId > 0)
                {
                    SQLiteParameter[] parmItems = {
                       new SQLiteParameter("@MaxId",backFlowMaxId),
                       new SQLiteParameter("@TableName","BackFlow"),
                    };
                    SqlliteHelper.ExecSql(sql_update_MaxId, parmItems);
                    backFlowMaxId = 0;
                }
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Update MaxIds Failed!", ex);
            }
        }

        #endregion

        #region 私有方法 - 集合获取

        /// <summary>
        /// 获取需要上传的添色日志集合
        /// </summary>
        private List<AddingColorLog> GetAddingColorLogs()
        {
            List<AddingColorLog> logs = new List<AddingColorLog>();
            // Selects only rows past the stored AddingColor watermark; the result is empty when no
            // rows are new.
            DataTable dt = SqlliteHelper.ExecDataSet(sql_upload_AddingColor).Tables[0];
            foreach (DataRow row in dt.Rows)
            {
                AddingColorLog item = new AddingColorLog();
                item.Id = Convert.ToInt32(row["Id"]);
                item.DispenserCode = row["DispenserCode"].ToString();
                item.CanisterId = Convert.ToInt32(row["CanisterId"]);
                item.ColorantsCode = row["ColorantsCode"].ToString();
                item.AddingAmount = Convert.ToDouble(row["AddingAmount"]);
                item.LotCode = row["LotCode"] != null ? row["LotCode"].ToString() : "";
                item.InputDate = Convert.ToDateTime(row["InputDate"]);
                item.Remarks = row["Remarks"].ToString();
                logs.Add(item);
            }
            return logs;
        }

        /// <summary>
        /// 获取需要上传的管路冲洗日志集合
        /// </summary>
        private List<PumpPurgeLog> GetPumpPurgeLogs()
        {
            List<PumpPurgeLog> logs = new List<PumpPurgeLog>();
            // Same watermark rule, using the PumpPurge entry of PushTimeStap.
            DataTable dt = SqlliteHelper.ExecDataSet(sql_upload_PumpPurge).Tables[0];
            foreach (DataRow row in dt.Rows)
            {
                PumpPurgeLog item = new PumpPurgeLog();
                item.Id = Convert.ToInt32(row["Id"]);
                item.DispenserCode = row["DispenserCode"].ToString();
                item.CanisterId = Convert.ToInt32(row["CanisterId"]);
                item.ColorantsCode = row["ColorantsCode"].ToString();
                item.PumpId = Convert.ToInt32(row["PumpId"]);
                item.PurgeAmount = Convert.ToDouble(row["PurgeAmount"]);
                item.InputDate = Convert.ToDateTime(row["InputDate"]);
                item.Remarks = row["Remarks"].ToString();
                logs.Add(item);

            }
            return logs;
        }

        /// <summary>
        /// 获取需要上传的管路回吸日志集合
        /// </summary>
        private List<BackFlowLog> GetBackFlowLogs()
        {
            List<BackFlowLog> logs = new List<BackFlowLog>();
            // Same watermark rule, using the BackFlow entry of PushTimeStap.
            DataTable dt = SqlliteHelper.ExecDataSet(sql_upload_BackFlow).Tables[0];
            foreach (DataRow row in dt.Rows)
            {
                BackFlowLog item = new BackFlowLog();
                item.Id = Convert.ToInt32(row["Id"]);
                item.DispenserCode = row["DispenserCode"].ToString();
                item.CanisterId = Convert.ToInt32(row["CanisterId"]);
                item.BFTimes = Convert.ToInt32(row["BFTimes"]);
                item.InputDate = Convert.ToDateTime(row["InputDate"]);
                item.Remarks = row["Remarks"].ToString();
                logs.Add(item);
            }
            return logs;
        }

        #endregion

        #region 私有方法 - XElement创建

        /// <summary>
        /// 创建系统添色日志XML
        /// </summary>
        private XElement CreatAddingColorXE(AddingColorLog log)
        {
            // Child element names match the column names; Id and CanisterId are written by
            // XElement's own conversion, while the amount and date text comes from the
            // LanguageLocal converters.
            XElement xeLog = new XElement("AddingColorLog");
            xeLog.Add(new XElement("Id", log.Id));
            xeLog.Add(new XElement("DispenserCode", log.DispenserCode));
            xeLog.Add(new XElement("CanisterId", log.CanisterId));
            xeLog.Add(new XElement("ColorantsCode", log.ColorantsCode));
            xeLog.Add(new XElement("AddingAmount", LanguageLocal.ConvertDoubleToStringWithEn(log.AddingAmount)));
            xeLog.Add(new XElement("LotCode", log.LotCode));
            xeLog.Add(new XElement("InputDate", LanguageLocal.ConvertDateTimeToShortStringWithEn(log.InputDate)));
            xeLog.Add(new XElement("Remarks", log.Remarks));
            return xeLog;
        }

        /// <summary>
        /// 创建管路冲洗日志XML
        /// </summary>
        private XElement CreatPumpPurgeXE(PumpPurgeLog log)
        {
            // Same layout as the adding-color element, with PumpId and PurgeAmount in place of
            // AddingAmount and LotCode.
            XElement xeLog = new XElement("PumpPurgeLog");
            xeLog.Add(new XElement("Id", log.Id));
            xeLog.Add(new XElement("DispenserCode", log.DispenserCode));
            xeLog.Add(new XElement("CanisterId", log.CanisterId));
            xeLog.Add(new XElement("PumpId", log.PumpId));
            xeLog.Add(new XElement("ColorantsCode", log.ColorantsCode));
            xeLog.Add(new XElement("PurgeAmount", LanguageLocal.ConvertDoubleToStringWithEn(log.PurgeAmount)));
            xeLog.Add(new XElement("InputDate", LanguageLocal.ConvertDateTimeToShortStringWithEn(log.InputDate)));
            xeLog.Add(new XElement("Remarks", log.Remarks));
            return xeLog;
        }

        /// <summary>
        /// 创建管路回吸日志XML
        /// </summary>
        private XElement CreatBackFlowXE(BackFlowLog log)
        {
            // Back-flow entries carry BFTimes as an integer and have no amount element.
            XElement xeLog = new XElement("BackFlowLog");
            xeLog.Add(new XElement("Id", log.Id));
            xeLog.Add(new XElement("DispenserCode", log.DispenserCode));
            xeLog.Add(new XElement("CanisterId", log.CanisterId));
            xeLog.Add(new XElement("BFTimes", log.BFTimes));
            xeLog.Add(new XElement("InputDate", LanguageLocal.ConvertDateTimeToShortStringWithEn(log.InputDate)));
            xeLog.Add(new XElement("Remarks", log.Remarks));
            return xeLog;
        }

        #endregion
    }
}
