/*
 * Reads maintenance-log data for dispensing machines from the SQLite database through
 * SqlliteHelper and turns each result row into a typed record, or hands back a plain DataTable.
 * Apart from GetDispenserCodes, which has no filter, each query method binds its filter values as
 * SQLite parameters, runs one constant SQL text, copies each row column by column into a new
 * object and returns the list. Calibration data has two levels: the record queries return RecordId
 * values, and GetCalPointDataSet, GetCalResultDataSet and GetCacheResultDatas take such an id as
 * their only filter. Every public method catches any exception, logs it through
 * LogUtility.WriteLog and returns what it has built so far, so callers get an empty or partly
 * filled result instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using SollaTra.Common.Utility;

namespace SollaTra.ColorExpert.MaintenanceLog
{
    /// <summary>
    /// 日志统计类
    /// </summary>
    class LogStatistics
    {
        #region 常量定义

        /// <summary>
        /// Unfiltered, so GetDispenserCodes returns every dispenser code stored in the table.
        /// </summary>
        private const string sql_select_Dispenser = @"SELECT DispenserCode FROM Dispenser";
        private const string sql_select_AddingColor = @"SELECT Id,DispenserCode,CanisterId,ColorantsCode,AddingAmount,LotCode,InputDate,Remarks FROM AddingColor WHERE DispenserCode=@DispenserCode AND InputDate BETWEEN @StartTime AND @EndTime";
        /// <summary>
        /// Uses the same dispenser and time-window filter as the adding-color query, but reads
        /// PumpId and PurgeAmount in place of LotCode and AddingAmount.
        /// </summary>
        private const string sql_select_PumpPurge = @"SELECT Id,DispenserCode,CanisterId,ColorantsCode,PumpId,PurgeAmount,InputDate,Remarks FROM PumpPurge WHERE DispenserCode=@DispenserCode AND InputDate BETWEEN @StartTime AND @EndTime";
        /// <summary>
        /// The step-motor table has no date column, so this query filters by dispenser only and
        /// returns the stored run counters as they are.
        /// </summary>
        private const string sql_select_StepMotorTimes = @"SELECT Id,DispenserCode,StepMotorId,RunTimes FROM StepMotorTimes WHERE DispenserCode=@DispenserCode";
        private const string sql_select_CalibratedRecord = @"SELECT RecordId,DispenserCode,CanisterId,PosId,TypeFlag,CalibratorTime FROM CalibratedRecords WHERE DispenserCode=@DispenserCode AND TypeFlag=@TypeFlag";
        /// <summary>
        /// Child rows of one calibration record, found only through RecordId; dispenser and
        /// canister are known from the parent CalibratedRecords row.
        /// </summary>
        private const string sql_select_CalPointData = @"SELECT Id,RecordId,PumpId,Steps,Amount,UpSpeed,DownSpeed FROM CalPointDatas WHERE RecordId=@RecordId";
        /// <summary>
        /// Result rows of a calibration record, keyed the same way as the point query above.
        /// </summary>
        private const string sql_select_CalResultData = @"SELECT Id,RecordId,PumpId,TargetSteps,TargetAmount,ActualAmount,DValue,Tolerance FROM CalResultDatas WHERE RecordId=@RecordId";
        /// <summary>
        /// All three filters must match; the caller supplies MultiFlag and TypeFlag as plain
        /// integers.
        /// </summary>
        private const string sql_select_CacheResultRecords = @"SELECT RecordId,DispenserCode,CalScheme,CanisterId,PosId,TypeFlag,AutoFlag,OrderFlag,MultiFlag,CalibratorTime FROM CacheResultRecords WHERE DispenserCode=@DispenserCode AND MultiFlag=@MultiFlag AND TypeFlag=@TypeFlag";
        /// <summary>
        /// Has more columns than CalResultDatas (table and data index, speeds, DataOutOfRange), and
        /// GetCacheResultDatas fills all of them.
        /// </summary>
        private const string sql_select_CacheResultDatas = @"SELECT Id,RecordId,TableIndex,DataIndex,PumpId,TargetSteps,TargetAmount,ActualAmount,DValue,Tolerance,UpSpeed,DownSpeed,DataOutOfRange FROM CacheResultDatas WHERE RecordId=@RecordId";

        /// <summary>
        /// Sums AddingAmount per canister and colorant; for example two rows for canister 1 with
        /// 10.5 and 4.5 of the same colorant give one row with TotalAmount 15.0.
        /// </summary>
        private const string sql_statis_AddingColor = @"SELECT DispenserCode,CanisterId,ColorantsCode,SUM(AddingAmount) as TotalAmount FROM AddingColor WHERE DispenserCode=@DispenserCode AND InputDate BETWEEN @StartTime AND @EndTime GROUP BY DispenserCode,CanisterId,ColorantsCode ORDER BY DispenserCode,CanisterId,ColorantsCode";
        /// <summary>
        /// Counts purge rows per canister, pump and colorant rather than summing PurgeAmount; three
        /// purges of pump 2 in the window give TotalCount 3.
        /// </summary>
        private const string sql_statis_PumpPurge = @"SELECT DispenserCode,CanisterId,PumpId,ColorantsCode,COUNT(Id) as TotalCount FROM PumpPurge WHERE DispenserCode=@DispenserCode AND InputDate BETWEEN @StartTime AND @EndTime GROUP BY DispenserCode,CanisterId,PumpId,ColorantsCode ORDER BY DispenserCode,CanisterId,PumpId,ColorantsCode";

        #endregion

        #region 构造函数

        /// <summary>
        /// 无参构造函数
        /// </summary>
        public LogStatistics()
        {
            // A failure while setting the path is logged and the object is still created.
            try
            {
                // SqlPath is set on the helper type, not on this instance, so this assignment sets
                // the database path for every user of SqlliteHelper.
                SqlliteHelper.SqlPath = Properties.Settings.Default.DatabasePath;
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Init LogStatistics Class Failed!", ex);
            }
        }

        #endregion

        #region 接口函数

        /// <summary>
        /// 获取Dispenser列表集
        /// </summary>
        public List<string> GetDispenserCodes()
        {
            // Created before the try block so an empty list is returned if the query fails.
            List<string> dcs = new List<string>();
            try 
            {
                DataTable dt;
                // Tables[0] is the single result table of the one SELECT statement.
                dt = SqlliteHelper.ExecDataSet(sql_select_Dispenser).Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    dcs.Add(row["DispenserCode"].ToString());
                }
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get DispenserCodes Failed!", ex);
            }
            return dcs;
        }

        /// <summary>
        /// 获取所有添色日志集合
        /// </summary>
        public List<AddingColorLog> GetAddingColorLogs(string dispenserCode, DateTime startTime, DateTime endTime)
        {
            List<AddingColorLog> logs = new List<AddingColorLog>();
            try
            {
                // Parameter names match the placeholders in sql_select_AddingColor; the window is
                // inclusive at both ends.
                SQLiteParameter[] parmItems = {
                   new SQLiteParameter("@DispenserCode",dispenserCode),
                   new SQLiteParameter("@StartTime",startTime),
                   new SQLiteParameter("@EndTime",endTime)
                };
                DataTable dt = SqlliteHelper.ExecDataSet(sql_select_AddingColor, parmItems).Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    AddingColorLog item = new AddingColorLog();
                    item.Id = Convert.ToInt32(row["Id"]);
                    item.DispenserCode = row["DispenserCode"].ToString();
                    item.CanisterId = Convert.ToInt32(row["CanisterId"]);
                    item.ColorantsCode = row["ColorantsCode"].ToString();
                    item.AddingAmount = Convert.ToDouble(row["AddingAmount"]);
                    item.LotCode = row["LotCode"] != null ? row["LotCode"].ToString() : "";
                    // InputDate is converted from whatever the provider returns for the column; a
                    // value that cannot be converted throws and goes to the catch.
                    item.InputDate = Convert.ToDateTime(row["InputDate"]);
                    item.Remarks = row["Remarks"].ToString();
                    logs.Add(item);
                }
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get AddingColor Logs Failed!", ex);
            }
            return logs;
        }

        /// <summary>
        /// 获取管路冲洗日志集合
        /// </summary>
        public List<PumpPurgeLog> GetPumpPurgeLogs(string dispenserCode, DateTime startTime, DateTime endTime)
        {
            List<PumpPurgeLog> logs = new List<PumpPurgeLog>();
            try
            {
                SQLiteParameter[] parmItems = {
                   new SQLiteParameter("@DispenserCode",dispenserCode),
                   new SQLiteParameter("@StartTime",startTime),
                   new SQLiteParameter("@EndTime",endTime)
                };
                // Same window rules as GetAddingColorLogs, applied to the PumpPurge table.
                DataTable dt = SqlliteHelper.ExecDataSet(sql_select_PumpPurge, parmItems).Tables[0];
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
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get PumpPurge Logs Failed!", ex);
            }
            return logs;
        }

        /// <summary>
        /// 获取添色统计集合
        /// </summary>
        public List<AddingColorStatis> GetAddingColorStatis(string dispenserCode, DateTime startTime, DateTime endTime)
        {
            // Each item is one group from the GROUP BY, not one log row.
            List<AddingColorStatis> logs = new List<AddingColorStatis>();
            try
            {
                SQLiteParameter[] parmItems = {
                   new SQLiteParameter("@DispenserCode",dispenserCode),
                   new SQLiteParameter("@StartTime",startTime),
                   new SQLiteParameter("@EndTime",endTime)
                };
                // Rows arrive in the ORDER BY of the query: dispenser, then canister, then
                // colorant.
                DataTable dt = SqlliteHelper.ExecDataSet(sql_statis_AddingColor, parmItems).Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    AddingColorStatis item = new AddingColorStatis();
                    item.DispenserCode = row["DispenserCode"].ToString();
                    item.CanisterId = Convert.ToInt32(row["CanisterId"]);
                    item.ColorantsCode = row["ColorantsCode"].ToString();
                    // TotalAmount comes from SUM(AddingAmount) aliased in the SQL, so the column
                    // name here must match that alias.
                    item.TotalAmount = Convert.ToDouble(row["TotalAmount"]);
                    logs.Add(item);
                }
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get AddingColor Statis Failed!", ex);
            }
            return logs;
        }

        /// <summary>
        /// 获取管路冲洗统计集合
        /// </summary>
        public List<PumpPurgeStatis> GetPumpPurgeStatis(string dispenserCode, DateTime startTime, DateTime endTime)
        {
            // Each item is one pump-and-colorant group with its purge count.
            List<PumpPurgeStatis> logs = new List<PumpPurgeStatis>();
            try
            {
                SQLiteParameter[] parmItems = {
                   new SQLiteParameter("@DispenserCode",dispenserCode),
                   new SQLiteParameter("@StartTime",startTime),
                   new SQLiteParameter("@EndTime",endTime)
                };
                DataTable dt = SqlliteHelper.ExecDataSet(sql_statis_PumpPurge, parmItems).Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    PumpPurgeStatis item = new PumpPurgeStatis();
                    item.DispenserCode = row["DispenserCode"].ToString();
                    item.CanisterId = Convert.ToInt32(row["CanisterId"]);
                    item.PumpId = Convert.ToInt32(row["PumpId"]);
                    item.ColorantsCode = row["ColorantsCode"].ToString();
                    // TotalCount is the COUNT(Id) alias; it counts rows, so a purge of any amount
                    // adds one.
                    item.TotalCount = Convert.ToInt32(row["TotalCount"]);
                    logs.Add(item);
                }
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get PumpPurge Statis Failed!", ex);
            }
            return logs;
        }

        public DataTable GetSqlLiteDt(string strSQL, DateTime startTime, DateTime endTime)
        {
            // Returned unchanged, with no columns, when the query fails.
            DataTable dt = new DataTable();
            try
            {
                SQLiteParameter[] parmItems =
                {
                    new SQLiteParameter("@StartTime", startTime),
                    new SQLiteParameter("@EndTime", endTime)
                };
                // The helper's first result table replaces the empty one.
                dt = SqlliteHelper.ExecDataSet(strSQL, parmItems).Tables[0];
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get AddingColor Logs Failed!", ex);
            }
            return dt;

        }

        /// <summary>
        /// 获取电机转动次数日志集合
        /// </summary>
        public List<StepMotorTimesLog> GetStepMotorTimesLogs(string dispenserCode)
        {
            // Run counters are read as stored; no summing or time window is applied.
            List<StepMotorTimesLog> logs = new List<StepMotorTimesLog>();
            try
            {
                SQLiteParameter[] parmItems = {
                   new SQLiteParameter("@DispenserCode",dispenserCode)
                };
                DataTable dt = SqlliteHelper.ExecDataSet(sql_select_StepMotorTimes, parmItems).Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    StepMotorTimesLog item = new StepMotorTimesLog();
                    item.Id = Convert.ToInt32(row["Id"]);
                    item.DispenserCode = row["DispenserCode"].ToString();
                    item.StepMotorId = Convert.ToInt32(row["StepMotorId"]);
                    item.RunTimes = Convert.ToInt32(row["RunTimes"]);
                    logs.Add(item);
                }
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get Step Motor Times Logs Failed!", ex);
            }
            return logs;
        }

        /// <summary>
        /// 获取校准记录集合
        /// </summary>
        public List<CalibratedRecord> GetCalibratedRecordLogs(string dispenserCode, int typeFlag, int canId)
        {
            List<CalibratedRecord> records = new List<CalibratedRecord>();
            try
            {
                // Copied into a local so the constant query text is left unchanged for the next
                // call.
                string sql = sql_select_CalibratedRecord;
                List<SQLiteParameter> list = new List<SQLiteParameter>();
                list.Add(new SQLiteParameter("@DispenserCode", dispenserCode));
                list.Add(new SQLiteParameter("@TypeFlag", typeFlag));
                // canId 0 or below means no canister filter: canId 3 narrows the rows to canister
                // 3, while canId 0 returns every canister of that dispenser and type.
                if (canId > 0)//特定桶数
                {
                    // Appended after the TypeFlag condition, which works because the base query
                    // ends with a WHERE clause.
                    sql += " AND CanisterId=@CanisterId";
                    list.Add(new SQLiteParameter("@CanisterId", canId));
                }
                DataTable dt = SqlliteHelper.ExecDataSet(sql, list.ToArray()).Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    // This RecordId is the key that GetCalPointDataSet and GetCalResultDataSet
                    // take to load the record's child rows.
                    int recordId = Convert.ToInt32(row["RecordId"]);
                    CalibratedRecord item = new CalibratedRecord();
                    item.RecordId = recordId;
                    item.DispenserCode = row["DispenserCode"].ToString();
                    item.CanisterId = Convert.ToInt32(row["CanisterId"]);
                    item.PosId = Convert.ToInt32(row["PosId"]);
                    item.TypeFlag = Convert.ToInt32(row["TypeFlag"]);
                    item.CalibratorTime = Convert.ToDateTime(row["CalibratorTime"]);
                    records.Add(item);
                }
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get Calibrated Record Logs Failed!", ex);
            }
            return records;
        }

        /// <summary>
        /// 获取出液校准点数据集
        /// </summary>
        public List<CalPointData> GetCalPointDataSet(int recordId)
        {
            // An unknown recordId simply yields an empty list.
            List<CalPointData> points = new List<CalPointData>();
            try
            {
                SQLiteParameter[] parmItems = {
                   new SQLiteParameter("@RecordId",recordId)
                };
                // Each row is one calibration point for a pump, with steps, amount and the two
                // speeds.
                DataTable dt = SqlliteHelper.ExecDataSet(sql_select_CalPointData, parmItems).Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    CalPointData item = new CalPointData();
                    item.Id = Convert.ToInt32(row["Id"]);
                    item.RecordId = Convert.ToInt32(row["RecordId"]);
                    item.PumpId = Convert.ToInt32(row["PumpId"]);
                    item.Steps = Convert.ToInt32(row["Steps"]);
                    item.Amount = Convert.ToDouble(row["Amount"]);
                    item.UpSpeed = Convert.ToInt32(row["UpSpeed"]);
                    item.DownSpeed = Convert.ToInt32(row["DownSpeed"]);
                    points.Add(item);
                }
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get Cal Point Datas Failed!", ex);
            }
            return points;
        }

        /// <summary>
        /// 获取出液校准结果集
        /// </summary>
        public List<TestResultData> GetCalResultDataSet(int recordId)
        {
            // Returns the same TestResultData type as GetCacheResultDatas, but from
            // CalResultDatas.
            List<TestResultData> results = new List<TestResultData>();
            try
            {
                SQLiteParameter[] parmItems = {
                   new SQLiteParameter("@RecordId",recordId)
                };
                DataTable dt = SqlliteHelper.ExecDataSet(sql_select_CalResultData, parmItems).Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    // Only the columns present in CalResultDatas are assigned; TableIndex,
                    // DataIndex, the speeds and DataOutOfRange are not set here.
                    TestResultData item = new TestResultData();
                    item.Id = Convert.ToInt32(row["Id"]);
                    item.RecordId = Convert.ToInt32(row["RecordId"]);
                    item.PumpId = Convert.ToInt32(row["PumpId"]);
                    item.TargetSteps = Convert.ToInt32(row["TargetSteps"]);
                    item.TargetAmount = Convert.ToDouble(row["TargetAmount"]);
                    item.ActualAmount = Convert.ToDouble(row["ActualAmount"]);
                    // DValue and Tolerance are read as stored; no comparison between them is made
                    // in this method.
                    item.DValue = Convert.ToDouble(row["DValue"]);
                    item.Tolerance = Convert.ToDouble(row["Tolerance"]);
                    results.Add(item);
                }
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get Cal Result Datas Failed!", ex);
            }
            return results;
        }

        /// <summary>
        /// 获取出液校准缓存结果记录
        /// </summary>
        public List<CacheResultRecord> GetCacheResultRecords(string dispenserCode, int multiFlag, int typeFlag)
        {
            // Both flags narrow the cache records; a combination with no matches gives an empty
            // list.
            List<CacheResultRecord> records = new List<CacheResultRecord>();
            try
            {
                SQLiteParameter[] parmItems = {
                   new SQLiteParameter("@DispenserCode",dispenserCode),
                   new SQLiteParameter("@MultiFlag",multiFlag),
                   new SQLiteParameter("@TypeFlag",typeFlag)
                };
                DataTable dt = SqlliteHelper.ExecDataSet(sql_select_CacheResultRecords, parmItems).Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    CacheResultRecord item = new CacheResultRecord();
                    item.RecordId = Convert.ToInt32(row["RecordId"]);
                    item.DispenserCode = row["DispenserCode"].ToString();
                    item.CalScheme = row["CalScheme"].ToString();
                    // CanisterId is kept as text here, unlike the integer CanisterId read for
                    // CalibratedRecord.
                    item.CanisterId = row["CanisterId"].ToString();
                    item.PosId = Convert.ToInt32(row["PosId"]);
                    item.TypeFlag = Convert.ToInt32(row["TypeFlag"]);
                    item.AutoFlag = Convert.ToInt32(row["AutoFlag"]);
                    item.OrderFlag = Convert.ToInt32(row["OrderFlag"]);
                    item.MultiFlag = Convert.ToInt32(row["MultiFlag"]);
                    item.CalibratorTime = Convert.ToDateTime(row["CalibratorTime"]);
                    records.Add(item);
                }
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get Cache Result Records Failed!", ex);
            }
            return records;
        }

        /// <summary>
        /// 获取出液校准缓存结果集
        /// </summary>
        public List<TestResultData> GetCacheResultDatas(int recordId)
        {
            // recordId is a RecordId taken from GetCacheResultRecords.
            List<TestResultData> results = new List<TestResultData>();
            try
            {
                SQLiteParameter[] parmItems = {
                   new SQLiteParameter("@RecordId",recordId)
                };
                // TableIndex and DataIndex are copied as stored; this method does not sort by
                // them.
                DataTable dt = SqlliteHelper.ExecDataSet(sql_select_CacheResultDatas, parmItems).Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    TestResultData item = new TestResultData();
                    item.Id = Convert.ToInt32(row["Id"]);
                    item.RecordId = Convert.ToInt32(row["RecordId"]);
                    item.TableIndex = Convert.ToInt32(row["TableIndex"]);
                    item.DataIndex = Convert.ToInt32(row["DataIndex"]);
                    item.PumpId = Convert.ToInt32(row["PumpId"]);
                    item.TargetSteps = Convert.ToInt32(row["TargetSteps"]);
                    item.TargetAmount = Convert.ToDouble(row["TargetAmount"]);
                    item.ActualAmount = Convert.ToDouble(row["ActualAmount"]);
                    item.DValue = Convert.ToDouble(row["DValue"]);
                    item.Tolerance = Convert.ToDouble(row["Tolerance"]);
                    item.UpSpeed = Convert.ToInt32(row["UpSpeed"]);
                    item.DownSpeed = Convert.ToInt32(row["DownSpeed"]);
                    // DataOutOfRange is read as an integer flag straight from the column.
                    item.DataOutOfRange = Convert.ToInt32(row["DataOutOfRange"]);
                    results.Add(item);
                }
            }
            catch (Exception ex)
            {
                LogUtility.WriteLog("Get Cache Result Datas Failed!", ex);
            }
            return results;
        }

        #endregion
    }
}
