/*
 * Keeps every queued driver job in one in-memory list and guards all access with a lock. Each Add
 * method sets the job's priority, its background flag and its display name, then hands the job to
 * AddJob. AddJob gives the job a new id and sequence and marks it Waiting. The executing side
 * calls GetNextJobs to pick Waiting jobs by priority and then sequence, and calls GetExeingJob to
 * find the running job of a dispenser. Jobs leave the list through RemoveJob, ClearJobs or
 * ClearObsoleteJob. The display side reads DriverJobSet and the counts, which return copies or
 * numbers taken under the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;

namespace SollaTra.ColorExpert.Driver.JobManage
{
    /// <summary>
    /// 驱动层任务队列
    /// </summary>
    class JobList
    {
        /// <summary>
        /// This lock is static, so every JobList instance shares it. Every read and write of
        /// driverjobset takes it, because List&lt;T&gt; does not support concurrent modification
        /// and enumeration.
        /// </summary>
        private static object lockobj = new object();

        /// <summary>
        /// Holds the last id handed out. It starts at 0, so the first job gets id 1. Ids are never
        /// reused after a job is removed.
        /// </summary>
        private int jobidindex;
        /// <summary>
        /// The list itself stays in insertion order. Every ordering is applied by a query when the
        /// list is read.
        /// </summary>
        private List<Model.BaseJob> driverjobset;

        /// <summary>
        /// 已入队的前台任务列表（按状态、优先级、序号排序）
        /// </summary>
        public List<Model.BaseJob> DriverJobSet
        {
            // Returns a new list, so callers can enumerate it outside the lock. Background jobs
            // are left out. Jobs sort by the numeric JobState value, highest first, then by
            // JobPriority, highest first, then by Sequence, lowest first. For example, two jobs
            // with the same state and priority and sequences 3 and 5 come out as 3 then 5.
            get { lock (lockobj) { return driverjobset.Where(s => !s.IsBackground).OrderByDescending(s => s.JobState).ThenByDescending(s => s.JobPriority).ThenBy(s => s.Sequence).ToList(); } }
        }

        /// <summary>
        /// 任务数量（加锁）
        /// </summary>
        public int JobCount
        {
            // Counts all jobs, including background ones, so it can be larger than
            // VisibleJobCount.
            get { lock (lockobj) { return driverjobset.Count; } }
        }

        public int VisibleJobCount
        {
            // Counts the same jobs that DriverJobSet returns, without building the sorted copy.
            get { lock (lockobj) { return driverjobset.Count(s => !s.IsBackground); } }
        }

        public bool NoPerDoJob
        {
            // True when no job is Waiting, and also true when the list is empty.
            get { lock (lockobj) { return !driverjobset.Exists(s => s.JobState == Model.JobState.Waiting); } }
        }

        /// <summary>
        /// 任务列表构造函数
        /// </summary>
        public JobList()
        {
            jobidindex = 0;
            driverjobset = new List<Model.BaseJob>();
        }

        #region 添加任务

        /// <summary>
        /// 添加配液准备任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddDispensePrepareJob(Model.DispensePrepareJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            // Background jobs get an empty name and are hidden from DriverJobSet, but GetNextJobs
            // still returns them.
            job.IsBackground = true;
            job.JobName = "";
            AddJob(job);
        }

        /// <summary>
        /// 添加配液任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddDispenseJob(Model.DispenseJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            job.IsBackground = false;
            // Foreground jobs get a translated name because DriverJobSet shows them.
            job.JobName = CommUtility.TranslateInformation(LanguageKeys.DriverMessageKeys.DispenseJob);
            // Marks the first and last sub-jobs and clears PunchNeeded on every one. With a single
            // sub-job, both flags are set on it. With an empty list, the loop does nothing.
            for (int i = 0; i < job.SubJobs.Count; i++)
            {
                job.SubJobs[i].IsFirstSubJob = (i == 0);
                job.SubJobs[i].IsLastSubJob = (i == job.SubJobs.Count - 1);
                job.SubJobs[i].PunchNeeded = false;
            }
            AddJob(job);
        }

        /// <summary>
        /// 添加类 配液任务 只为发送配液命令
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddMDispenseJob(Model.DispenseJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            // Used only to send a dispense command: all formula details are overwritten with fixed
            // placeholder values.
            job.JobPriority = priority;
            job.IsBackground = true;
            job.JobName = "";
            job.FormulaId = 0;
            job.Product = "";
            job.BasePrint = "";
            job.ColorCard = "";
            job.RGB = "000000";
            job.BarCode = "";
            job.CanType = "1L";
            job.BaseAmount = 1000;
            // Only SubJobs[0] is flagged, so it is both first and last even if more sub-jobs
            // follow. An empty SubJobs throws ArgumentOutOfRangeException, and a null SubJobs
            // throws NullReferenceException, before the job is queued.
            job.SubJobs[0].IsFirstSubJob = true;
            job.SubJobs[0].IsLastSubJob = true;
            job.SubJobs[0].PunchNeeded = false;
            AddJob(job);
        }

        /// <summary>
        /// 添加散件补加任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddPerPutOutJob(Model.BaseJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            job.IsBackground = true;
            job.JobName = "";
            AddJob(job);
        }

        /// <summary>
        /// 添加校准任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddCalibratingJob(Model.BaseJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            job.IsBackground = true;
            job.JobName = "";
            AddJob(job);
        }

        /// <summary>
        /// 添加校验任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddVerifyingJob(Model.BaseJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            job.IsBackground = true;
            job.JobName = "";
            AddJob(job);
        }

        /// <summary>
        /// 添加清洗任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddPurgeJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            // Starts with the generic purge key, so any JobType not listed in the switch keeps
            // that name.
            string jobname = LanguageKeys.DriverMessageKeys.PurgeJob;
            switch (job.JobType)
            {
                case Model.JobType.AllPurge:
                    jobname = LanguageKeys.DriverMessageKeys.PurgeAllJob;
                    break;
                case Model.JobType.SmartPurge:
                    jobname = LanguageKeys.DriverMessageKeys.SmartPrugeJob;
                    break;
                case Model.JobType.PartPurge:
                case Model.JobType.SinglePurge:
                    jobname = LanguageKeys.DriverMessageKeys.PurgeJob;
                    break;

            }
            job.JobPriority = priority;
            job.IsBackground = false;
            job.JobName = CommUtility.TranslateInformation(jobname);
            AddJob(job);
        }

        /// <summary>
        /// 添加回吸任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddBackFlowJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            job.IsBackground = false;
            job.JobName = CommUtility.TranslateInformation(LanguageKeys.DriverMessageKeys.BackflowJob);
            AddJob(job);
        }

        /// <summary>
        /// 添加排气任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddExhaustAirJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            job.IsBackground = false;
            job.JobName = CommUtility.TranslateInformation(LanguageKeys.DriverMessageKeys.ExhaustAirJob);
            AddJob(job);
        }

        /// <summary>
        /// 添加内壁排气任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddInnerExhaustAirJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            job.IsBackground = false;
            // Uses the same name key as AddExhaustAirJob, so the two jobs show the same name in
            // the list.
            job.JobName = CommUtility.TranslateInformation(LanguageKeys.DriverMessageKeys.ExhaustAirJob);
            AddJob(job);
        }

        /// <summary>
        /// 起动油漆搅拌器任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddStartAgitateJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Tertiary)
        {
            // The agitator and blower jobs default to Tertiary priority instead of Primary, which
            // changes where they fall in GetNextJobs.
            job.JobPriority = priority;
            job.IsBackground = true;
            job.JobName = "";
            AddJob(job);
        }

        /// <summary>
        /// 停止油漆搅拌器任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddStopAgitateJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Tertiary)
        {
            job.JobPriority = priority;
            job.IsBackground = true;
            job.JobName = "";
            AddJob(job);
        }
        /// <summary>
        /// 起动吹风机任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddStartExhaustWindJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Tertiary)
        {
            job.JobPriority = priority;
            job.IsBackground = true;
            job.JobName = "";
            AddJob(job);
        }

        /// <summary>
        /// 停止吹风机任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param> 
        public void AddStopExhaustWindJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Tertiary)
        {
            job.JobPriority = priority;
            job.IsBackground = true;
            job.JobName = "";
            AddJob(job);
        }

        /// <summary>
        /// 添加加基色任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddAddingColorJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Tertiary)
        {
            job.JobPriority = priority;
            job.IsBackground = false;
            job.JobName = CommUtility.TranslateInformation(LanguageKeys.DriverMessageKeys.AddColorJob);
            AddJob(job);
        }

        /// <summary>
        /// 添加清洗喷嘴任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddCleanNozzleJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            job.IsBackground = false;
            job.JobName = CommUtility.TranslateInformation(LanguageKeys.DriverMessageKeys.CleanJob);
            AddJob(job);
        }

        /// <summary>
        /// 添加冲洗任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddRushCleansingJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Tertiary)
        {
            job.JobPriority = priority;
            job.IsBackground = true;
            job.JobName = "";
            AddJob(job);
        }

        /// <summary>
        /// 添加修阀任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddRepairValveJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Quartus)
        {
            // Defaults to the Quartus priority, unlike the other Add methods.
            job.JobPriority = priority;
            job.IsBackground = true;
            job.JobName = "";
            AddJob(job);
        }

        /// <summary>
        /// 添加打开保湿盖任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddOpenHumidorJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            job.IsBackground = false;
            job.JobName = CommUtility.TranslateInformation(LanguageKeys.DriverMessageKeys.OpenHumidorJob);
            AddJob(job);
        }

        /// <summary>
        /// 添加关闭保湿盖任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddCloseHumidorJob(Model.MaintenanceJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            // A background job that still gets a translated name. It is not shown in DriverJobSet,
            // but ClearObsoleteJob writes the name to its log.
            job.IsBackground = true;
            job.JobName = CommUtility.TranslateInformation(LanguageKeys.DriverMessageKeys.CloseHumidorJob);
            AddJob(job);
        }

        #endregion 添加任务

        #region DriverParam
        /// <summary>
        /// 添加单项调试任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddSingleDebugJob(Model.SingleDebugJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            job.IsBackground = true;
            job.JobName = "";
            AddJob(job);
        }
        /// <summary>
        /// 添加读取驱动层参数任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddReadDriverParamJob(Model.DriverParamJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            job.IsBackground = true;
            job.JobName = "";
            AddJob(job);
        }

        /// <summary>
        /// 添加写入驱动层参数任务
        /// </summary>
        /// <param name="job"></param>
        /// <param name="priority"></param>
        public void AddWriteDriverParamJob(Model.DriverParamJob job, Model.JobPriority priority = Model.JobPriority.Primary)
        {
            job.JobPriority = priority;
            job.IsBackground = true;
            job.JobName = "";
            AddJob(job);
        }

        /// <summary>
        /// Returns Waiting jobs, background ones included, ordered by priority (highest first) and
        /// then sequence (lowest first). When multiflag is false, at most one job comes back. If no
        /// job is Waiting, the result is an empty list. Nothing changes state here, so a returned
        /// job is returned again until the caller moves it out of Waiting.
        /// </summary>
        public List<Model.BaseJob> GetNextJobs(bool multiflag)
        {
            lock (lockobj)
            {
                var jobset = driverjobset.Where(s => s.JobState == Model.JobState.Waiting).OrderByDescending(s => s.JobPriority).ThenBy(s => s.Sequence);
                if (!multiflag)
                {
                    return jobset.Take(1).ToList();
                }
                return jobset.ToList();
            }
        }

        /// <summary>
        /// Returns the first job in insertion order that belongs to this dispenser and is not
        /// Waiting, or null if there is none. The dispenser code must match exactly.
        /// </summary>
        public Model.BaseJob GetExeingJob(string dispensercode)
        {
            lock (lockobj)
            {
                return driverjobset.FirstOrDefault(s => s.DispenserCode == dispensercode && s.JobState != Model.JobState.Waiting);
            }
        }

        /// <summary>
        /// Swaps the Sequence values of two Waiting jobs. For example, sequences 4 and 7 become 7
        /// and 4. Because priority sorts first, the swap only changes their relative order when
        /// their priorities are equal. The method returns false if either id is missing or either
        /// job is no longer Waiting. Passing the same id twice returns true and changes nothing.
        /// </summary>
        public bool ReorderJob(int sjobid, int djobid)
        {
            lock (lockobj)
            {
                bool ret = false;
                Model.BaseJob sjob = driverjobset.FirstOrDefault(s => s.JobId == sjobid);
                Model.BaseJob djob = driverjobset.FirstOrDefault(s => s.JobId == djobid);
                if (sjob != null && djob != null &&
                    sjob.JobState == Model.JobState.Waiting &&
                    djob.JobState == Model.JobState.Waiting)
                {
                    int seq = sjob.Sequence;
                    sjob.Sequence = djob.Sequence;
                    djob.Sequence = seq;
                    ret = true;
                }
                return ret;
            }
        }

        /// <summary>
        /// When iswaiting is true, the job is removed only if it is Waiting; when false, only if it
        /// is not. Ids are unique, so at most one job is removed. The result is false when the id
        /// is absent or the job is in the other state.
        /// </summary>
        public bool RemoveJob(int jobid, bool iswaiting)
        {
            lock (lockobj)
            {
                return driverjobset.RemoveAll(s => s.JobId == jobid && ((iswaiting) ?
                        s.JobState == Model.JobState.Waiting : s.JobState != Model.JobState.Waiting)) > 0;
            }
        }

        public bool ClearJobs(Model.JobState jobstate)
        {
            lock (lockobj)
            {
                // Removes every job in the given state across all dispensers, and returns false
                // when none matched.
                return driverjobset.RemoveAll(s => s.JobState == jobstate) > 0;
            }
        }

        public bool ClearJobs(Model.JobState jobstate, string dispensercode)
        {
            lock (lockobj)
            {
                // Removes only the jobs of the given dispenser that are in the given state.
                return driverjobset.RemoveAll(s => s.JobState == jobstate && s.DispenserCode == dispensercode) > 0;
            }
        }

        public bool ClearObsoleteJob(string dispensercode)
        {
            lock (lockobj)
            {
                bool ret = false;
                // Uses the same match as GetExeingJob, so it removes the job that GetExeingJob
                // would have returned. Only one job is removed per call, even if several match.
                var obsoletejob = driverjobset.FirstOrDefault(s => s.JobState != Model.JobState.Waiting && s.DispenserCode == dispensercode);
                if (obsoletejob != null)
                {
                    ret = driverjobset.Remove(obsoletejob);
                    CommUtility.WriteSystemLog("Clear Obsolete Job : [JobId > " + obsoletejob.JobId + " ; JobType > " + obsoletejob.JobType.ToString() + " ; JobName > " + obsoletejob.JobName + " ; JobState > " + obsoletejob.JobState.ToString() + " ; DispenserCode > " + obsoletejob.DispenserCode + "]");
                }
                return ret;
            }
        }

        private void AddJob(Model.BaseJob job)
        {
            lock (lockobj)
            {
                // The pre-increment gives ids 1, 2, 3 and so on. Sequence starts equal to the id,
                // so jobs of equal priority run first in, first out until ReorderJob swaps them.
                // Any JobState the caller set beforehand is overwritten with Waiting. In the
                // default unchecked context, the counter wraps to negative after int.MaxValue.
                job.JobId = ++jobidindex;
                job.Sequence = jobidindex;
                job.JobState = Model.JobState.Waiting;
                driverjobset.Add(job);
            }
        }
        #endregion
    }
}
