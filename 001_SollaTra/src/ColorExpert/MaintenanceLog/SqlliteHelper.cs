/*
 * Opens and maintains one SQLite file, MaintenanceLog.db, inside a folder chosen at run time, and
 * runs parameterized SQL against it. Assigning SqlPath builds the shared connection string and
 * immediately checks the file: a folder that had to be created, or a file with too few tables,
 * gets the full schema. An existing file instead gets in-place upgrades that add any missing
 * tables or columns. If that check throws, the file is backed up, emptied and checked once more.
 * Every Exec method opens its own pooled connection from the shared string, so SqlPath must be set
 * before any of them is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace SollaTra.ColorExpert.MaintenanceLog
{
    internal static class SqlliteHelper
    {
        /// <summary>
        /// Folder that holds the database file; set only by the SqlPath setter, together with
        /// sqlconnstring.
        /// </summary>
        private static string _sqlpath;
        /// <summary>
        /// Connection string shared by every Exec method and the schema check; it stays null until
        /// SqlPath is first assigned.
        /// </summary>
        private static string sqlconnstring;
        /// <summary>
        /// Lock object for CheckDatabase only, so two path changes cannot run the create, upgrade
        /// or backup steps at the same time; the Exec methods do not take it.
        /// </summary>
        private static object syncRoot = new object();
        private static string _dbname = "MaintenanceLog.db";
        /// <summary>
        /// Write-only; assigning it is what prepares the database, so it must happen before the
        /// first query.
        /// </summary>
        public static string SqlPath
        {
            set
            {
                // Assigning the same path again is ignored, so the schema check runs once per
                // distinct path.
                if (_sqlpath != value)
                {
                    _sqlpath = value;
                    // The folder and file name are joined with a backslash, e.g. folder C:\Data
                    // gives Data Source=C:\Data\MaintenanceLog.db; FailIfMissing=false lets Open
                    // create the file when it is absent.
                    sqlconnstring = "Data Source=" + _sqlpath + "\\" + _dbname + ";Pooling=true;FailIfMissing=false";
                    CheckDatabase();
                }
            }
        }

        /// <summary>
        /// Runs one non-query statement on a fresh connection and returns the affected-row count
        /// that ExecuteNonQuery reports; exceptions reach the caller.
        /// </summary>
        public static int ExecSql(string sql, params SQLiteParameter[] args)
        {
            int rows = 0;
            using (SQLiteConnection conn = new SQLiteConnection(sqlconnstring))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(conn);
                cmd.CommandText = sql;
                cmd.Parameters.AddRange(args);
                rows = cmd.ExecuteNonQuery();
                conn.Close();
            }
            return rows;
        }

        /// <summary>
        /// Runs every entry as one transaction, with each key holding the parameters for the SQL in
        /// its value. Keys are arrays compared by reference, so several entries may share the same
        /// SQL text. Returns the number of entries after a commit, or 0 after a rollback; the
        /// exception itself is not passed on.
        /// </summary>
        public static int ExecSqlByTran(Dictionary<SQLiteParameter[], string> argsdict)
        {
            int result = 0;
            using (SQLiteConnection conn = new SQLiteConnection(sqlconnstring))
            {
                conn.Open();
                SQLiteTransaction tran = conn.BeginTransaction();
                SQLiteCommand cmd = new SQLiteCommand(conn);
                try
                {
                    foreach (KeyValuePair<SQLiteParameter[], string> item in argsdict)
                    {
                        cmd.CommandText = item.Value;
                        // Parameters from the previous statement must be removed, because the same
                        // command object is reused for every entry.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddRange(item.Key);
                        cmd.ExecuteNonQuery();
                    }
                    tran.Commit();
                    result = argsdict.Count;
                }
                catch
                {
                    tran.Rollback();
                }
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// Fills a new DataSet with every result set the SQL yields, one DataTable each, via a data
        /// adapter on a fresh connection.
        /// </summary>
        public static DataSet ExecDataSet(string sql, params SQLiteParameter[] args)
        {
            DataSet dataSet = new DataSet();
            using (SQLiteConnection conn = new SQLiteConnection(sqlconnstring))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(conn);
                cmd.CommandText = sql;
                cmd.Parameters.AddRange(args);
                new SQLiteDataAdapter(cmd).Fill(dataSet);
                conn.Close();
            }
            return dataSet;
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query yields no rows.
        /// </summary>
        public static object ExecScalar(string sql, params SQLiteParameter[] args)
        {
            object result = null;
            using (SQLiteConnection conn = new SQLiteConnection(sqlconnstring))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(conn);
                cmd.CommandText = sql;
                cmd.Parameters.AddRange(args);
                result = cmd.ExecuteScalar();
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// Opens the file, then either upgrades the existing schema or creates it. At most two
        /// attempts are made: after the first exception the file is backed up and emptied and the
        /// loop runs again, and a second exception ends the loop without rethrowing.
        /// </summary>
        private static void CheckDatabase()
        {
            lock (syncRoot)
            {
                // Recorded before the folder is created, so a brand-new folder skips the table
                // count and goes straight to CreateDatabase.
                bool folderexists = Directory.Exists(_sqlpath);
                if (!folderexists)
                {
                    Directory.CreateDirectory(_sqlpath);
                }
                bool retried = false;
                while (true)
                {
                    try
                    {
                        using (SQLiteConnection conn = new SQLiteConnection(sqlconnstring))
                        {
                            conn.Open();
                            // The overload below returns false for a file with fewer than three
                            // tables, and it has already dropped those tables, so CreateDatabase
                            // starts from an empty file.
                            if (folderexists && CheckDatabase(conn))
                            {
                                CheckUpdateTables(conn);
                            }
                            else
                            {
                                // CreateDatabase catches its own errors, so a failed create does
                                // not trigger the backup-and-retry path.
                                CreateDatabase(conn);
                            }
                            conn.Close();
                        }
                        break;
                    }
                    catch
                    {
                        if (retried)
                        {
                            break;
                        }
                        // Runs only on the first failure; retried makes the next failure end the
                        // loop.
                        BackupAndRemoveDb();
                        retried = true;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the current file to a backup named by the local time in yyyyMMddHHmmss form, 14
        /// digits plus .db, in the same folder, then truncates the original to zero bytes. The
        /// retry then sees no tables and rebuilds the schema. Any error, such as a backup of that
        /// name already existing within the same second, is swallowed, and the retry runs against
        /// the file as it is.
        /// </summary>
        private static void BackupAndRemoveDb()
        {
            try
            {
                string pTargetFileName = _sqlpath + "\\" + _dbname;
                string destFileName = _sqlpath + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".db";
                // Closes pooled connections so the pool does not keep the file open while it is
                // copied and overwritten.
                SQLiteConnection.ClearAllPools();
                File.Copy(pTargetFileName, destFileName);
                // File.Create replaces the file with an empty one, and Dispose releases the handle
                // so SQLite can reopen it.
                File.Create(pTargetFileName).Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Counts user tables; sqlite_sequence is left out because any AUTOINCREMENT table creates
        /// it. Three or more counts as an existing schema. With one or two tables, each is dropped
        /// and false is returned; an empty file returns false and drops nothing. Example: a file
        /// holding only Dispenser and AddingColor loses both and is rebuilt.
        /// </summary>
        private static bool CheckDatabase(SQLiteConnection conn)
        {
            bool result = false;
            SQLiteCommand cmd = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name<>'sqlite_sequence'", conn);
            int tablecount = Convert.ToInt32(cmd.ExecuteScalar());
            result = (tablecount >= 3);
            if (!result && tablecount > 0)
            {
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name<>'sqlite_sequence'";
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    // Table names come from sqlite_master and are joined unquoted into the DROP
                    // statement.
                    cmd.CommandText = "DROP TABLE " + row[0];
                    cmd.ExecuteNonQuery();
                }
            }
            return result;
        }

        /// <summary>
        /// Creates all twelve tables in one transaction and seeds PushTimeStap with one row each
        /// for AddingColor, PumpPurge and BackFlow. Each row has MaxId 0 and the date 0001-01-01.
        /// On any error the transaction is rolled back and the error is not passed on, which can
        /// leave a file with no tables.
        /// </summary>
        private static void CreateDatabase(SQLiteConnection conn)
        {
            SQLiteCommand cmd = new SQLiteCommand(conn);
            SQLiteTransaction tran = conn.BeginTransaction();
            try
            {
                cmd.CommandText = "CREATE TABLE [Dispenser] ([DispenserCode] VARCHAR(32) NOT NULL PRIMARY KEY);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE [AddingColor] ([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[DispenserCode] VARCHAR(32) NOT NULL,[CanisterId] INTEGER NOT NULL,[ColorantsCode] VARCHAR(32) NOT NULL,[AddingAmount] NUMBER(18, 6) NOT NULL,[LotCode] VARCHAR(64),[InputDate] DATETIME NOT NULL,[Remarks] VARCHAR(128));";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE [PumpPurge] ([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[DispenserCode] VARCHAR(32) NOT NULL,[CanisterId] INTEGER NOT NULL,[ColorantsCode] VARCHAR(32) NOT NULL,[PumpId] INTEGER NOT NULL,[PurgeAmount] NUMBER(18, 6),[InputDate] DATETIME NOT NULL,[Remarks] VARCHAR(128));";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE [BackFlow] ([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[DispenserCode] VARCHAR(32) NOT NULL,[CanisterId] INTEGER NOT NULL,[BFTimes] INTEGER NOT NULL,[InputDate] DATETIME NOT NULL,[Remarks] VARCHAR(128));";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE [StepMotorTimes] ([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[DispenserCode] VARCHAR(32) NOT NULL,[StepMotorId] INTEGER NOT NULL,[RunTimes] INTEGER NOT NULL);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE [CalibratedRecords] ([RecordId] INTEGER NOT NULL PRIMARY KEY,[DispenserCode] VARCHAR(32) NOT NULL,[CanisterId] INTEGER NOT NULL,[PosId] INTEGER NOT NULL,[TypeFlag] INTEGER NOT NULL,[CalibratorTime] DATETIME NOT NULL);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE [CalPointDatas] ([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[RecordId] INTEGER NOT NULL,[PumpId] INTEGER NOT NULL,[Steps] INTEGER NOT NULL,[Amount] NUMBER(18, 3) NOT NULL,[UpSpeed] INTEGER NOT NULL,[DownSpeed] INTEGER NOT NULL);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE [CalResultDatas] ([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[RecordId] INTEGER NOT NULL,[PumpId] INTEGER NOT NULL,[TargetSteps] INTEGER NOT NULL,[TargetAmount] NUMBER(18, 3) NOT NULL,[ActualAmount] NUMBER(18, 3) NOT NULL,[DValue] NUMBER(18, 3) NOT NULL,[Tolerance] NUMBER(18, 3) NOT NULL);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE [CacheResultRecords] ([RecordId] INTEGER NOT NULL PRIMARY KEY,[DispenserCode] VARCHAR(32) NOT NULL,[CalScheme] VARCHAR(32) NOT NULL,[CanisterId] VARCHAR(32) NOT NULL,[PosId] INTEGER NOT NULL,[TypeFlag] INTEGER NOT NULL,[AutoFlag] INTEGER NOT NULL,[OrderFlag] INTEGER NOT NULL,[MultiFlag] INTEGER NOT NULL,[CalibratorTime] DATETIME NOT NULL);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE [CacheResultDatas] ([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[RecordId] INTEGER NOT NULL,[TableIndex] INTEGER NOT NULL,[DataIndex] INTEGER NOT NULL,[PumpId] INTEGER NOT NULL,[TargetSteps] INTEGER NOT NULL,[TargetAmount] NUMBER(18, 3) NOT NULL,[ActualAmount] NUMBER(18, 3) NOT NULL,[DValue] NUMBER(18, 3) NOT NULL,[Tolerance] NUMBER(18, 3) NOT NULL,[UpSpeed] INTEGER NOT NULL,[DownSpeed] INTEGER NOT NULL,[DataOutOfRange] INTEGER NOT NULL);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE TABLE [CacheDriverJob] ([JobId] INTEGER NOT NULL PRIMARY KEY,[JobObject] BLOB);";
                cmd.ExecuteNonQuery();
                // Holds one row per table name with a MaxId and a PushDate; the three seed rows
                // below start every tracked table at zero.
                cmd.CommandText = "CREATE TABLE [PushTimeStap] ([TableName] VARCHAR(32) NOT NULL PRIMARY KEY,[MaxId] INTEGER NOT NULL,[PushDate] DATETIME NOT NULL);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO [PushTimeStap] VALUES ('AddingColor',0,'0001-01-01 00:00:00');";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO [PushTimeStap] VALUES ('PumpPurge',0,'0001-01-01 00:00:00');";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO [PushTimeStap] VALUES ('BackFlow',0,'0001-01-01 00:00:00');";
                cmd.ExecuteNonQuery();
                tran.Commit();
            }
            catch
            {
                tran.Rollback();
            }
        }

        /// <summary>
        /// Upgrades an existing file one step at a time. Each step checks sqlite_master for a table
        /// or column and adds it only when missing, so running it again changes nothing. Every step
        /// has its own empty catch, so a failing step does not stop the later ones, and none of
        /// them raises an error to CheckDatabase.
        /// </summary>
        private static void CheckUpdateTables(SQLiteConnection conn)
        {
            SQLiteCommand cmd = new SQLiteCommand(conn);
            try
            {
                // Dispenser was added later; when it is missing, it is created and filled from the
                // dispenser codes already logged.
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='Dispenser'";
                if (Convert.ToInt32(cmd.ExecuteScalar()) <= 0)
                {
                    cmd.CommandText = "CREATE TABLE [Dispenser] ([DispenserCode] VARCHAR(32) NOT NULL PRIMARY KEY);";
                    cmd.ExecuteNonQuery();
                    // Codes from both tables are gathered, then made unique. Example: AddingColor
                    // holds A and B, PumpPurge holds B and C; the list is A, B, B, C, and Distinct
                    // leaves A, B, C.
                    List<string> list = new List<string>();
                    cmd.CommandText = "SELECT DISTINCT DispenserCode FROM [AddingColor]";
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                list.Add(reader.GetString(0));
                            }
                        }
                    }
                    cmd.CommandText = "SELECT DISTINCT DispenserCode FROM [PumpPurge]";
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                list.Add(reader.GetString(0));
                            }
                        }
                    }
                    // Duplicates must go before inserting, because DispenserCode is the primary
                    // key and a repeat would fail and roll back the whole batch.
                    list = list.Distinct().ToList();
                    if (list.Count > 0)
                    {
                        SQLiteTransaction tran = conn.BeginTransaction();
                        try
                        {
                            foreach (string item in list)
                            {
                                cmd.CommandText = "INSERT INTO [Dispenser] (DispenserCode) VALUES (@DispenserCode)";
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@DispenserCode", item);
                                cmd.ExecuteNonQuery();
                            }
                            tran.Commit();
                        }
                        catch
                        {
                            tran.Rollback();
                        }
                        // Clears the parameter so later steps that reuse this command send none.
                        cmd.Parameters.Clear();
                    }
                }
            }
            catch
            {
            }
            try
            {
                // Looks for the text [LotCode] in the stored CREATE statement; SQLite's LIKE
                // treats brackets as plain characters, so only a schema that already declares that
                // bracketed column matches.
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='AddingColor' AND sql like '%[LotCode]%'";
                if (Convert.ToInt32(cmd.ExecuteScalar()) <= 0)
                {
                    // ADD COLUMN leaves existing rows with NULL in LotCode, which the column
                    // allows.
                    cmd.CommandText = "ALTER TABLE [AddingColor] ADD COLUMN [LotCode] VARCHAR(64);";
                    cmd.ExecuteNonQuery();
                }
            }
            catch
            {
            }
            try
            {
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='BackFlow'";
                if (Convert.ToInt32(cmd.ExecuteScalar()) <= 0)
                {
                    // Same definition as in CreateDatabase, and also adds the BackFlow seed row to
                    // PushTimeStap so it matches a freshly created file.
                    cmd.CommandText = "CREATE TABLE [BackFlow] ([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[DispenserCode] VARCHAR(32) NOT NULL,[CanisterId] INTEGER NOT NULL,[BFTimes] INTEGER NOT NULL,[InputDate] DATETIME NOT NULL,[Remarks] VARCHAR(128));";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "INSERT INTO [PushTimeStap] VALUES ('BackFlow',0,'0001-01-01 00:00:00');";
                    cmd.ExecuteNonQuery();
                }
            }
            catch
            {
            }
            try
            {
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='StepMotorTimes'";
                if (Convert.ToInt32(cmd.ExecuteScalar()) <= 0)
                {
                    cmd.CommandText = "CREATE TABLE [StepMotorTimes] ([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[DispenserCode] VARCHAR(32) NOT NULL,[StepMotorId] INTEGER NOT NULL,[RunTimes] INTEGER NOT NULL);";
                    cmd.ExecuteNonQuery();
                }
            }
            catch
            {
            }
            try
            {
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='CalibratedRecords'";
                if (Convert.ToInt32(cmd.ExecuteScalar()) <= 0)
                {
                    // The three calibration tables are created together in one transaction, so
                    // either all appear or, after a rollback, none do, and the next run tries
                    // again.
                    SQLiteTransaction tran = conn.BeginTransaction();
                    try
                    {
                        cmd.CommandText = "CREATE TABLE [CalibratedRecords] ([RecordId] INTEGER NOT NULL PRIMARY KEY,[DispenserCode] VARCHAR(32) NOT NULL,[CanisterId] INTEGER NOT NULL,[PosId] INTEGER NOT NULL,[TypeFlag] INTEGER NOT NULL,[CalibratorTime] DATETIME NOT NULL);";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "CREATE TABLE [CalPointDatas] ([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[RecordId] INTEGER NOT NULL,[PumpId] INTEGER NOT NULL,[Steps] INTEGER NOT NULL,[Amount] NUMBER(18, 3) NOT NULL,[UpSpeed] INTEGER NOT NULL,[DownSpeed] INTEGER NOT NULL);";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "CREATE TABLE [CalResultDatas] ([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[RecordId] INTEGER NOT NULL,[PumpId] INTEGER NOT NULL,[TargetSteps] INTEGER NOT NULL,[TargetAmount] NUMBER(18, 3) NOT NULL,[ActualAmount] NUMBER(18, 3) NOT NULL,[DValue] NUMBER(18, 3) NOT NULL,[Tolerance] NUMBER(18, 3) NOT NULL);";
                        cmd.ExecuteNonQuery();
                        tran.Commit();
                    }
                    catch
                    {
                        tran.Rollback();
                    }
                }
            }
            catch
            {
            }
            try
            {
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='CacheResultRecords'";
                if (Convert.ToInt32(cmd.ExecuteScalar()) <= 0)
                {
                    // Both cache-result tables are added together under one transaction, the same
                    // way as the calibration tables above.
                    SQLiteTransaction tran = conn.BeginTransaction();
                    try
                    {
                        cmd.CommandText = "CREATE TABLE [CacheResultRecords] ([RecordId] INTEGER NOT NULL PRIMARY KEY,[DispenserCode] VARCHAR(32) NOT NULL,[CalScheme] VARCHAR(32) NOT NULL,[CanisterId] VARCHAR(32) NOT NULL,[PosId] INTEGER NOT NULL,[TypeFlag] INTEGER NOT NULL,[AutoFlag] INTEGER NOT NULL,[OrderFlag] INTEGER NOT NULL,[MultiFlag] INTEGER NOT NULL,[CalibratorTime] DATETIME NOT NULL);";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "CREATE TABLE [CacheResultDatas] ([Id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[RecordId] INTEGER NOT NULL,[TableIndex] INTEGER NOT NULL,[DataIndex] INTEGER NOT NULL,[PumpId] INTEGER NOT NULL,[TargetSteps] INTEGER NOT NULL,[TargetAmount] NUMBER(18, 3) NOT NULL,[ActualAmount] NUMBER(18, 3) NOT NULL,[DValue] NUMBER(18, 3) NOT NULL,[Tolerance] NUMBER(18, 3) NOT NULL,[UpSpeed] INTEGER NOT NULL,[DownSpeed] INTEGER NOT NULL,[DataOutOfRange] INTEGER NOT NULL);";
                        cmd.ExecuteNonQuery();
                        tran.Commit();
                    }
                    catch
                    {
                        tran.Rollback();
                    }
                }
            }
            catch
            {
            }
            try
            {
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='CacheDriverJob'";
                if (Convert.ToInt32(cmd.ExecuteScalar()) <= 0)
                {
                    // CacheDriverJob keeps one BLOB per JobId; JobObject may be null.
                    cmd.CommandText = "CREATE TABLE [CacheDriverJob] ([JobId] INTEGER NOT NULL PRIMARY KEY,[JobObject] BLOB);";
                    cmd.ExecuteNonQuery();
                }
            }
            catch
            {
            }
        }
    }
}
