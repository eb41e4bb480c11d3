/*
 * Keeps a maintenance log of tinting dispensers in a local SQLite database, reached only through
 * SqlliteHelper. The constructor must run first: it points SqlliteHelper at the database path and
 * loads the known dispenser codes into an in-memory list. Each of the log and calibration Input
 * methods checks that list, registers an unseen code in the Dispenser table, and then binds the
 * entity's properties to the named parameters of a fixed SQL statement. The calibration and
 * cached-result writes first compute the next RecordId as MAX+1 and stamp it onto the entity
 * objects; calibration writes then pass a batch of parameter arrays to ExecSqlByTran in a single
 * call. Cached driver jobs are stored and read back as raw byte arrays. Every public method
 * catches its own exceptions and reports them through LogUtility rather than throwing, so a failed
 * read simply yields zero or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using SollaTra.ColorExpert.MaintenanceLog.Properties;

namespace SollaTra.ColorExpert.MaintenanceLog
{
    /// <summary>
    /// 日志实体类负责本地调色维护日志的记录
    /// </summary>
    class LogEntry
    {
        #region String Constant

        /// <summary>
        /// 查询染色系统的Sql语句
        /// </summary>
        private const string sql_select_Dispenser = "SELECT DispenserCode FROM Dispenser";

        //===================================================================================

        /// <summary>
        /// 查询下次校准记录编号的Sql语句
        /// </summary>
        private const string sql_select_CalMaxRecordId = "SELECT COALESCE(MAX(RecordId),0) FROM CalibratedRecords";

        /// <summary>
        /// 查询下次缓存记录编号的Sql语句
        /// </summary>
        private const string sql_select_CacheMaxRecordId = "SELECT COALESCE(MAX(RecordId),0) FROM CacheResultRecords";

        /// <summary>
        /// 查询本地任务缓存表数量Sql语句
        /// </summary>
        private const string sql_select_CacheJobCount = "SELECT COUNT(*) FROM CacheDriverJob";

        /// <summary>
        /// 查询所有本地缓存任务的Sql语句
        /// </summary>
        private const string sql_select_AllCacheDriverJobs = "SELECT JobObject FROM CacheDriverJob";

        //===================================================================================

        /// <summary>
        /// 拿取添色液日志Sql语句
        /// </summary>
        private const string sql_insert_AddingColor = "INSERT INTO AddingColor (DispenserCode,CanisterId,ColorantsCode,AddingAmount,LotCode,InputDate,Remarks) VALUES " +
            "(@DispenserCode,@CanisterId,@ColorantsCode,@AddingAmount,@LotCode,@InputDate,@Remarks)";
        // Parameters: DispenserCode(TEXT),CanisterId(INTEGER),ColorantsCode(TEXT),AddingAmount(REAL),LotCode(TEXT),InputDate(DATETIME),Remarks(TEXT)

        // ==================================================================================

        /// <summary>
        /// 拿取冲洗液日志Sql语句
        /// </summary>
        private const string sql_insert_PumpPurge = "INSERT INTO PumpPurge (DispenserCode,CanisterId,ColorantsCode,PumpId,PurgeAmount,InputDate,Remarks) VALUES " +
            "(@DispenserCode,@CanisterId,@ColorantsCode,@PumpId,@PurgeAmount,@InputDate,@Remarks)";
        // Parameters: DispenserCode(TEXT),CanisterId(INTEGER),ColorantsCode(TEXT),PumpId(INTEGER),PurgeAmount(REAL),InputDate(DATETIME),Remarks(TEXT)

        // ==================================================================================

        /// <summary>
        /// 拿取反吸日志Sql语句
        /// </summary>
        private const string sql_insert_BackFlow = "INSERT INTO BackFlow (DispenserCode,CanisterId,BFTimes,InputDate,Remarks) VALUES " +
            "(@DispenserCode,@CanisterId,@BFTimes,@InputDate,@Remarks)";
        // Parameters: DispenserCode(TEXT),CanisterId(INTEGER),BFTimes(INTEGER),InputDate(DATETIME),Remarks(TEXT)

        // ===================================================================================

        /// <summary>
        /// 拿取平台马达累计运行次数日志Sql语句
        /// </summary>
        private const string sql_insert_StepMotorTimes = "INSERT INTO StepMotorTimes (DispenserCode,StepMotorId,RunTimes) VALUES " +
            "(@DispenserCode,@StepMotorId,@RunTimes)";
        // Parameters: DispenserCode(TEXT),StepMotorId(INTEGER),RunTimes(INTEGER)

        /// <summary>
        /// 拿取平台马达累计运行次数日志Sql语句
        /// </summary>
        private const string sql_update_StepMotorTimes = "UPDATE StepMotorTimes SET RunTimes=RunTimes+@RunTimes WHERE DispenserCode=@DispenserCode AND StepMotorId=@StepMotorId";
        // Parameters: DispenserCode(TEXT),StepMotorId(INTEGER),RunTimes(INTEGER)

        // ===================================================================================

        /// <summary>
        /// 校准记录的Sql语句
        /// </summary>
        private const string sql_insert_CalibratedRecord = "INSERT INTO CalibratedRecords (RecordId,DispenserCode,CanisterId,PosId,TypeFlag,CalibratorTime) VALUES " +
            "(@RecordId,@DispenserCode,@CanisterId,@PosId,@TypeFlag,@CalibratorTime)";
        // Parameters: RecordId(INTEGER),DispenserCode(TEXT),CanisterId(INTEGER),PosId(INTEGER),TypeFlag(INTEGER),CalibratorTime(DATETIME)

        // ===================================================================================

        /// <summary>
        /// 校准点位记录的Sql语句
        /// </summary>
        private const string sql_insert_CalPointData = "INSERT INTO CalPointDatas (RecordId,PumpId,Steps,Amount,UpSpeed,DownSpeed) VALUES " +
            "(@RecordId,@PumpId,@Steps,@Amount,@UpSpeed,@DownSpeed)";
        // Parameters: RecordId(INTEGER),PumpId(INTEGER),Steps(INTEGER),Amount(REAL),UpSpeed(INTEGER),DownSpeed(INTEGER)

        // ===================================================================================

        /// <summary>
        /// 测试点位记录的Sql语句
        /// </summary>
        private const string sql_insert_CalResultData = "INSERT INTO CalResultDatas (RecordId,PumpId,TargetSteps,TargetAmount,ActualAmount,DValue,Tolerance) VALUES " +
            "(@RecordId,@PumpId,@TargetSteps,@TargetAmount,@ActualAmount,@DValue,@Tolerance)";
        // Parameters: RecordId(INTEGER),PumpId(INTEGER),TargetSteps(INTEGER),TargetAmount(REAL),ActualAmount(REAL),DValue(REAL),Tolerance(REAL)

        // ===================================================================================

        /// <summary>
        /// 缓存结果记录的Sql语句
        /// </summary>
        private const string sql_insert_CacheResultRecord = "INSERT INTO CacheResultRecords (RecordId,DispenserCode,CalScheme,CanisterId,PosId,TypeFlag,AutoFlag,OrderFlag,MultiFlag,CalibratorTime) " +
            "VALUES (@RecordId,@DispenserCode,@CalScheme,@CanisterId,@PosId,@TypeFlag,@AutoFlag,@OrderFlag,@MultiFlag,@CalibratorTime)";
        // Parameters: RecordId(INTEGER),DispenserCode(TEXT),CalScheme(TEXT),CanisterId(TEXT),PosId(INTEGER),TypeFlag(INTEGER),AutoFlag(INTEGER),OrderFlag(INTEGER),MultiFlag(INTEGER),CalibratorTime(DATETIME)

        // ===================================================================================

        /// <summary>
        /// 缓存校准结果的Sql语句
        /// </summary>
        private const string sql_insert_CacheResultData = "INSERT INTO CacheResultDatas (RecordId,TableIndex,DataIndex,PumpId,TargetSteps,TargetAmount,ActualAmount,DValue,Tolerance,UpSpeed,DownSpeed,DataOutOfRange) " +
            "VALUES (@RecordId,@TableIndex,@DataIndex,@PumpId,@TargetSteps,@TargetAmount,@ActualAmount,@DValue,@Tolerance,@UpSpeed,@DownSpeed,@DataOutOfRange)";
        // Parameters: RecordId(INTEGER),TableIndex(INTEGER),DataIndex(INTEGER),PumpId(INTEGER),TargetSteps(INTEGER),TargetAmount(REAL),ActualAmount(REAL),DValue(REAL),Tolerance(REAL),UpSpeed(INTEGER),DownSpeed(INTEGER),DataOutOfRange(INTEGER)

        // ===================================================================================

        /// <summary>
        /// 清理本地缓存记录的Sql语句
        /// </summary>
        private const string sql_delete_CacheResultRecord = "DELETE FROM CacheResultRecords WHERE RecordId=@RecordId";

        /// <summary>
        /// 清理本地缓存记录的Sql语句
        /// </summary>
        private const string sql_delete_CacheResultData = "DELETE FROM CacheResultDatas WHERE RecordId=@RecordId";

        // ===================================================================================

        /// <summary>
        /// 缓存用户任务的Sql语句
        /// </summary>
        private const string sql_insert_CacheDriverJob = "INSERT INTO CacheDriverJob (JobId,JobObject) VALUES (@JobId,@JobObject)";
        // Parameters: JobId(INTEGER),JobObject(BLOB)

        /// <summary>
        /// 删除用户任务缓存的Sql语句
        /// </summary>
        private const string sql_delete_CacheDriverJobById = "DELETE FROM CacheDriverJob WHERE JobId=@JobId";
        // Parameters: JobId(INTEGER)

        /// <summary>
        /// 删除全部用户任务缓存的Sql语句
        /// </summary>
        private const string sql_delete_AllCacheDriverJobs = "DELETE FROM CacheDriverJob";

        // ===================================================================================

        /// <summary>
        /// 插入染色系统的Sql语句
        /// </summary>
        private const string sql_insert_Dispenser = "INSERT INTO Dispenser (DispenserCode) VALUES (@DispenserCode)";
        // Parameters: DispenserCode(TEXT)
        #endregion

        #region Member

        /// <summary>
        /// 本地调色系统集合
        /// </summary>
        private List<string> driverset;

        #endregion

        #region Constructor

        /// <summary>
        /// 初始化新的日志实体对象
        /// </summary>
        /// <param name="databasepath">数据库路径</param>
        public LogEntry(string databasepath)
        {
            // Any failure here is logged and swallowed, so the object is still constructed. The
            // database path and dispenser list then stay as far as the steps got before the
            // exception.
            try
            {
                // 存储SQLite数据库路径
                if (Settings.Default.DatabasePath != databasepath)
                {
                    // The setting is saved only when the incoming path differs from the stored
                    // one, so constructing with the same path leaves the settings file untouched.
                    Settings.Default.DatabasePath = databasepath;
                    Settings.Default.Save();
                }
                // This must be set before GetDrivers runs, because GetDrivers reads the Dispenser
                // table through SqlliteHelper using this path.
                SqlliteHelper.SqlPath = databasepath;

                // 读取全部染色系统集合
                driverset = GetDrivers();
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Init LogEntry Class Failed!", e);
            }
        }

        #endregion

        #region public Method

        #region 录入日志方法

        /// <summary>
        /// 录入拿取添色液日志
        /// </summary>
        /// <param name="log">拿取添色液日志对象</param>
        public void InputAddingColor(AddingColorLog log)
        {
            try
            {
                // driverset caches the Dispenser table so that a database insert happens only for
                // codes not seen before. AddDriver has no catch of its own, so if its insert
                // throws, the exception lands in the catch below and this log row is not written.
                if (!driverset.Contains(log.DispenserCode))
                {
                    this.AddDriver(log.DispenserCode);
                }

                // SQLite binds these values by name, so each "@" name must match a placeholder in
                // sql_insert_AddingColor exactly; the order of the array does not matter.
                SQLiteParameter[] param = new SQLiteParameter[]
                {
                    new SQLiteParameter("@DispenserCode",log.DispenserCode),
                    new SQLiteParameter("@CanisterId",log.CanisterId),
                    new SQLiteParameter("@ColorantsCode",log.ColorantsCode),
                    new SQLiteParameter("@AddingAmount",log.AddingAmount),
                    new SQLiteParameter("@LotCode",log.LotCode),
                    new SQLiteParameter("@InputDate",log.InputDate),
                    new SQLiteParameter("@Remarks",log.Remarks)
                };
                SqlliteHelper.ExecSql(sql_insert_AddingColor, param);
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Input AddingColor Log Failed!", e);
            }
        }

        /// <summary>
        /// 录入拿取冲洗液日志
        /// </summary>
        /// <param name="log">拿取冲洗液日志对象</param>
        public void InputPumpPurge(PumpPurgeLog log)
        {
            try
            {
                // This is the same dispenser registration as in InputAddingColor, done before the
                // PumpPurge insert so every logged dispenser also has a Dispenser row.
                if (!driverset.Contains(log.DispenserCode))
                {
                    this.AddDriver(log.DispenserCode);
                }

                // Unlike the adding-colour log, a purge row also records which pump on the
                // canister was purged.
                SQLiteParameter[] param = new SQLiteParameter[]
                {
                    new SQLiteParameter("@DispenserCode",log.DispenserCode),
                    new SQLiteParameter("@CanisterId",log.CanisterId),
                    new SQLiteParameter("@ColorantsCode",log.ColorantsCode),
                    new SQLiteParameter("@PumpId",log.PumpId),
                    new SQLiteParameter("@PurgeAmount",log.PurgeAmount),
                    new SQLiteParameter("@InputDate",log.InputDate),
                    new SQLiteParameter("@Remarks",log.Remarks)
                };
                SqlliteHelper.ExecSql(sql_insert_PumpPurge, param);
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Input PumpPurge Log Failed!", e);
            }
        }

        /// <summary>
        /// 录入反吸日志
        /// </summary>
        /// <param name="log">反吸日志对象</param>
        public void InputBackFlow(BackFlowLog log)
        {
            try
            {
                // An unseen dispenser code is registered before the BackFlow insert, exactly as in
                // the other log inputs.
                if (!driverset.Contains(log.DispenserCode))
                {
                    this.AddDriver(log.DispenserCode);
                }

                // BFTimes is written as one new row per call, so back-flow counts accumulate as
                // separate log rows and are never summed into an existing one.
                SQLiteParameter[] param = new SQLiteParameter[]
                {
                    new SQLiteParameter("@DispenserCode",log.DispenserCode),
                    new SQLiteParameter("@CanisterId",log.CanisterId),
                    new SQLiteParameter("@BFTimes",log.BFTimes),
                    new SQLiteParameter("@InputDate",log.InputDate),
                    new SQLiteParameter("@Remarks",log.Remarks)
                };
                SqlliteHelper.ExecSql(sql_insert_BackFlow, param);
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Input BackFlow Log Failed!", e);
            }
        }

        /// <summary>
        /// 录入平台马达累计运行次数日志
        /// </summary>
        /// <param name="log">平台马达累计运行次数日志</param>
        public void InputStepMotorTimes(StepMotorTimesLog log)
        {
            try
            {
                // The dispenser is registered first, so the update-or-insert below always runs
                // against a known dispenser code.
                if (!driverset.Contains(log.DispenserCode))
                {
                    this.AddDriver(log.DispenserCode);
                }

                // One array serves both the UPDATE and the fallback INSERT, because both
                // statements use the same three parameter names.
                SQLiteParameter[] param = new SQLiteParameter[]
                {
                    new SQLiteParameter("@DispenserCode",log.DispenserCode),
                    new SQLiteParameter("@StepMotorId",log.StepMotorId),
                    new SQLiteParameter("@RunTimes",log.RunTimes)
                };
                // The update-then-insert keeps one running total per dispenser and motor. For
                // example, if a stored RunTimes of 120 receives a log with RunTimes 5, the UPDATE
                // matches one row and the total becomes 125, with no insert.
                if (SqlliteHelper.ExecSql(sql_update_StepMotorTimes, param) <= 0)
                {
                    // The insert runs only when no row matched, which is the first report for this
                    // dispenser and motor pair. The row then starts with the reported RunTimes as
                    // its total.
                    SqlliteHelper.ExecSql(sql_insert_StepMotorTimes, param);
                }
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Input Step Motor Times Log Failed!", e);
            }
        }

        /// <summary>
        /// 录入校准记录
        /// </summary>
        /// <param name="log">校准信息对象</param>
        public void InputCalibratedRecord(CalibratedDataLog log)
        {
            try
            {
                // The dispenser code comes from CalRecord, so a null CalRecord throws here and the
                // whole record is skipped and logged.
                if (!driverset.Contains(log.CalRecord.DispenserCode))
                {
                    this.AddDriver(log.CalRecord.DispenserCode);
                }

                // Step 1 读取下次校准记录编号
                int recordid = Convert.ToInt32(SqlliteHelper.ExecScalar(sql_select_CalMaxRecordId)) + 1;
                // recordid is one more than the largest stored RecordId, and COALESCE turns an
                // empty table into 0, so the first record gets 1. For example, a stored maximum of
                // 7 gives 8. The caller's objects keep the new id even if the write below fails.
                log.CalRecord.RecordId = recordid;
                // Every point row must carry its parent's RecordId to link it to the
                // CalibratedRecords row. A null CalPointDataSet throws here, before anything is
                // written.
                log.CalPointDataSet.ForEach(s =>
                {
                    s.RecordId = recordid;
                });

                // Step 2 开始更新数据库
                Dictionary<SQLiteParameter[], string> commondic = new Dictionary<SQLiteParameter[], string>();
                // The parent record's parameters are added before any point rows, and all of them
                // travel in the same dictionary.
                SQLiteParameter[] param1 = new SQLiteParameter[]
                {
                    new SQLiteParameter("@RecordId",log.CalRecord.RecordId),
                    new SQLiteParameter("@DispenserCode",log.CalRecord.DispenserCode),
                    new SQLiteParameter("@CanisterId",log.CalRecord.CanisterId),
                    new SQLiteParameter("@PosId",log.CalRecord.PosId),
                    new SQLiteParameter("@TypeFlag",log.CalRecord.TypeFlag),
                    new SQLiteParameter("@CalibratorTime",log.CalRecord.CalibratorTime)
                };
                // Arrays compare by reference, so each freshly built array is a distinct
                // dictionary key even when the contents repeat. The SQL text is the value.
                commondic.Add(param1, sql_insert_CalibratedRecord);

                // An empty point list still writes the parent record alone.
                foreach (CalPointData data in log.CalPointDataSet)
                {
                    SQLiteParameter[] param2 = new SQLiteParameter[]
                    {
                        new SQLiteParameter("@RecordId",data.RecordId),
                        new SQLiteParameter("@PumpId",data.PumpId),
                        new SQLiteParameter("@Steps",data.Steps),
                        new SQLiteParameter("@Amount",data.Amount),
                        new SQLiteParameter("@UpSpeed",data.UpSpeed),
                        new SQLiteParameter("@DownSpeed",data.DownSpeed)
                    };
                    // Each point becomes its own dictionary entry, so the record and all its
                    // points reach SqlliteHelper together.
                    commondic.Add(param2, sql_insert_CalPointData);
                }

                // The record and its points are passed to ExecSqlByTran in one call rather than
                // inserted one by one.
                SqlliteHelper.ExecSqlByTran(commondic);
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Input Calibrated Record Log Failed!", e);
            }
        }

        /// <summary>
        /// 录入校准记录
        /// </summary>
        /// <param name="log">校准信息对象</param>
        public void InputCalibratedRecord(CalibratedResultLog log)
        {
            try
            {
                // This overload shares the CalibratedRecords table, and so the RecordId sequence,
                // with the point-data overload. It differs only in writing its child rows to
                // CalResultDatas.
                if (!driverset.Contains(log.CalRecord.DispenserCode))
                {
                    this.AddDriver(log.CalRecord.DispenserCode);
                }

                // Step 1 读取下次校准记录编号
                int recordid = Convert.ToInt32(SqlliteHelper.ExecScalar(sql_select_CalMaxRecordId)) + 1;
                // The same MAX+1 id scheme applies here. A point-data record and a result record
                // saved one after the other therefore get consecutive ids.
                log.CalRecord.RecordId = recordid;
                // Each result row is stamped with the parent id. A null CalResultDataSet throws
                // before any write.
                log.CalResultDataSet.ForEach(s =>
                {
                    s.RecordId = recordid;
                });

                // Step 2 开始更新数据库
                Dictionary<SQLiteParameter[], string> commondic = new Dictionary<SQLiteParameter[], string>();
                SQLiteParameter[] param1 = new SQLiteParameter[]
                {
                    new SQLiteParameter("@RecordId",log.CalRecord.RecordId),
                    new SQLiteParameter("@DispenserCode",log.CalRecord.DispenserCode),
                    new SQLiteParameter("@CanisterId",log.CalRecord.CanisterId),
                    new SQLiteParameter("@PosId",log.CalRecord.PosId),
                    new SQLiteParameter("@TypeFlag",log.CalRecord.TypeFlag),
                    new SQLiteParameter("@CalibratorTime",log.CalRecord.CalibratorTime)
                };
                commondic.Add(param1, sql_insert_CalibratedRecord);

                foreach (TestResultData data in log.CalResultDataSet)
                {
                    // Only the target, actual, difference and tolerance fields of TestResultData
                    // are stored here. TableIndex, DataIndex, speeds and DataOutOfRange are
                    // written only by InputCacheResultDatas.
                    SQLiteParameter[] param2 = new SQLiteParameter[]
                    {
                        new SQLiteParameter("@RecordId",data.RecordId),
                        new SQLiteParameter("@PumpId",data.PumpId),
                        new SQLiteParameter("@TargetSteps",data.TargetSteps),
                        new SQLiteParameter("@TargetAmount",data.TargetAmount),
                        new SQLiteParameter("@ActualAmount",data.ActualAmount),
                        new SQLiteParameter("@DValue",data.DValue),
                        new SQLiteParameter("@Tolerance",data.Tolerance)
                    };
                    commondic.Add(param2, sql_insert_CalResultData);
                }

                // The parent and all result rows go to ExecSqlByTran together, built the same way
                // as in the other overload.
                SqlliteHelper.ExecSqlByTran(commondic);
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Input Calibrated Record Log Failed!", e);
            }
        }

        /// <summary>
        /// 录入缓存结果记录
        /// </summary>
        /// <param name="log">缓存结果记录对象</param>
        public CacheResultRecord InputCacheResultRecord(CacheResultRecord log)
        {
            try
            {
                // The dispenser check runs before the id is read, so a failure in AddDriver leaves
                // RecordId unchanged on the returned object.
                if (!driverset.Contains(log.DispenserCode))
                {
                    this.AddDriver(log.DispenserCode);
                }

                // Step 1 读取下次记录编号
                int recordid = Convert.ToInt32(SqlliteHelper.ExecScalar(sql_select_CacheMaxRecordId)) + 1;
                // The id comes from CacheResultRecords, a sequence separate from
                // CalibratedRecords, and is written back onto the caller's object.
                log.RecordId = recordid;
                
                // Step 2 开始更新数据库
                SQLiteParameter[] param = new SQLiteParameter[]
                {
                    new SQLiteParameter("@RecordId",log.RecordId),
                    new SQLiteParameter("@DispenserCode",log.DispenserCode),
                    new SQLiteParameter("@CalScheme",log.CalScheme),
                    new SQLiteParameter("@CanisterId",log.CanisterId),
                    new SQLiteParameter("@PosId",log.PosId),
                    new SQLiteParameter("@TypeFlag",log.TypeFlag),
                    new SQLiteParameter("@AutoFlag",log.AutoFlag),
                    new SQLiteParameter("@OrderFlag",log.OrderFlag),
                    new SQLiteParameter("@MultiFlag",log.MultiFlag),
                    new SQLiteParameter("@CalibratorTime",log.CalibratorTime)
                };
                // CanisterId is bound as a string here, matching the TEXT column, while the
                // calibration tables use an integer canister id.
                SqlliteHelper.ExecSql(sql_insert_CacheResultRecord, param);
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Input Cache Result Record Log Failed!", e);
            }
            // The same object is returned whether or not the insert succeeded. Its RecordId holds
            // the new number only if the id query ran, so the return value alone does not confirm
            // that the row exists.
            return log;
        }

        /// <summary>
        /// 缓存录入流水线颜色校准或精度结果
        /// </summary>
        /// <param name="resultdatas">校准或精度结果的集合</param>
        public void InputCacheResultDatas(params TestResultData[] resultdatas)
        {
            // This method does not check the dispenser list or assign ids. Each result must
            // already carry the RecordId returned by InputCacheResultRecord.
            try
            {
                Dictionary<SQLiteParameter[], string> commondic = new Dictionary<SQLiteParameter[], string>();
                // Calling with no arguments leaves the dictionary empty, and it is still passed to
                // ExecSqlByTran.
                foreach (TestResultData r in resultdatas)
                {
                    // Unlike the calibration results, all twelve fields are bound here, including
                    // the table and data indexes that place each value in its cached table.
                    SQLiteParameter[] param = new SQLiteParameter[]
                    {
                        new SQLiteParameter("@RecordId",r.RecordId),
                        new SQLiteParameter("@TableIndex",r.TableIndex),
                        new SQLiteParameter("@DataIndex",r.DataIndex),
                        new SQLiteParameter("@PumpId",r.PumpId),
                        new SQLiteParameter("@TargetSteps",r.TargetSteps),
                        new SQLiteParameter("@TargetAmount",r.TargetAmount),
                        new SQLiteParameter("@ActualAmount",r.ActualAmount),
                        new SQLiteParameter("@DValue",r.DValue),
                        new SQLiteParameter("@Tolerance",r.Tolerance),
                        new SQLiteParameter("@UpSpeed",r.UpSpeed),
                        new SQLiteParameter("@DownSpeed",r.DownSpeed),
                        new SQLiteParameter("@DataOutOfRange",r.DataOutOfRange)
                    };
                    commondic.Add(param, sql_insert_CacheResultData);
                }

                // All result rows for the call are handed over in one ExecSqlByTran call.
                SqlliteHelper.ExecSqlByTran(commondic);
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Input Cache Result Datas Failed!", e);
            }
        }

        /// <summary>
        /// 缓存用户任务
        /// </summary>
        /// <param name="jobid">任务编号</param>
        /// <param name="jobobject">任务串行化集合</param>
        public void InputCacheDriverJob(int jobid, byte[] jobobject)
        {
            // The job arrives already serialized. This method only stores the bytes and does not
            // inspect them.
            try
            {
                // The byte array is bound as the JobObject value, matching the BLOB column noted
                // for sql_insert_CacheDriverJob.
                SQLiteParameter[] param = new SQLiteParameter[]
                {
                    new SQLiteParameter("@JobId",jobid),
                    new SQLiteParameter("@JobObject",jobobject)
                };
                SqlliteHelper.ExecSql(sql_insert_CacheDriverJob, param);
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Input Cache Driver Job Failed!", e);
            }
        }

        #endregion

        #region Remove Method

        /// <summary>
        /// 清除调色缓存数据
        /// </summary>
        /// <param name="recordid">缓存记录编号</param>
        public void RemoveCacheResultRecord(int recordid)
        {
            try
            {
                // The child rows in CacheResultDatas are queued before the parent row in
                // CacheResultRecords, so the data is removed along with its record.
                Dictionary<SQLiteParameter[], string> commondic = new Dictionary<SQLiteParameter[], string>();
                SQLiteParameter[] param1 = new SQLiteParameter[]
                {
                    new SQLiteParameter("@RecordId",recordid)
                };
                commondic.Add(param1, sql_delete_CacheResultData);

                // A second array with identical contents is needed: adding param1 again would
                // throw, because the dictionary keys on the array reference.
                SQLiteParameter[] param2 = new SQLiteParameter[]
                {
                    new SQLiteParameter("@RecordId",recordid)
                };
                commondic.Add(param2, sql_delete_CacheResultRecord);

                // Both deletes are submitted in one ExecSqlByTran call. A record id with no rows
                // matches nothing, and neither delete fails.
                SqlliteHelper.ExecSqlByTran(commondic);
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Remove Cache Result Record Failed!", e);
            }
        }

        /// <summary>
        /// 移除本地缓存任务
        /// </summary>
        /// <param name="jobid">任务编号</param>
        public void RemoveCacheDriverJob(int jobid)
        {
            try
            {
                // Deletes only the job with this JobId. An id not present matches no rows and
                // raises no error.
                SQLiteParameter[] param = new SQLiteParameter[]
                {
                    new SQLiteParameter("@JobId",jobid)
                };
                SqlliteHelper.ExecSql(sql_delete_CacheDriverJobById, param);
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Remove Cache Driver Job Failed!", e);
            }
        }

        /// <summary>
        /// 清除全部本地缓存任务
        /// </summary>
        public void ClearCacheDriverJobs()
        {
            try
            {
                // Removes every cached job row; no parameters are needed.
                SqlliteHelper.ExecSql(sql_delete_AllCacheDriverJobs);
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Clear Cache Driver Jobs Failed!", e);
            }
        }

        #endregion

        #region Read Method

        /// <summary>
        /// 查询本地缓存任务数量
        /// </summary>
        /// <returns>任务缓存数量</returns>
        public int GetCacheJobCount()
        {
            // 0 is returned both for an empty table and for a failed query, so the two cases look
            // the same to the caller.
            int count = 0;
            try
            {
                // COUNT(*) always returns one value, which is converted to int.
                count = Convert.ToInt32(SqlliteHelper.ExecScalar(sql_select_CacheJobCount));
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Get Cache Job Count Failed!", e);
            }
            return count;
        }

        /// <summary>
        /// 查询本地缓存任务
        /// </summary>
        /// <returns>任务缓存集合</returns>
        public List<byte[]> GetCacheDriverJobs()
        {
            // The list is created before the query, so a failure still returns a list: empty, or
            // holding the rows read before the error.
            List<byte[]> result = new List<byte[]>();
            try
            {
                System.Data.DataSet ds = SqlliteHelper.ExecDataSet(sql_select_AllCacheDriverJobs);
                // Only the first table of the DataSet is read, which is the single SELECT result.
                foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                {
                    // The cast expects the column to hold bytes. A NULL JobObject arrives as
                    // DBNull, the cast throws, and the loop stops at that row.
                    result.Add((byte[])dr["JobObject"]);
                }
            }
            catch (Exception e)
            {
                LogUtility.WriteLog("Get Cache Driver Jobs Failed!", e);
            }
            return result;
        }

        #endregion

        #endregion

        #region private Method

        #region Driver

        /// <summary>
        /// 获取本地染色系统集合
        /// </summary>
        /// <returns>本地染色系统集合</returns>
        private List<string> GetDrivers()
        {
            // A read failure is swallowed by the empty catch below, so the constructor receives an
            // empty or partial list rather than an exception.
            List<string> codeset = new List<string>();
            try
            {
                System.Data.DataSet ds = SqlliteHelper.ExecDataSet(sql_select_Dispenser);
                foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                {
                    // DispenserCode values are compared later with List.Contains, which is
                    // case-sensitive, so codes differing only in case count as different
                    // dispensers.
                    codeset.Add(dr["DispenserCode"].ToString());
                }
            }
            catch { }
            // The list returned here becomes driverset, the cache that every dispenser check
            // consults.
            return codeset;
        }

        /// <summary>
        /// 新增一台染色系统
        /// </summary>
        /// <param name="dispensercode">染色系统编号</param>
        private void AddDriver(string dispensercode)
        {
            // Called only after the caller's cache check fails, so the insert is attempted once
            // per new code per LogEntry instance.
            SQLiteParameter[] param = new SQLiteParameter[]
            {
                new SQLiteParameter("@DispenserCode",dispensercode)
            };
            // The code enters the cache only when the insert reports an affected row, so a zero
            // result leaves it to be tried again on the next log call.
            if (SqlliteHelper.ExecSql(sql_insert_Dispenser, param) > 0)
            {
                // Adding to the cache after the insert keeps driverset matching the Dispenser
                // table for every code this instance inserted.
                driverset.Add(dispensercode);
            }
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// 拿取添色液日志实体类
    /// </summary>
    class AddingColorLog
    {
        /// <summary>
        /// Id is not bound by sql_insert_AddingColor. Its value plays no part in what
        /// InputAddingColor writes.
        /// </summary>
        public int Id { get; set; }
        public string DispenserCode { get; set; }
        public int CanisterId { get; set; }
        public string ColorantsCode { get; set; }
        /// <summary>
        /// AddingAmount is written as a REAL column value, one row per addition.
        /// </summary>
        public double AddingAmount { get; set; }
        public string LotCode { get; set; }
        public DateTime InputDate { get; set; }
        public string Remarks { get; set; }
    }

    /// <summary>
    /// 拿取冲洗液日志实体类
    /// </summary>
    class PumpPurgeLog
    {
        /// <summary>
        /// Id is not bound by sql_insert_PumpPurge. The other properties map one to one onto its
        /// parameters.
        /// </summary>
        public int Id { get; set; }
        public string DispenserCode { get; set; }
        public int CanisterId { get; set; }
        public string ColorantsCode { get; set; }
        public int PumpId { get; set; }
        /// <summary>
        /// PurgeAmount is written as REAL alongside the PumpId that identifies the purged pump.
        /// </summary>
        public double PurgeAmount { get; set; }
        public DateTime InputDate { get; set; }
        public string Remarks { get; set; }
    }

    /// <summary>
    /// 反吸日志实体类
    /// </summary>
    class BackFlowLog
    {
        /// <summary>
        /// Id is not bound by sql_insert_BackFlow.
        /// </summary>
        public int Id { get; set; }
        public string DispenserCode { get; set; }
        public int CanisterId { get; set; }
        /// <summary>
        /// BFTimes is stored per row and is not summed with earlier rows.
        /// </summary>
        public int BFTimes { get; set; }
        public DateTime InputDate { get; set; }
        public string Remarks { get; set; }
    }

    /// <summary>
    /// 平台马达累计运行次数日志实体类
    /// </summary>
    class StepMotorTimesLog
    {
        /// <summary>
        /// Id is not bound by either StepMotorTimes statement.
        /// </summary>
        public int Id { get; set; }
        public string DispenserCode { get; set; }
        public int StepMotorId { get; set; }
        /// <summary>
        /// RunTimes is an increment: the UPDATE adds it to the stored total, and it becomes the
        /// total only when a new row is inserted.
        /// </summary>
        public int RunTimes { get; set; }
    }

    /// <summary>
    /// 调色校准日志实体类
    /// </summary>
    class CalibratedDataLog
    {
        /// <summary>
        /// InputCalibratedRecord overwrites CalRecord.RecordId, so any value set by the caller is
        /// discarded.
        /// </summary>
        public CalibratedRecord CalRecord { get; set; }
        /// <summary>
        /// Must be non-null, because InputCalibratedRecord calls ForEach on it before writing
        /// anything.
        /// </summary>
        public List<CalPointData> CalPointDataSet { get; set; }
    }

    /// <summary>
    /// 校准结果日志实体类
    /// </summary>
    class CalibratedResultLog
    {
        /// <summary>
        /// CalRecord receives the same MAX+1 id as in CalibratedDataLog, taken from the shared
        /// CalibratedRecords sequence.
        /// </summary>
        public CalibratedRecord CalRecord { get; set; }
        /// <summary>
        /// Must be non-null. Each element's RecordId is overwritten with the parent's new id.
        /// </summary>
        public List<TestResultData> CalResultDataSet { get; set; }
    }

// 调色查询对象实体类

    /// <summary>
    /// 拿取添色液统计实体类
    /// </summary>
    class AddingColorStatis
    {
        /// <summary>
        /// This row summarizes additions per dispenser, canister and colorant.
        /// </summary>
        public string DispenserCode { get; set; }
        public int CanisterId { get; set; }
        public string ColorantsCode { get; set; }
        /// <summary>
        /// TotalAmount is a double, matching the REAL AddingAmount values it would total.
        /// </summary>
        public double TotalAmount { get; set; }
    }

    /// <summary>
    /// 拿取冲洗液统计实体类
    /// </summary>
    class PumpPurgeStatis
    {
        /// <summary>
        /// This row summarizes purges per dispenser, canister, pump and colorant.
        /// </summary>
        public string DispenserCode { get; set; }
        public int CanisterId { get; set; }
        public int PumpId { get; set; }
        public string ColorantsCode { get; set; }
        /// <summary>
        /// TotalCount is an integer count of purges, unlike the amount total in AddingColorStatis.
        /// </summary>
        public int TotalCount { get; set; }
    }

    /// <summary>
    /// 校准记录实体类
    /// </summary>
    class CalibratedRecord
    {
        /// <summary>
        /// 编号
        /// </summary>
        public int RecordId { get; set; }

        /// <summary>
        /// 染色系统身份编号
        /// </summary>
        public string DispenserCode { get; set; }

        /// <summary>
        /// 色母罐编号
        /// </summary>
        public int CanisterId { get; set; }

        /// <summary>
        /// 校准位置编号
        /// </summary>
        public int PosId { get; set; }

        /// <summary>
        /// 校准方式
        /// </summary>
        public int TypeFlag { get; set; }

        /// <summary>
        /// 校准时间
        /// </summary>
        public DateTime CalibratorTime { get; set; }
    }

    /// <summary>
    /// 缓存记录实体类
    /// </summary>
    class CacheResultRecord
    {
        /// <summary>
        /// 记录编号
        /// </summary>
        public int RecordId { get; set; }

        /// <summary>
        /// 染色系统编号
        /// </summary>
        public string DispenserCode { get; set; }

        /// <summary>
        /// 校准方案
        /// </summary>
        public string CalScheme { get; set; }

        /// <summary>
        /// 色母罐编号
        /// </summary>
        public string CanisterId { get; set; }

        /// <summary>
        /// 平台位置编号
        /// </summary>
        public int PosId { get; set; }

        /// <summary>
        /// 校准方式标记
        /// </summary>
        public int TypeFlag { get; set; }

        /// <summary>
        /// 自动更正标记
        /// </summary>
        public int AutoFlag { get; set; }

        /// <summary>
        /// 排序流水线标记
        /// </summary>
        public int OrderFlag { get; set; }

        /// <summary>
        /// 电子移动头标记
        /// </summary>
        public int MultiFlag { get; set; }

        /// <summary>
        /// 校准时间
        /// </summary>
        public DateTime CalibratorTime { get; set; }
    }

    /// <summary>
    /// 校准点位记录实体类
    /// </summary>
    class CalPointData
    {
        /// <summary>
        /// Id is not bound by sql_insert_CalPointData. RecordId is set by InputCalibratedRecord.
        /// </summary>
        public int Id { get; set; }
        public int RecordId { get; set; }
        public int PumpId { get; set; }
        /// <summary>
        /// Steps and Amount are stored together as one calibration point for the pump.
        /// </summary>
        public int Steps { get; set; }
        public double Amount { get; set; }
        /// <summary>
        /// UpSpeed and DownSpeed are stored unchanged with each point.
        /// </summary>
        public int UpSpeed { get; set; }
        public int DownSpeed { get; set; }
    }

    /// <summary>
    /// 校准结果点位实体类
    /// </summary>
    class TestResultData
    {
        /// <summary>
        /// Id is not bound by either insert that writes this type.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// For calibration results, RecordId is stamped by InputCalibratedRecord. For cached
        /// results, the caller must set it from InputCacheResultRecord's returned object.
        /// </summary>
        public int RecordId { get; set; }
        /// <summary>
        /// TableIndex and DataIndex are written only to CacheResultDatas.
        /// </summary>
        public int TableIndex { get; set; }
        public int DataIndex { get; set; }
        public int PumpId { get; set; }
        public int TargetSteps { get; set; }
        public double TargetAmount { get; set; }
        public double ActualAmount { get; set; }
        /// <summary>
        /// DValue and Tolerance are stored as given. No code here computes or compares them.
        /// </summary>
        public double DValue { get; set; }
        public double Tolerance { get; set; }
        /// <summary>
        /// The speeds are written only on the cached-result path, not to CalResultDatas.
        /// </summary>
        public int UpSpeed { get; set; }
        public int DownSpeed { get; set; }
        /// <summary>
        /// DataOutOfRange is an int, written only to CacheResultDatas and stored as given.
        /// </summary>
        public int DataOutOfRange { get; set; }
    }
}
