using SollaTra.Common.Utility;
using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.DispenserManage;
using SollaTra.ColorExpert.Driver.JobAnalysis;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;
using SollaTra.ColorExpert.MaintenanceLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SollaTra.ColorExpert.Driver.JobManage
{
    /// <summary>
    /// Work list Do mixed local distribution class
    /// </summary>
    internal class JobDispatch
    {
        #region 变量
        /// <summary>
        /// Static, so this one lock is shared by every JobDispatch instance. It guards
        /// cachetaskqueue in CheckQueue, WriteQueue and ReadQueue, because producers (job adds,
        /// deletes, JobBegin) and the cache-writing thread touch the queue from different threads.
        /// </summary>
        private static object lockobj = new object();

        /// <summary>
        /// Dispensor control object.
        /// </summary>
        private DispenserList driverlist;

        /// <summary>
        /// Dispensor control object.
        /// </summary>
        private JobList driverjoblist;

        /// <summary>
        /// Begin a thread for deal the jobs.
        /// </summary>
        private Thread jobthread;

        /// <summary>
        /// Begin a thread for write cache jobs data.
        /// </summary>
        private Thread cachethread;

        /// <summary>
        /// A thread-locking and unlocking object.
        /// </summary>
        private MyAutoResetEvent myautoreset;

        /// <summary>
        /// It is mainly used to log everything.
        /// </summary>
        private LogEntry logentry;
        /// <summary>
        /// Write queue for cache jobs data.
        /// </summary>
        private Queue<CacheTask> cachetaskqueue;

        /// <summary>
        /// Whether the sender is a single dispenser.
        /// </summary>
        private bool singledriver;

        /// <summary>
        /// Each dispenser port initialization is successful status.
        /// </summary>
        private bool driversucce;

        /// <summary>
        /// Used to represent the status of the task thread.
        /// </summary>
        private bool jobthreadstate;

        /// <summary>
        /// Count of the dispensers be initialize
        /// </summary>
        private int drivercount;

        /// <summary>
        /// For store message of dispenser's error.
        /// </summary>
        private List<string> errormsgs;
        #endregion



        #region 属性
        /// <summary>
        /// This property is used to store the dispenser codes that are used by the current station (to support multiple dispenser machines).
        /// </summary>
        public List<string> DispenserSet
        {
            // Builds a new list from the dictionary keys on each read, so a caller that changes
            // the returned list does not change the registered dispensers.
            get { return driverlist.DispenserDict.Keys.ToList(); }
        }

        /// <summary>
        /// Return all work lists.
        /// </summary>
        public List<BaseJob> DriverJobSet
        {
            // Passes JobList's own collection straight through; it is not copied here.
            get { return driverjoblist.DriverJobSet; }
        }

        /// <summary>
        /// Look for hardware all new or have used.
        /// </summary>
        public bool AllDriverIsNew
        {
            // Enumerable.All returns true for an empty sequence, so with no dispensers registered
            // this reports true.
            get { return driverlist.DispenserDict.Values.All(s => s.DriverNewState == true); }
        }
        #endregion

        #region 事件
        /// <summary>
        /// There are four results: the hardware, other-Abort*, other-Please, communication error
        /// </summary>
        public event EventHandler<DriverInitDoneEventArgs> DriverInitDone;

        /// <summary>
        /// There are three results: the close port, other-Please, communication error
        /// </summary>
        public event EventHandler<DriverShutDownDoneEventArgs> DriverShutDownDone;

        /// <summary>
        /// Task complete event, failure or success.
        /// </summary>
        public event EventHandler<DriverJobDoneEventArgs> DriverJobDone;

        /// <summary>
        /// The work list has changed.
        /// </summary>
        public event EventHandler<DriverJobSetChangedEventArgs> DriverJobSetChanged;

        /// <summary>
        /// The canister information has changed.
        /// </summary>
        public event EventHandler<CanisterSetChangedEventArgs> CanisterSetChanged;

        /// <summary>
        /// Processor dispense progress.
        /// </summary>
        public event EventHandler<DispenseProgressEventArgs> DispenseProgress;

        /// <summary>
        /// Driver exceptions to ask questions
        /// </summary>
        public event EventHandler<DriverInformationEventArgs> DriverInformation;

        /// <summary>
        /// Report distribution error code
        /// </summary>
        public event EventHandler<UploadDriverErrorEventArgs> UploadDriverError;

        /// <summary>
        /// Upload Dispenser parameter
        /// </summary>
        public event EventHandler<UploadDriverParamsEventArgs> UploadDriverParams;
        #endregion

        /// <summary>
        /// Given to every controller created by NewDispensers through SetLimitedKey, so it must be
        /// set (by a constructor) before InitDispensers runs. Controllers created earlier keep the
        /// key they were given.
        /// </summary>
        private string limitedkey = "";
        #region 启动和初始化
        /// <summary>
        /// Construct function.
        /// </summary>
        /// <param name="limitedkey">A string for verify authorize key of ColorExpert.</param>
        public JobDispatch(string limitedkey)
        {
            // Every exception in this block is caught and discarded, so the constructor always
            // returns. Because limitedkey is assigned last, a throw from InitPrams or InitLanguage
            // leaves it at its empty default.
            try
            {
                // Creates the wait event, the dispenser list and the job list. Every other member
                // depends on these three objects, so this runs first in all three constructors.
                this.InitPrams();

                // Both arguments are null here, so language setup gets no user data path and no
                // language name from this constructor.
                CommUtility.InitLanguage(null, null);

                this.limitedkey = limitedkey;
            }
            catch
            { }
        }

        /// <summary>
        /// Construct function.
        /// </summary>
        /// <param name="userdatapath">The path of driver's logs.</param>
        public JobDispatch(string userdatapath, string limitedkey)
        {
            try
            {
                this.InitPrams();

                // AppUserDataPath is set before InitLanguage, which is given the same path, and
                // before any LogEntry is created; log and database files are placed under it.
                Configuration.AppUserDataPath = userdatapath;//log file and db file

                // The language name comes from the shared DispensersConfig singleton, not from a
                // parameter.
                CommUtility.InitLanguage(userdatapath, DispensersConfig.Instance.Language);

                this.limitedkey = limitedkey;
            }
            catch
            { }
        }

        /// <summary>
        /// Construct function.
        /// </summary>
        /// <param name="userdatapath">The path of driver's logs.</param>
        /// <param name="languagename">Name of the language.</param>
        public JobDispatch(string userdatapath, string languagename, string limitedkey)
        {
            try
            {
                this.InitPrams();

                // Same as the two-argument constructor, except that the language name is supplied
                // by the caller instead of read from DispensersConfig.
                Configuration.AppUserDataPath = userdatapath;//log file and db file

                CommUtility.InitLanguage(userdatapath, languagename);

                this.limitedkey = limitedkey;
            }
            catch
            { }
        }

        /// <summary>
        /// Initialization of all dosers device.
        /// </summary>
        /// <param name="isopenport">Whether to force the port to be turned off first .</param>
        public void InitDispensers(bool isopenport)
        {
            // Runs on the caller's thread, before the asynchronous part. NewDispensers closes and
            // drops existing controllers (keeping configured ones in service-temp mode), creates a
            // controller for each configured code not yet present and returns only those new ones,
            // so only they are initialized below.
            var drivers = this.NewDispensers();//Initialization processor

            Action action = () =>
            {
                try
                {
                    // When NewDispensers created nothing, no controller will report back, so one
                    // success event is raised here with the first registered code. If the
                    // dictionary is empty, FirstOrDefault gives a null code.
                    if (drivers.Count <= 0)// If all dosers are initialized, they are used as initialization events.
                    {
                        DriverInitDone?.Invoke(this, new DriverInitDoneEventArgs(this.driverlist.DispenserDict.Keys.FirstOrDefault(), true, "", ""));
                        return;
                    }

                    // singledriver false makes driver_DriverInitDone gather results from all
                    // dispensers into one event when MultiDispense is on, instead of forwarding
                    // each result.
                    this.singledriver = false;
                    this.driversucce = false;
                    // The count starts at the number of controllers that were kept, because those
                    // will not report again. Example: 3 configured, 1 kept, 2 new gives a start of
                    // 1; the two callbacks bring it to 3, which equals DispenserDict.Count and
                    // releases the combined event.
                    this.drivercount = this.driverlist.DispenserDict.Count - drivers.Count;
                    this.errormsgs = new List<string>();

                    foreach (var driver in drivers)// Initialize the doses device.
                    {
                        // Each InitDispenser reports through the controller's DriverInitDone
                        // event, handled by driver_DriverInitDone. That handler also starts the
                        // job and cache threads once any dispenser succeeds.
                        driver.InitDispenser(isopenport);
                    }
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            // FromAsync with the delegate's BeginInvoke/EndInvoke runs the action on a thread-pool
            // thread. The Task is not kept, so the call returns at once; callers learn the outcome
            // only through events.
            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Connect the dispensers devices.
        /// </summary>
        public void ConnectDispensers()
        {
            Action action = () =>
            {
                try
                {
                    // Every controller is reconnected and each one reports, so the aggregation
                    // counter starts at zero, unlike InitDispensers.
                    this.singledriver = false;
                    this.driversucce = false;
                    this.drivercount = 0;
                    this.errormsgs = new List<string>();

                    foreach (var driver in this.driverlist.DispenserDict.Values)// Initialize the doses device.
                    {
                        // true is passed for every controller. ConnectDispenser(string, bool)
                        // passes its caller's isinitdriver in this position instead.
                        driver.ConnectDispenser(true);
                    }
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Close the dosers device.
        /// </summary>
        public void ShutDownDispensers()
        {
            Action action = () =>
            {
                try
                {
                    // Starts optimistic: driver_DriverShutDownDone sets it false on any failed
                    // shutdown. Only while it stays true does that handler clear jobthreadstate,
                    // which stops both background loops.
                    this.driversucce = true;
                    // Controllers that are not initialized will not be shut down and will not
                    // report, so they are counted in advance. Example: 3 controllers, 1
                    // uninitialized gives a start of 1; two shutdown callbacks bring it to 3,
                    // equal to the total.
                    this.drivercount = this.driverlist.DispenserDict.Values.Count(s => s.DriverInitState == false);
                    // Nothing needs shutting down when the job thread never started or no
                    // controller is initialized. Clearing jobthreadstate here ends JobManageThread
                    // and ThreadAction at their next loop check, and success is reported
                    // immediately.
                    if (this.jobthreadstate == false || this.drivercount == this.driverlist.DispenserDict.Count)
                    {
                        this.jobthreadstate = false;
                        DriverShutDownDone?.Invoke(this, new DriverShutDownDoneEventArgs("", true));
                        return;
                    }
                    else
                    {
                        // Any job still in the list, waiting or running, blocks the shutdown. It
                        // is refused with DispenserBusy and no controller is touched.
                        if (this.driverjoblist.JobCount > 0)
                        {
                            var errortext = CommUtility.TranslateInformation(DriverExceptionKeys.DispenserBusy);

                            DriverShutDownDone?.Invoke(this, new DriverShutDownDoneEventArgs("", false, DriverExceptionKeys.DispenserBusy, errortext));
                            return;
                        }

                        foreach (var driver in this.driverlist.DispenserDict.Values)// Initialize the doses device.
                        {
                            // Only initialized controllers are shut down, which matches the
                            // pre-count taken above.
                            if (driver.DriverInitState)
                                driver.ShutDownDispenser();
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Close serial port of all dispensers.
        /// </summary>
        public void CloseDispenserPorts()
        {
            // Synchronous and silent: ports of initialized controllers are closed without raising
            // events or touching the aggregation counters.
            foreach (var driver in this.driverlist.DispenserDict.Values)// Initialize the doses device.
            {
                if (driver.DriverInitState)
                    driver.ClosePort();
            }
        }

        /// <summary>
        /// Connected or disconnected usb.
        /// </summary>
        public string PlugUSB(string portname, bool flag)
        {
            var dispensercode = "";
            // Only serial-port controllers are matched, by comparing their configured PortCode
            // with the reported port name. If none matches, nothing happens and an empty string is
            // returned.
            var driver = this.driverlist.DispenserDict.Values.FirstOrDefault(s => s.DriverConfig.Protocol == PortType.SerialPort.ToString() && s.DriverConfig.PortCode == portname);
            if (driver != null)
            {
                // The value returned is the port name itself, not the dictionary key of the
                // matched controller.
                dispensercode = portname;
                Action action = () =>
                {
                    try
                    {
                        if (flag)
                        {
                            // A reconnect triggered by a plug event reports on its own, so
                            // singledriver makes driver_DriverInitDone forward that result
                            // directly instead of waiting for other dispensers.
                            this.singledriver = true;
                            this.driversucce = false;
                            this.drivercount = 0;
                            this.errormsgs = new List<string>();

                            // If the controller was in the middle of a job, that job is reported
                            // as failed with UsbConnected through driver_DriverJobDone. That
                            // raises the error prompt and removes the job. This thread then blocks
                            // until RelieveThread delivers the user's answer.
                            if (driver.DriverTask != TaskType.NoTask && driver.CurrentDriverJob != null)
                            {
                                var errortext = CommUtility.TranslateInformation(DriverMessageKeys.UsbConnected);
                                this.driver_DriverJobDone(this, new DriverJobDoneEventArgs(false, true, driver.CurrentDriverJob, DriverMessageKeys.UsbConnected, errortext));

                                myautoreset.WaitOne();
                                // A negative answer abandons the reconnect; zero or positive goes
                                // on to ConnectDispenser.
                                if (myautoreset.ReturnResult < 0) return;
                            }

                            driver.ConnectDispenser(true);
                        }
                        else
                        {
                            // An unplug only closes the port; no event is raised from here.
                            driver.ClosePort();
                        }
                    }
                    catch (Exception ex)
                    {
                        CommUtility.WriteErrorLog(ex);
                    }
                };

                Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
            }

            return dispensercode;
        }

        /// <summary>
        /// Open assignment given the serial port.
        /// </summary>
        /// <param name="dispensercode">Specifies the doses device number.</param>
        /// <param name="isinitdriver">Whether to initialize the equipment.</param>
        public void ConnectDispenser(string dispensercode, bool isinitdriver = true)
        {
            Action action = () =>
            {
                try
                {
                    // Reconnecting a single dispenser is reported by itself, so the aggregation
                    // state is reset with singledriver set to true.
                    this.singledriver = true;
                    this.driversucce = false;
                    this.drivercount = 0;
                    this.errormsgs = new List<string>();

                    // An unknown code cannot reach any controller, so the failure event is raised
                    // here with DispenserInitError; otherwise the result comes from the
                    // controller's own event.
                    if (this.driverlist.DispenserDict.ContainsKey(dispensercode))
                    {
                        this.driverlist.DispenserDict[dispensercode].ConnectDispenser(isinitdriver);
                    }
                    else
                    {
                        var errortext = CommUtility.TranslateInformation(DriverExceptionKeys.DispenserInitError);
                        DriverInitDone?.Invoke(this, new DriverInitDoneEventArgs(dispensercode, false, DriverExceptionKeys.DispenserInitError, errortext));
                    }
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Close serial port of a specified dispenser.
        /// </summary>
        /// <param name="dispensercode">Specifies the doses device number.</param>
        public void CloseDispenserPort(string dispensercode)
        {
            // Synchronous. Unknown codes and controllers that are not initialized are ignored
            // without any event.
            if (this.driverlist.DispenserDict.ContainsKey(dispensercode))
            {
                if (this.driverlist.DispenserDict[dispensercode].DriverInitState)
                    this.driverlist.DispenserDict[dispensercode].ClosePort();
            }
        }

        /// <summary>
        /// Initialization of a specified doses the equipment.
        /// </summary>
        /// <param name="dispensercode">Specifies the doses device number.</param>
        public void InitDriver(string dispensercode)
        {
            Action action = () =>
            {
                try
                {
                    // Resets the aggregation state for a single-dispenser report, as
                    // ConnectDispenser does.
                    this.singledriver = true;
                    this.driversucce = false;
                    this.drivercount = 0;
                    this.errormsgs = new List<string>();

                    // Re-initialization needs both a known code and a controller that is already
                    // initialized; anything else is reported at once as DispenserInitError.
                    if (this.driverlist.DispenserDict.ContainsKey(dispensercode) &&
                        this.driverlist.DispenserDict[dispensercode].DriverInitState)
                    {
                        this.driverlist.DispenserDict[dispensercode].InitDriver();
                    }
                    else
                    {
                        var errortext = CommUtility.TranslateInformation(DriverExceptionKeys.DispenserInitError);
                        DriverInitDone?.Invoke(this, new DriverInitDoneEventArgs(dispensercode, false, DriverExceptionKeys.DispenserInitError, errortext));
                    }
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Gets the machine code.
        /// </summary>
        /// <param name="dispensercode">Specifies the doses device number.</param>
        public string GetMachineNumber(string dispensercode)
        {
            // Returns an empty string when the code is unknown, the controller is not initialized,
            // or the read throws. The exception is only logged.
            var machinenumber = "";
            try
            {
                // An empty or null code falls back to DefDispenser from DispensersConfig. The same
                // fallback is used by most single-dispenser calls below.
                var vdispensercode = !string.IsNullOrEmpty(dispensercode) ? dispensercode : DispensersConfig.Instance.DefDispenser;
                if (this.driverlist.DispenserDict.ContainsKey(vdispensercode) && this.driverlist.DispenserDict[vdispensercode].DriverInitState)
                {
                    machinenumber = this.driverlist.DispenserDict[vdispensercode].GetMachineNumber();
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return machinenumber;
        }

        /// <summary>
        /// Close or open the maintenance warning.
        /// </summary>
        public void NotifyMaintenance(string dispensercode)
        {
            Action action = () =>
            {
                try
                {
                    // Unknown codes, after the default fallback, are ignored silently.
                    var vdispensercode = !string.IsNullOrEmpty(dispensercode) ? dispensercode : DispensersConfig.Instance.DefDispenser;
                    if (this.driverlist.DispenserDict.ContainsKey(vdispensercode))
                    {
                        this.driverlist.DispenserDict[vdispensercode].NotifyMaintenance();
                    }
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Start main-thread, details below:
        /// 1:Take work out of the list for task allocation operation.
        /// 2:Distribution operation is to distribute the task to the designated machine and enable the proprietary thread to monitor the hardware.
        /// 3:Exclusive thread detects hardware status and switches status.            
        /// </summary>
        public void CheckReminds()
        {
            Action action = () =>
            {
                try
                {
                    // These three flags record the user's answers to the prompts below. Jobs are
                    // added only after all prompts have been answered.
                    var issmartpurge = false;
                    var issinglepurge = false;
                    var iscachejob = false;
                    var errorMessages1 = string.Empty;
                    var errorMessages2 = string.Empty;
                    var errorMessages3 = string.Empty;

                    // Stays null unless cached jobs exist and the cache feature is on; it is only
                    // read when iscachejob is true.
                    List<DispenseJob> cachejobs = null;

                    // The three messages are filled by the dispenser list: maintenance due, colour
                    // levels low, and smart purge needed. The returned dictionary maps
                    // "AddingColor" and "SmartPurge" to the dispenser codes that need each job;
                    // those keys are read below.
                    var jobstype = this.driverlist.CheckDriverReminds(ref errorMessages1, ref errorMessages2, ref errorMessages3);

                    #region 如果需要保养
                    // Each non-empty message raises a prompt and blocks this pool thread on
                    // myautoreset until RelieveThread is called, so the prompts are shown strictly
                    // one after another. The maintenance answer itself is not used.
                    if (!string.IsNullOrEmpty(errorMessages1))
                    {
                        DriverInformation?.Invoke(this, new DriverInformationEventArgs(true, true, "", NoticeType.Remind, ButtonType.OkButton, DriverMessageKeys.NeedMaintenance, errorMessages1));
                        myautoreset.WaitOne();
                    }
                    #endregion

                    #region 是否调色
                    if (!string.IsNullOrEmpty(errorMessages2))
                    {
                        DriverInformation?.Invoke(this, new DriverInformationEventArgs(true, true, "", NoticeType.Remind, ButtonType.OkButton, DriverValidKeys.CurrentLevlEnough, errorMessages2));

                        myautoreset.WaitOne();
                        // Only a result of exactly 1 counts as acceptance; every other value
                        // declines.
                        issinglepurge = myautoreset.ReturnResult == 1;
                    }
                    #endregion

                    #region 是否智慧清洗
                    if (!string.IsNullOrEmpty(errorMessages3))
                    {
                        // The second event argument is false only when ForcedPugure is 1. The
                        // other three prompts here always pass true.
                        DriverInformation?.Invoke(this, new DriverInformationEventArgs(true, DispensersConfig.Instance.ForcedPugure != 1, "", NoticeType.Remind, ButtonType.OkButton, DriverMessageKeys.NeedSmartPurge, errorMessages3));

                        myautoreset.WaitOne();
                        issmartpurge = myautoreset.ReturnResult == 1;
                    }
                    #endregion

                    #region 是否继续缓冲中的任务
                    if (DispensersConfig.Instance.CacheDispenseJob == 1)
                    {
                        // The count is read from the cache table through LogEntry. A read error
                        // gives 0, which skips the prompt.
                        var cachejobcount = this.LoadCacheJobCount();
                        if (cachejobcount > 0)
                        {
                            var errortext = string.Format(CommUtility.TranslateInformation(DriverMessageKeys.CheckHasCacheJob), cachejobcount);
                            DriverInformation?.Invoke(this, new DriverInformationEventArgs(true, true, "", NoticeType.Remind, ButtonType.OkButton, DriverMessageKeys.CheckHasCacheJob, errortext));

                            myautoreset.WaitOne();
                            iscachejob = myautoreset.ReturnResult == 1;
                            // The argument is true when the user declined, so the table is then
                            // cleared without loading anything. In both cases LoadAndClearCacheJob
                            // queues a clear task.
                            cachejobs = this.LoadAndClearCacheJob(!iscachejob);
                        }
                    }
                    #endregion

                    #region 添加维护任务
                    if (issinglepurge)
                    {
                        // For each listed dispenser an AddingColor job is created with no canister
                        // ids, so AddAddingColorJob asks the controller for the canisters needing
                        // colour (isall false) and may split them into one job per canister.
                        foreach (var dispensercode in jobstype["AddingColor"])
                        {
                            var job = new MaintenanceJob() { DispenserCode = dispensercode, JobType = JobType.AddingColor };
                            this.AddAddingColorJob(job, false);
                        }
                    }

                    if (issmartpurge)
                    {
                        foreach (var dispensercode in jobstype["SmartPurge"])
                        {
                            // The empty id array is replaced inside AddPurgeJob by
                            // GetCanPugureCanisters(true) for SmartPurge, then split into groups
                            // of PurgeGroupCount.
                            var job = new MaintenanceJob() { DispenserCode = dispensercode, JobType = JobType.SmartPurge, CanisterIds = new int[0] };
                            this.AddPurgeJob(job);
                        }
                    }

                    if (iscachejob)
                    {
                        // Cached jobs are queued again at Primary priority. AddDriverJob also
                        // queues cache inserts for them, and these come after the clear task
                        // queued in LoadAndClearCacheJob. The single cache thread works in queue
                        // order, so the table ends up holding exactly these jobs.
                        this.AddDriverJob(cachejobs.ToArray());
                    }

                    if (issinglepurge || issmartpurge || iscachejob)
                    {
                        // One change notification covers all jobs added by this pass.
                        DriverJobSetChanged?.Invoke(this, new DriverJobSetChangedEventArgs(false, 1, 2));
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }
        #endregion

        #region 按照任务类型添加任务
        /// <summary>
        /// Add a job configuration information.
        /// </summary>
        public void AddDispensePrepareJob(DispensePrepareJob job)
        {
            Action action = () =>
            {
                // There is no try/catch in this action. An exception ends the pool-thread work,
                // and no job-done event is raised for it.
                if (string.IsNullOrEmpty(job.DispenserCode)) job.DispenserCode = DispensersConfig.Instance.DefDispenser;
                // Rejection goes through driver_DriverJobDone with a null sender. That handler
                // then shows the error with an OK button and still raises DriverJobDone for the
                // caller.
                if (!this.driverlist.CheckDriverInit(job.DispenserCode))
                {
                    var errortext0 = string.Format(CommUtility.TranslateInformation(DriverValidKeys.DispenserNotInit), job.DispenserCode);
                    this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.DispenserNotInit, errortext0));
                    return;
                }

                //Modify the method to group.
                if (ColorantGroupConfig.Instance.ComponentGrouping == 1)
                    job.ComponentCodeSet = job.ComponentCodeSet.Select(s => { return ColorantGroupConfig.Instance.GetGroupCode(s); }).ToList();

                this.driverjoblist.AddDispensePrepareJob(job, JobPriority.Primary);
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Add a job configuration information.
        /// 
        /// Operating conditions differences:
        /// 1:If MultiDispense = 0 the job must has info of dispenser code(IS).
        /// 2:SollaTra Software cannot set dispenser code so drivers will use the first initialized dispenser(IC).
        /// 4:Added the restriction of caching one job at a time to prevent frequent deletions and insertions.
        /// </summary>
        public void AddDispenseJob(params DispenseJob[] jobs)
        {
            Action action = () =>
            {
                try
                {
                    // isfirstjob is a 1-based counter of the jobs visited in this batch.
                    // isfirstprint keeps the user's base-paint answer from the first job for the
                    // rest of the batch.
                    var isfirstjob = 0;
                    var isfirstprint = true;
                    foreach (var job in jobs)
                    {
                        isfirstjob += 1;
                        job.IsSplitColor = false;
                        // Base amount is kept to 3 decimals for later comparisons and splits.
                        job.BaseAmount = Math.Round(job.BaseAmount, 3);
                        // Rounding first to 6 and then to 3 decimals; for example 0.3333333333
                        // becomes 0.333333 and then 0.333.
                        job.SubJobs[0].ColorIngredients.ForEach(s => { s.PreferredAmount = Math.Round(Math.Round(s.PreferredAmount, 6), 3); });//Revise the precision of data.
                        // Cached sub-jobs are emptied on every submitted job before any splitting.
                        job.CacheSubJobs = new List<SubDispenseJob>();

                        #region First distribution
                        switch (job.JobType)
                        {
                            case JobType.Dispense:
                                // With MultiDispense 0 the job must target one dispenser: a
                                // missing code takes DefDispenser and marks the job
                                // non-integrated, and that dispenser must be initialized.
                                if (DispensersConfig.Instance.MultiDispense == 0)
                                {
                                    if (string.IsNullOrEmpty(job.DispenserCode))
                                    {
                                        job.DispenserCode = DispensersConfig.Instance.DefDispenser;
                                        job.Integrated = false;
                                    }

                                    if (!this.driverlist.CheckDriverInit(job.DispenserCode))
                                    {
                                        var errortext0 = string.Format(CommUtility.TranslateInformation(DriverValidKeys.DispenserNotInit), job.DispenserCode);
                                        this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.DispenserNotInit, errortext0));
                                        // Returning here ends the whole batch, not just this job.
                                        // Jobs are queued only when the last one passes, so
                                        // earlier jobs in the batch are not queued either, and the
                                        // change notification at the end is skipped.
                                        return;
                                    }
                                }

                                #region When the color of the blacklist is enabled，to check
                                // Blacklisted colorants (those in ColorantSet) are removed from
                                // the first sub-job. A job left with no ingredients is rejected as
                                // ColorIngredientNull.
                                if (DispensersConfig.Instance.EnabledState == 1)
                                {
                                    job.SubJobs[0].ColorIngredients.RemoveAll(s => { return DispensersConfig.Instance.ColorantSet.Contains(s.ComponentCode); });
                                    if (job.SubJobs[0].ColorIngredients.Count <= 0)
                                    {
                                        var errortext = CommUtility.TranslateInformation(DriverValidKeys.ColorIngredientNull);
                                        this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.ColorIngredientNull, errortext));
                                        return;
                                    }
                                }
                                #endregion

                                #region Verify the minimum dispensing amount.
                                if (DispensersConfig.Instance.MinDispenseAmount > 0)
                                {
                                    // The rule packs two digits: the tens digit picks the measure
                                    // (0 compares volume, 1 compares weight) and the units digit
                                    // picks the action (0 rejects, 1 drops the small colorants, 2
                                    // drops them and asks). Example: MinDispenseRule 12 gives
                                    // runit 1, jdg 2.
                                    var runit = (DispensersConfig.Instance.MinDispenseRule / 10);
                                    var jdg = DispensersConfig.Instance.MinDispenseRule % 10;

                                    var colorlist = job.SubJobs[0].ColorIngredients.Where(s =>
                                        {
                                            // For weight, PreferredWeighing is used when positive;
                                            // otherwise volume times density, rounded to 3
                                            // decimals. Example: 0.4 × 1.25 = 0.5, below a minimum
                                            // of 1, so that colorant is listed. Any other tens
                                            // digit matches nothing.
                                            return (runit == 0 && s.PreferredAmount < DispensersConfig.Instance.MinDispenseAmount) ||
                                                   (runit == 1 && ((s.PreferredWeighing > 0 && s.PreferredWeighing < DispensersConfig.Instance.MinDispenseAmount) ||
                                                                  (s.PreferredWeighing <= 0 && Math.Round(s.PreferredAmount * s.Density, 3) < DispensersConfig.Instance.MinDispenseAmount)));
                                        }).Select(s => { return s.ComponentCode; }).ToList();

                                    if (colorlist.Count > 0)
                                    {
                                        if (jdg == 0)
                                        {
                                            var errortext0 = string.Format(CommUtility.TranslateInformation(DriverValidKeys.BeyondMinVolume), string.Join(",", colorlist));
                                            this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.BeyondMinVolume, errortext0));
                                            return;
                                        }
                                        else
                                        {
                                            job.SubJobs[0].ColorIngredients.RemoveAll(s => { return colorlist.Contains(s.ComponentCode); });
                                            // The question is asked only when a handler is
                                            // attached. Without one, the small colorants are
                                            // removed without asking.
                                            if (jdg == 2 && this.DriverInformation != null)
                                            {
                                                var errortext0 = string.Format(CommUtility.TranslateInformation(DriverValidKeys.BeyondMinVolume1), string.Join(",", colorlist));
                                                this.DriverInformation(this, new DriverInformationEventArgs(true, true, job.DispenserCode, NoticeType.Remind, ButtonType.OkButton, DriverValidKeys.BeyondMinVolume1, errortext0));

                                                myautoreset.WaitOne();
                                                // A result of zero or less rejects the job with
                                                // error code "Abort". driver_DriverJobDone treats
                                                // that code as a silent failure, with no error
                                                // prompt.
                                                if (myautoreset.ReturnResult <= 0)
                                                {
                                                    this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, "Abort", ""));
                                                    return;
                                                }
                                            }

                                            if (job.SubJobs[0].ColorIngredients.Count <= 0)
                                            {
                                                var errortext = CommUtility.TranslateInformation(DriverValidKeys.ColorIngredientNull);
                                                this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.ColorIngredientNull, errortext));
                                                return;
                                            }
                                        }
                                    }
                                }
                                #endregion

                                #region Verification colors and amount does not makeup.
                                // After filtering, every remaining amount must be a real,
                                // positive, finite number; NaN, zero, negatives and positive
                                // infinity all reject the job.
                                if (job.SubJobs[0].ColorIngredients.Exists(s => { return double.IsNaN(s.PreferredAmount) || s.PreferredAmount <= 0 || double.IsPositiveInfinity(s.PreferredAmount); }))
                                {
                                    var errortext = CommUtility.TranslateInformation(DriverValidKeys.BelowMinimumVolume);
                                    this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.BelowMinimumVolume, errortext));
                                    return;
                                }
                                #endregion

                                #region Modify the method to group.
                                // Grouping runs after the blacklist and minimum checks, so those
                                // checks see the original component codes and later steps see
                                // group codes.
                                if (ColorantGroupConfig.Instance.ComponentGrouping == 1)
                                {
                                    job.SubJobs[0].ColorIngredients.ForEach(s => { s.ComponentCode = ColorantGroupConfig.Instance.GetGroupCode(s.ComponentCode); });
                                }
                                #endregion

                                #region If it is multiple doses then each color must has dispenser code.
                                // In multi-dispense mode a job without a dispenser code is
                                // accepted only if the dispenser list finds a canister for its
                                // components.
                                if (DispensersConfig.Instance.MultiDispense != 0 && string.IsNullOrEmpty(job.DispenserCode))
                                {
                                    if (!this.driverlist.CheckComponents(job))
                                    {
                                        var errortext = CommUtility.TranslateInformation(DriverValidKeys.NoCanister);
                                        this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.NoCanister, errortext));
                                        return;
                                    }
                                }
                                #endregion
                            
                                #region Distribution of the substrate paint.
                                // Base-paint splitting needs UseState 1, a positive base amount, a
                                // base listed in PrintBaseSet, and no earlier refusal in this
                                // batch. The dialog is shown only for the first job. Later jobs
                                // split without asking once the first answer was yes, and are not
                                // split after a no.
                                if (DispensersConfig.Instance.UseState == 1 && job.BaseAmount > 0 && DispensersConfig.Instance.PrintBaseSet.Contains(job.BasePrint) && isfirstprint)
                                {
                                    if (DispensersConfig.Instance.ShowOutputBaseDlg == 1 && isfirstjob == 1)
                                    {
                                        var errortext0 = string.Format(CommUtility.TranslateInformation(DriverMessageKeys.IsOutputBasePaint), job.BasePrint);
                                        this.DriverInformation?.Invoke(this, new DriverInformationEventArgs(true, true, job.DispenserCode, NoticeType.Remind, ButtonType.OkButton, DriverMessageKeys.IsOutputBasePaint, errortext0));

                                        myautoreset.WaitOne();
                                        // Only a result of 1 means yes. A no also turns off base
                                        // splitting for every later job in the batch.
                                        isfirstprint = (myautoreset.ReturnResult == 1);
                                        if (isfirstprint)
                                        {
                                            this.SplitBasePrint(job);
                                        }
                                    }
                                    else
                                    {
                                        this.SplitBasePrint(job);
                                    }
                                }
                                #endregion
                            
                                #region Excipient dispense.
                                // Excipient splitting is skipped whenever base-paint splitting is
                                // configured (UseState 1), so the two never reshape the same job.
                                if (DispensersConfig.Instance.ExcipientSplit != 0 && DispensersConfig.Instance.UseState != 1)
                                    this.SplitExcipients(job);
                                #endregion
                            
                                #region Large amount of split, can not do the colorant split.
                                // Mode 1 compares the total amount of the first sub-job with
                                // SplitAmount; mode 2 compares its ingredient count with
                                // SplitCount. Example: mode 2 with SplitCount 4 and 6 ingredients
                                // qualifies.
                                if ((DispensersConfig.Instance.BigAmountSplit == 1 && job.SubJobs[0].ColorIngredients.Sum(s => { return s.PreferredAmount; }) > DispensersConfig.Instance.SplitAmount) ||
                                    (DispensersConfig.Instance.BigAmountSplit == 2 && job.SubJobs[0].ColorIngredients.Count > DispensersConfig.Instance.SplitCount))
                                {
                                    // Big-amount splitting applies only when neither base-paint
                                    // nor excipient splitting is configured.
                                    if (DispensersConfig.Instance.UseState != 1 && DispensersConfig.Instance.ExcipientSplit == 0)
                                    {
                                        // Ingredients are ordered largest first and the sub-jobs
                                        // are cleared, so the split helpers rebuild the job
                                        // entirely from this sorted list.
                                        var colorlist = job.SubJobs[0].ColorIngredients.OrderByDescending(s => { return s.PreferredAmount; }).ToList();
                                        job.SubJobs.Clear();
                                        // The call for mode 1 passes SplitAmount and the other
                                        // passes SplitCount, reaching the amount-based and
                                        // count-based SplitBigAmount respectively.
                                        if (DispensersConfig.Instance.BigAmountSplit == 1)
                                        {
                                            this.SplitBigAmount(job, colorlist, DispensersConfig.Instance.SplitAmount);
                                        }
                                        else
                                        {
                                            this.SplitBigAmount(job, colorlist, DispensersConfig.Instance.SplitCount);
                                        }
                                    }
                                }
                                #endregion

                                #region Intergrated
                                // Integrated splitting is tried only when no other split is
                                // configured. The && ordering means IntegratedSplitJob runs only
                                // if all config checks pass, and its false result rejects the job
                                // as NoCanister.
                                if (DispensersConfig.Instance.Integrated == 1 &&
                                    DispensersConfig.Instance.UseState != 1 &&
                                    DispensersConfig.Instance.ExcipientSplit == 0 &&
                                    DispensersConfig.Instance.BigAmountSplit == 0 &&
                                    !this.IntegratedSplitJob(job))
                                {
                                    var errortext = CommUtility.TranslateInformation(DriverValidKeys.NoCanister);
                                    this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.NoCanister, errortext));
                                    return;
                                }
                                #endregion

                                // Every job but the last stops here after validation. When the
                                // last one also passes, the whole batch is queued together through
                                // AddDriverJob.
                                if (isfirstjob < jobs.Length) continue;
                                this.AddDriverJob(jobs);
                                // The humidor check uses the dispenser code of the last job in the
                                // batch.
                                if (DispensersConfig.Instance.ControlHumidor == 1 && !string.IsNullOrEmpty(job.DispenserCode))
                                {
                                    this.CheckAddCloseHumidorJob(job.DispenserCode);
                                }

                                break;

                            case JobType.MDispense:
                                // MDispense jobs take DefDispenser when no code is given, whatever
                                // the MultiDispense setting.
                                if (string.IsNullOrEmpty(job.DispenserCode))
                                {
                                    job.DispenserCode = DispensersConfig.Instance.DefDispenser;
                                }

                                if (!driverlist.CheckDriverInit(job.DispenserCode))
                                {
                                    var errortext0 = string.Format(CommUtility.TranslateInformation(DriverValidKeys.DispenserNotInit), job.DispenserCode);
                                    this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.DispenserNotInit, errortext0));
                                    return;
                                }

                                // Amounts must be real, positive and at most 2147483647
                                // (int.MaxValue); anything else rejects the job as
                                // BelowMinimumVolume.
                                if (job.SubJobs[0].ColorIngredients.Exists(s => { return double.IsNaN(s.PreferredAmount) || s.PreferredAmount <= 0 || s.PreferredAmount > 2147483647; }))
                                {
                                    var errortext = CommUtility.TranslateInformation(DriverValidKeys.BelowMinimumVolume);
                                    this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.BelowMinimumVolume, errortext));
                                    return;
                                }

                                // Unlike Dispense jobs, each MDispense job is queued as soon as it
                                // passes validation, without waiting for the rest of the batch.
                                this.driverjoblist.AddMDispenseJob(job, JobPriority.Primary);
                                break;
                        }
                        #endregion
                    }

                    // One notification for the whole batch, decided by the first job's
                    // IsBackground flag alone.
                    if (jobs[0].IsBackground == false) this.DriverJobSetChanged?.Invoke(this, new DriverJobSetChangedEventArgs(false, 1, 1));
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Add a maintenance job. It has the following types:
        /// AllPurge: 
        /// SmartPurge: 
        /// PartPurge: 
        /// SinglePurge: 
        /// BackFlow: 
        /// ExhaustAir: 
        /// StartAgitate: 
        /// StopAgitate: 
        /// AddingColor: 
        /// CleanNozzle: 
        /// RepairValve: 
        /// </summary>
        public void AddMaintenanceJob(MaintenanceJob job)
        {
            Action action = () =>
            {
                // Same entry rules as the other add methods: a missing code takes DefDispenser,
                // and the target must be initialized or the job is rejected through
                // driver_DriverJobDone.
                if (string.IsNullOrEmpty(job.DispenserCode)) job.DispenserCode = DispensersConfig.Instance.DefDispenser;
                if (!this.driverlist.CheckDriverInit(job.DispenserCode))
                {
                    var errortext0 = string.Format(CommUtility.TranslateInformation(DriverValidKeys.DispenserNotInit), job.DispenserCode);
                    this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.DispenserNotInit, errortext0));
                    return;
                }

                // Purge, backflow, exhaust, adding-colour, clean-nozzle and rush-cleansing jobs go
                // through helpers that may split them into several queued jobs. The other listed
                // types are queued directly, each with the priority shown. Types not listed are
                // not queued, but the change notification below is still raised.
                switch (job.JobType)
                {
                    case JobType.AllPurge:
                    case JobType.SmartPurge:
                    case JobType.PartPurge:
                    case JobType.SinglePurge:
                        this.AddPurgeJob(job);
                        break;

                    case JobType.BackFlow:
                        this.AddBackFlowJob(job);
                        break;

                    case JobType.ExhaustAir:
                        this.AddExhaustAirJob(job);
                        break;

                    case JobType.InnerExhaustAir:
                        this.AddInnerExhaustAirJob(job);
                        break;

                    case JobType.StartAgitate:
                        this.driverjoblist.AddStartAgitateJob(job, JobPriority.Tertiary);
                        break;

                    case JobType.StopAgitate:
                        this.driverjoblist.AddStopAgitateJob(job, JobPriority.Tertiary);
                        break;

                    case JobType.StartExhaustWind:
                        this.driverjoblist.AddStartExhaustWindJob(job, JobPriority.Tertiary);
                        break;

                    case JobType.StopExhaustWind:
                        this.driverjoblist.AddStopExhaustWindJob(job, JobPriority.Tertiary);
                        break;

                    case JobType.AddingColor:
                        this.AddAddingColorJob(job, true);
                        break;

                    case JobType.CleanNozzle:
                        this.AddCleanNozzleJob(job);
                        break;

                    case JobType.RepairValve:
                        this.driverjoblist.AddRepairValveJob(job, JobPriority.Quartus);
                        break;

                    case JobType.OpenHumidor:
                        this.driverjoblist.AddOpenHumidorJob(job, JobPriority.Primary);
                        break;

                    case JobType.CloseHumidor:
                        this.driverjoblist.AddCloseHumidorJob(job, JobPriority.Primary);
                        break;

                    case JobType.RushCleansing:
                        this.AddRushCleansingJob(job);
                        break;
                }

                // Notification is decided by the submitted job's flag, even when the helpers
                // queued several derived jobs.
                if (job.IsBackground == false) this.DriverJobSetChanged?.Invoke(this, new DriverJobSetChangedEventArgs(false, 1, 2));
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Add a user correction test.
        /// </summary>
        public void AddCalibratingJob(CalibratorJob job)
        {
            Action action = () =>
            {
                // Unlike AddMaintenanceJob, no change notification is raised after queuing, and
                // unlisted job types are dropped silently.
                if (string.IsNullOrEmpty(job.DispenserCode)) job.DispenserCode = DispensersConfig.Instance.DefDispenser;
                if (!this.driverlist.CheckDriverInit(job.DispenserCode))
                {
                    var errortext0 = string.Format(CommUtility.TranslateInformation(DriverValidKeys.DispenserNotInit), job.DispenserCode);
                    this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.DispenserNotInit, errortext0));
                    return;
                }

                // Calibrating, Verifying and PerPutOut are all queued at Primary priority; only
                // the JobList method differs.
                switch (job.JobType)
                {
                    case JobType.Calibrating:
                        this.driverjoblist.AddCalibratingJob(job, JobPriority.Primary);
                        break;

                    case JobType.Verifying:
                        this.driverjoblist.AddVerifyingJob(job, JobPriority.Primary);
                        break;

                    case JobType.PerPutOut:
                        this.driverjoblist.AddPerPutOutJob(job, JobPriority.Primary);
                        break;
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Add a multiple single cobalt corrects.
        /// </summary>
        public void AddCalibratingJob(MultiCalibratorJob job)
        {
            Action action = () =>
            {
                // Same routing as the CalibratorJob overload, for the multi-canister calibration
                // job type.
                if (string.IsNullOrEmpty(job.DispenserCode)) job.DispenserCode = DispensersConfig.Instance.DefDispenser;
                if (!this.driverlist.CheckDriverInit(job.DispenserCode))
                {
                    var errortext0 = string.Format(CommUtility.TranslateInformation(DriverValidKeys.DispenserNotInit), job.DispenserCode);
                    this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.DispenserNotInit, errortext0));
                    return;
                }

                switch (job.JobType)
                {
                    case JobType.Calibrating:
                        this.driverjoblist.AddCalibratingJob(job, JobPriority.Primary);
                        break;

                    case JobType.Verifying:
                        this.driverjoblist.AddVerifyingJob(job, JobPriority.Primary);
                        break;

                    case JobType.PerPutOut:
                        this.driverjoblist.AddPerPutOutJob(job, JobPriority.Primary);
                        break;
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Add debugging job
        /// </summary>
        public void AddSingleDebugJob(SingleDebugJob job)
        {
            Action action = () =>
            {
                // Debug jobs are queued at Primary priority after the usual default-code and init
                // checks, with no change notification.
                if (string.IsNullOrEmpty(job.DispenserCode)) job.DispenserCode = DispensersConfig.Instance.DefDispenser;
                if (!this.driverlist.CheckDriverInit(job.DispenserCode))
                {
                    var errortext0 = string.Format(CommUtility.TranslateInformation(DriverValidKeys.DispenserNotInit), job.DispenserCode);
                    this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.DispenserNotInit, errortext0));
                    return;
                }

                this.driverjoblist.AddSingleDebugJob(job, JobPriority.Primary);
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Add a driver parameters job.
        /// </summary>
        public void AddDriverParamJob(DriverParamJob job)
        {
            Action action = () =>
            {
                // Only ReadDriverParam and WriteDriverParam are queued; any other type passes the
                // checks and is then dropped.
                if (string.IsNullOrEmpty(job.DispenserCode)) job.DispenserCode = DispensersConfig.Instance.DefDispenser;
                if (!this.driverlist.CheckDriverInit(job.DispenserCode))
                {
                    var errortext0 = string.Format(CommUtility.TranslateInformation(DriverValidKeys.DispenserNotInit), job.DispenserCode);
                    this.driver_DriverJobDone(null, new DriverJobDoneEventArgs(false, false, job, DriverValidKeys.DispenserNotInit, errortext0));
                    return;
                }

                switch (job.JobType)
                {
                    case JobType.ReadDriverParam:
                        this.driverjoblist.AddReadDriverParamJob(job, JobPriority.Primary);
                        break;

                    case JobType.WriteDriverParam:
                        this.driverjoblist.AddWriteDriverParamJob(job, JobPriority.Primary);
                        break;
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }
        #endregion

        #region 任务分配
        /// <summary>
        /// Re-run of a task.
        /// </summary>
        public void ReTryDispenseJob(DispenseJob job)
        {
            Action action = () =>
            {
                try
                {
                    // A deep clone is rebuilt and queued, so the original object stays with the
                    // controller while it aborts. The clone goes in at Secondary priority as a
                    // Dispense or MDispense job, matching its type.
                    var clonejob = CommUtility.ReBuildDispenseJob(job.DeepClone());
                    if (clonejob.JobType == JobType.Dispense)
                    {
                        this.driverjoblist.AddDispenseJob(clonejob, JobPriority.Secondary);
                    }
                    else
                    {
                        this.driverjoblist.AddMDispenseJob(clonejob, JobPriority.Secondary);
                    }

                    // The abort is started after the clone is queued. An unknown DispenserCode
                    // makes the indexer throw, which is only logged, and the clone stays queued.
                    this.driverlist.DispenserDict[job.DispenserCode].BeginAbortJob();

                    if (job.IsBackground == false) this.DriverJobSetChanged?.Invoke(this, new DriverJobSetChangedEventArgs(false, 1, 1));
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Repairs the of a task.
        /// </summary>
        public void RepairDispenseJob(DispenseJob job)
        {
            Action action = () =>
            {
                try
                {
                    // The controller is looked up first because ReBuildDispenseJob receives it
                    // here, unlike the retry path.
                    var driver = this.driverlist.DispenserDict[job.DispenserCode];

                    var clonejob = CommUtility.ReBuildDispenseJob(job.DeepClone(), driver);

                    // A repair always goes back in as a Dispense job at Secondary priority, even
                    // if the original was MDispense.
                    this.driverjoblist.AddDispenseJob(clonejob, JobPriority.Secondary);

                    // The running job is aborted only when the dispenser is configured with
                    // CheckCanPostion 1. Otherwise the repair job waits behind the current work.
                    if (driver.DriverConfig.CheckCanPostion == 1) driver.BeginAbortJob();

                    if (job.IsBackground == false) this.DriverJobSetChanged?.Invoke(this, new DriverJobSetChangedEventArgs(false, 1, 1));
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Move a job in to others location.
        /// </summary>
        /// <param name="sjobid">The origin job id.</param>
        /// <param name="djobid">The destination job id.</param>
        public void ReorderJob(int sjobid, int djobid)
        {
            // Synchronous. Listeners are notified only when JobList reports that the move
            // happened.
            if (this.driverjoblist.ReorderJob(sjobid, djobid) == true)
            {
                DriverJobSetChanged?.Invoke(this, new DriverJobSetChangedEventArgs(false, 0, 0));
            }
        }

        /// <summary>
        /// Delete a job with the specified job_id.
        /// </summary>
        /// <param name="jobid">Serial number of the job.</param>
        public void DeleteWaitingJob(int jobid)
        {
            // RemoveJob is called with true here and with false in driver_DriverJobDone. The cache
            // row (task type 1, delete by id) is queued only after a successful removal.
            if (this.driverjoblist.RemoveJob(jobid, true) == true)
            {
                if (DispensersConfig.Instance.CacheDispenseJob == 1)
                {
                    this.WriteQueue(new CacheTask() { TaskType = 1, JobId = jobid });
                }

                // The first event argument is true when no visible jobs remain.
                DriverJobSetChanged?.Invoke(this, new DriverJobSetChangedEventArgs(this.driverjoblist.VisibleJobCount <= 0, 3, 0));
            }
        }

        /// <summary>
        /// Clear all jobs that are currently waiting.
        /// </summary>
        public void ClearWaitingJobs()
        {
            // Task type 2 empties the whole cache table, matching removal of every waiting job.
            if (this.driverjoblist.ClearJobs(JobState.Waiting) == true)
            {
                if (DispensersConfig.Instance.CacheDispenseJob == 1)
                {
                    this.WriteQueue(new CacheTask() { TaskType = 2 });
                }

                DriverJobSetChanged?.Invoke(this, new DriverJobSetChangedEventArgs(this.driverjoblist.VisibleJobCount <= 0, 3, 0));
            }
        }

        /// <summary>
        /// Clear all jobs include the waiting or executing job.
        /// </summary>
        public void ClearAllJobs()
        {
            Action action = () =>
            {
                try
                {
                    // Waiting jobs are removed first, so any job still counted afterwards is one a
                    // controller is running.
                    if (this.driverjoblist.ClearJobs(JobState.Waiting) == true)
                    {
                        if (DispensersConfig.Instance.CacheDispenseJob == 1)
                        {
                            this.WriteQueue(new CacheTask() { TaskType = 2 });
                        }
                    }

                    // Running jobs are not removed here. Each busy controller is told to abort,
                    // and its job-done event then removes the job and sends the notification. Only
                    // when the list is already empty is the empty-list notification raised here.
                    if (this.driverjoblist.JobCount > 0)
                    {
                        foreach (var driver in this.driverlist.DispenserDict.Values)
                        {
                            if (driver.DriverInitState == true && driver.DriverTask != TaskType.NoTask)
                            {
                                driver.BeginAbortJob();
                            }
                        }
                    }
                    else
                    {
                        this.DriverJobSetChanged?.Invoke(this, new DriverJobSetChangedEventArgs(true, 3, 0));
                    }
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Clear all jobs that are currently waiting or executing assigned to a specify dispenser.
        /// </summary>
        public void ClearAllJobs(string dispensercode)
        {
            Action action = () =>
            {
                try
                {
                    // Only this dispenser's waiting jobs are removed from the list, and then cache
                    // task type 2 is queued.
                    if (this.driverjoblist.ClearJobs(JobState.Waiting, dispensercode) == true)
                    {
                        if (DispensersConfig.Instance.CacheDispenseJob == 1)
                        {
                            this.WriteQueue(new CacheTask() { TaskType = 2 });
                        }
                    }

                    // An unknown code makes the indexer throw; the exception is only logged.
                    var driver = this.driverlist.DispenserDict[dispensercode];
                    // A busy, initialized controller is aborted and its job-done event sends the
                    // final notification. Otherwise the notification is raised here.
                    if (driver.DriverInitState == true && driver.DriverTask != TaskType.NoTask)
                    {
                        driver.BeginAbortJob();
                    }
                    else
                    {
                        this.DriverJobSetChanged?.Invoke(this, new DriverJobSetChangedEventArgs(this.driverjoblist.VisibleJobCount <= 0, 3, 0));
                    }
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Abort the executive job of a specify dosers device.
        /// </summary>
        public void AbortExecutiveJob(string dispensercode)
        {
            Action action = () =>
            {
                try
                {
                    // Empty code falls back to DefDispenser; unknown codes are ignored without any
                    // event.
                    var vdispensercode = !string.IsNullOrEmpty(dispensercode) ? dispensercode : DispensersConfig.Instance.DefDispenser;
                    if (this.driverlist.DispenserDict.ContainsKey(vdispensercode))
                    {
                        this.driverlist.DispenserDict[vdispensercode].BeginAbortJob();
                    }
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Continue the executive job.
        /// </summary>
        public void ContinueJob(string dispensercode)
        {
            Action action = () =>
            {
                try
                {
                    // Empty code falls back to DefDispenser; the controller resumes its current
                    // job, and unknown codes are ignored.
                    var vdispensercode = !string.IsNullOrEmpty(dispensercode) ? dispensercode : DispensersConfig.Instance.DefDispenser;
                    if (this.driverlist.DispenserDict.ContainsKey(vdispensercode))
                    {
                        this.driverlist.DispenserDict[vdispensercode].BeginContinueJob();
                    }
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }

        /// <summary>
        /// Continue of a specifies dosers device.
        /// </summary>
        public void RelieveThread(string dispensercode, int result)
        {
            // Synchronous, because it must release threads that are already blocked waiting for an
            // answer.
            var vdispensercode = !string.IsNullOrEmpty(dispensercode) ? dispensercode : DispensersConfig.Instance.DefDispenser;

            // The same result goes both to the dispatcher's shared event and to the controller's
            // own event, so one call answers a prompt raised from a dispatcher worker or from the
            // controller. From the callers here: 1 means yes, zero or less declines, and a
            // negative value also abandons the USB reconnect.
            this.myautoreset.Set(result);
            if (this.driverlist.DispenserDict.ContainsKey(vdispensercode))
            {
                this.driverlist.DispenserDict[vdispensercode].MyAutoReset.Set(result);
            }
        }
        #endregion

        #region 获取配置信息
        /// <summary>
        /// Get the driver configuration from the root config file.
        /// </summary>
        /// <param name="dispensercode">Specifies the doses device number.</param>
        public DispenserConfig GetDriverConfig(string dispensercode)
        {
            DispenserConfig driverconfig = null;
            try
            {
                // Returns the controller's live DispenserConfig object, or null for an unknown
                // code or an error.
                var vdispensercode = !string.IsNullOrEmpty(dispensercode) ? dispensercode : DispensersConfig.Instance.DefDispenser;

                if (this.driverlist.DispenserDict.ContainsKey(vdispensercode))
                {
                    driverconfig = this.driverlist.DispenserDict[vdispensercode].DriverConfig;
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return driverconfig;
        }

        /// <summary>
        /// Get the all canisters of the xml file.
        /// </summary>
        /// <param name="dispensercode">Specifies the doses device number.</param>
        public List<CanisterConfig> GetCanisterSet(string dispensercode)
        {
            List<CanisterConfig> cancongs = null;
            try
            {
                var vdispensercode = !string.IsNullOrEmpty(dispensercode) ? dispensercode : DispensersConfig.Instance.DefDispenser;
                if (this.driverlist.DispenserDict.ContainsKey(vdispensercode))
                {
                    // Disabled canisters (Disabled 1) are left out. The list is new, but its items
                    // are the configuration's own objects.
                    cancongs = this.driverlist.DispenserDict[vdispensercode].DriverConfig.Canisters.CanisterSet.Where(s => s.Disabled != 1).ToList();
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return cancongs;
        }

        /// <summary>
        /// Increases and decreases the barrels. For example: -2000 indicates to take 2000 the paste out of a color paste barrel.
        /// </summary>
        public void AddCanisterLevel(string dispensercode, Dictionary<int, double> addamountdict)
        {
            try
            {
                var drivercode = !string.IsNullOrEmpty(dispensercode) ? dispensercode : DispensersConfig.Instance.DefDispenser;
                // An unknown code makes the indexer throw here; the outer catch only logs it and
                // nothing changes.
                var config = this.driverlist.DispenserDict[drivercode].DriverConfig;

                var cancongdict = new Dictionary<CanisterConfig, double>();
                var updateamountdict = new Dictionary<CanisterConfig, double>();
                foreach (var cid in addamountdict.Keys)
                {
                    // Unknown canister ids and zero deltas are skipped. The new level is rounded
                    // to 3 decimals and must stay within MinLevel and MaxLevel, or the entry is
                    // dropped silently. Example: level 1500 with delta -2000 and minimum 0 gives
                    // -500, rejected; delta +300 with maximum 2500 gives 1800, accepted.
                    var cc = config.Canisters.CanisterSet.FirstOrDefault(s => { return s.CanisterId == cid; });
                    if (cc != null && addamountdict[cid] != 0)
                    {
                        var canval = Math.Round(cc.CurrentAmount + addamountdict[cid], 3);
                        if (canval <= cc.MaxLevel && canval >= cc.MinLevel)
                        {
                            // cancongdict holds the new absolute level for saving;
                            // updateamountdict holds the signed delta for the logs and the
                            // backflow job.
                            cancongdict.Add(cc, canval);
                            updateamountdict.Add(cc, addamountdict[cid]);
                        }
                    }
                }
                // Levels are saved on the caller's thread before the asynchronous part runs, so
                // the new amounts are stored even if logging later fails.
                config.Canisters.SaveCurrentAmounts(cancongdict);

                Action action = () =>
                {
                    try
                    {
                        foreach (var kvp in updateamountdict)
                        {
                            // One adding-colour record per changed canister, with the signed delta
                            // as the amount.
                            this.InputAddingColorLog(drivercode, kvp.Value, kvp.Key);
                        }

                        // The follow-up backflow runs only outside service-temp mode and when not
                        // in interface mode, and only if the dispenser has backflow on and
                        // BackFlowAfterAddColor is 1.
                        if (Configuration.IsServiceTmpConfig == false && DispensersConfig.Instance.IsInterface == 0)
                        {
                            if (config.BackFlow != 0 && config.BackFlowAfterAddColor == 1)
                            {
                                // If no canister changed, this id array is empty, and
                                // AddBackFlowJob then fills it with every enabled canister (except
                                // on semiautomatic-1 double-car machines).
                                var job = new MaintenanceJob() { DispenserCode = drivercode, JobType = JobType.BackFlow, CanisterIds = updateamountdict.Keys.Select(s => { return s.CanisterId; }).ToArray() };
                                this.AddBackFlowJob(job);
                            }
                        }

                        // Listeners are told about level changes only when at least one canister
                        // was actually changed.
                        if (updateamountdict.Count > 0)
                        {
                            this.CanisterSetChanged?.Invoke(this, new CanisterSetChangedEventArgs(drivercode, 1));
                        }
                    }
                    catch (Exception ex)
                    {
                        CommUtility.WriteErrorLog(ex);
                    }
                };
                Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Setting the driver unit.
        /// </summary>
        public void SetDriverUnit(DriverUnit driverunit, int unitflag)
        {
            try
            {
                var driverconfig = DispensersConfig.Instance;
                // Flag 0 sets the maintenance unit and flag 1 the colorant unit; any other flag
                // changes nothing but still saves the configuration.
                switch (unitflag)
                {
                    case 0: driverconfig.MaintainUnit = driverunit; break;
                    case 1: driverconfig.ColorantUnit = driverunit; break;
                }
                // Canister-change events are raised for every dispenser only when the maintenance
                // unit was changed and the save reported success.
                if (driverconfig.SaveConfig() && unitflag == 0)
                {
                    foreach (var drivercode in this.driverlist.DispenserDict.Keys)
                        CanisterSetChanged?.Invoke(this, new CanisterSetChangedEventArgs(drivercode));
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Sets the configuration value.
        /// </summary>
        public void SetConfigValues(Dictionary<string, string> dict, string configtype)
        {
            try
            {
                CommUtility.WriteSystemLog("Config type : " + configtype);

                // Each group of cases accepts two spellings of the same configuration type.
                // Unknown types are logged and otherwise ignored.
                switch (configtype)
                {
                    case "DispensersConfig":
                    case "Dispensers":
                        DispensersConfig.Instance.SetConfigValues(dict);
                        DispensersConfig.Instance.SaveConfig();
                        break;
                    case "CalibratorConfig":
                    case "Calibrators":
                        CalibratorConfig.Instance.SetConfigValues(dict);
                        CalibratorConfig.Instance.SaveConfig();
                        break;
                    case "DispenserConfig":
                    case "CCA":
                        // The same values are applied to every dispenser, then the dispenser,
                        // canister and channel configurations are each saved.
                        foreach (var driver in this.driverlist.DispenserDict.Values)
                        {
                            driver.DriverConfig.SetConfigValues(dict);
                            driver.DriverConfig.SaveConfig();

                            driver.DriverConfig.Canisters.SaveConfig();
                            driver.DriverConfig.Channels.SaveChannelsConfig();
                        }
                        break;
                    case "AddingColorsAuto":
                    case "AddingColorsAutoUnique":
                        bool isunique = (configtype == "AddingColorsAutoUnique");  //Whether a colorant may only be assigned to one canister.
                        CommUtility.WriteSystemLog(configtype + " : " + (isunique ?
                            "Automatically find the free color paste bucket for distribution [It is not allowed to distribute one color paste to more than one barrel]."
                          : "Automatically find the free color paste bucket for distribution [Allow one color paste to be distributed to multiple barrels]."));

                        foreach (var driver in this.driverlist.DispenserDict.Values)
                        {
                            //driverconfig一旦有禁用的通道, 需要让scm更新Param参数
                            CommUtility.WriteSystemLog("Adding colors for [" + driver.DispenserCode + "]");
                            var hasdisabled = false;
                            // The dictionary maps colorant codes to "name#rgb#density" with an
                            // optional fourth field holding the first canister id to search from.
                            // The result holds newly assigned canisters with amount 0.
                            var updateamountdict = this.AssignColorsForAU(dict, driver.DriverConfig, isunique, out hasdisabled);
                            // Amounts are reset only if the canister configuration saved
                            // successfully and at least one canister was newly assigned.
                            if (driver.DriverConfig.Canisters.SaveConfig() && updateamountdict.Count > 0)
                            {
                                driver.DriverConfig.Canisters.SaveCurrentAmounts(updateamountdict);
                            }

                            //写入参数Param
                            if (hasdisabled)
                            {
                                CommUtility.WriteSystemLog("Checking and writting caniser enable status SCM params for [" + driver.DispenserCode + "]");
                                // Writing the position-enable parameters is needed only when a
                                // disabled canister was re-enabled during assignment, and only for
                                // the machine types CheckAddWriteParamJob accepts.
                                this.CheckAddWriteParamJob(driver.DriverConfig);
                            }
                            CanisterSetChanged?.Invoke(this, new CanisterSetChangedEventArgs(driver.DispenserCode));
                        }
                        break;
                    case "AddingColorsForced":
                    case "AddingColorsDesign":
                        var isforced = (configtype == "AddingColorsForced"); //Whether to allocate even if there is already a color paste to be mixed. To mixed color index.
                        CommUtility.WriteSystemLog(configtype + " : " + (isforced ?
                            "If the barrel has been allocated, the color paste will be redistributed."
                          : "If the barrel has been distributed, the color paste will not be processed."));

                        foreach (var driver in this.driverlist.DispenserDict.Values)
                        {
                            //driverconfig一旦有禁用的通道, 需要让scm更新Param参数
                            CommUtility.WriteSystemLog("Adding colors for [" + driver.DispenserCode + "]");
                            var hasdisabled = false;
                            // Here the dictionary keys are canister ids and the values are
                            // "code#name#rgb#density".
                            var updateamountdict = this.AssignColorsForDF(dict, driver.DriverConfig, isforced, out hasdisabled);
                            if (driver.DriverConfig.Canisters.SaveConfig() && updateamountdict.Count > 0)
                            {
                                driver.DriverConfig.Canisters.SaveCurrentAmounts(updateamountdict);
                            }

                            //写入参数Param
                            if (hasdisabled)
                            {
                                CommUtility.WriteSystemLog("Checking and writting enable status SCM params for [" + driver.DispenserCode + "]");
                                this.CheckAddWriteParamJob(driver.DriverConfig);
                            }
                            CanisterSetChanged?.Invoke(this, new CanisterSetChangedEventArgs(driver.DispenserCode));
                        }
                        break;
                    case "UpdateColorPastes":
                        foreach (var driver in this.driverlist.DispenserDict.Values)
                        {
                            CommUtility.WriteSystemLog("Update color pastes for [" + driver.DispenserCode + "]");
                            // Each dispenser's canisters carrying the given codes are updated and
                            // saved, then a canister-change event is raised for that dispenser.
                            this.UpdateColorPastes(dict, driver.DriverConfig);
                            CanisterSetChanged?.Invoke(this, new CanisterSetChangedEventArgs(driver.DispenserCode));
                        }
                        break;                
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Gets the driver suck stats.
        /// </summary>
        /// <param name="dispensercode">Specifies the doses device number.</param>
        public bool GetDriverSuckStats(string dispensercode)
        {
            bool result = false;
            try
            {
                // Returns false for unknown codes and on errors; otherwise the controller's
                // IsSuckBackDone value.
                var vdispensercode = !string.IsNullOrEmpty(dispensercode) ? dispensercode : DispensersConfig.Instance.DefDispenser;

                if (this.driverlist.DispenserDict.ContainsKey(vdispensercode))
                {
                    result = this.driverlist.DispenserDict[vdispensercode].IsSuckBackDone;
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns true only for a Dispense job outside service-temp mode, on a double-car machine
        /// with weighing on and repair not shielded, that is not integrated, and has at least one
        /// component for which the controller's CheckDispenseAccuracy returns true. Any exception
        /// gives false.
        /// </summary>
        public bool IsNeedRepairDispense(BaseJob job)
        {
            var isneedrepair = false;
            try
            {
                if (Configuration.IsServiceTmpConfig || job == null || job.JobType != JobType.Dispense)
                {
                    return false;
                }

                // An unknown dispenser code throws here; the exception is logged and the method
                // returns false.
                var driver = this.driverlist.DispenserDict[job.DispenserCode];
                if (driver.DriverConfig.DispenserType != DispenserType.DoubleCarDispense || driver.DriverConfig.WeighingEnable != 1 || driver.DriverConfig.IsShieldRepair == 1)
                {
                    return false;
                }

                var dj = job as DispenseJob;
                if (dj.Integrated)
                {
                    return false;
                }

                //Need to deter, otherwise it will produce too many error prompts.
                isneedrepair = dj.ComponentSet().Exists(s => { return driver.CheckDispenseAccuracy(s); });
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return isneedrepair;
        }

        /// <summary>
        /// Check that every driver have the specified color.
        /// </summary>
        public bool CheckDriverHasComponent(string componentcode, params string[] dispensercodes)
        {
            // Passes the question to the dispenser list; passing no codes is handled there.
            return this.driverlist.CheckDriverHasComponent(componentcode, dispensercodes);
        }
        #endregion
        
        /// <summary>
        /// Split the color.
        /// </summary>
        public Dictionary<string, Dictionary<string, double>> SplitAssignedPaste(Dictionary<string, double> pasteamountdict, params string[] dispensercodes)
        {
            // Groups the paste amounts by dispenser through the dispenser list. The outer key is a
            // dispenser code, and the inner dictionary maps component codes to amounts.
            return this.driverlist.GroupComponents(pasteamountdict, dispensercodes);
        }

        #region Private functions
        #region 初始化和新建处理器
        /// <summary>
        /// Called first by every constructor. Replacing these objects on a running instance would
        /// leave running threads with the old ones.
        /// </summary>
        private void InitPrams()
        {
            this.myautoreset = new MyAutoResetEvent();
            this.driverlist = new DispenserList();
            this.driverjoblist = new JobList();
        }

        /// <summary>
        /// Rebuilds the controller set from DispensersConfig.DispenserSet. Only controllers created
        /// in this call are returned, so callers initialize exactly those.
        /// </summary>
        private List<DriverController> NewDispensers()
        {
            List<DriverController> result = new List<DriverController>();
            if (this.driverlist.DispenserDict.Count > 0)
            {
                // Keys are copied with ToList so that entries can be removed from the dictionary
                // inside the loop.
                foreach (string dkey in this.driverlist.DispenserDict.Keys.ToList())
                {
                    // In service-temp mode, controllers still listed in the configuration are kept
                    // with their state; all others are closed and removed.
                    if (Configuration.IsServiceTmpConfig && DispensersConfig.Instance.DispenserSet.Contains(dkey))
                        continue;

                    DriverController cd = this.driverlist.DispenserDict[dkey];
                    if (cd.DriverInitState)
                    {
                        // An initialized controller's port is closed before the controller is
                        // dropped from the dictionary.
                        cd.ClosePort();
                    }

                    this.driverlist.DispenserDict.Remove(dkey);
                }
            }

            foreach (string dkey in DispensersConfig.Instance.DispenserSet)
            {
                // Kept controllers are not recreated, so in service-temp mode only codes that are
                // new to the configuration produce new controllers.
                if (!this.driverlist.DispenserDict.ContainsKey(dkey))
                {
                    var cdriver = new DriverController(dkey);
                    // All seven controller events are routed to this class's handlers, which add
                    // logging and follow-up jobs before re-raising to the caller.
                    cdriver.DriverInitDone += new EventHandler<DriverInitDoneEventArgs>(this.driver_DriverInitDone);
                    cdriver.DriverShutDownDone += this.driver_DriverShutDownDone;
                    cdriver.DriverJobDone += driver_DriverJobDone;
                    cdriver.DriverInformation += driver_DriverInformation;
                    cdriver.DispenseProgress += driver_DispenseProgress;
                    cdriver.UploadDriverError += Driver_UploadDriverError;
                    cdriver.UploadDriverParams += Driver_UploadDriverParams;
                    cdriver.SetLimitedKey(this.limitedkey);

                    this.driverlist.DispenserDict.Add(dkey, cdriver);
                    result.Add(cdriver);
                }
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Idempotent while jobthreadstate is true: repeated successful initializations do not
        /// start extra threads. After a shutdown clears the flag, the next success starts new
        /// threads.
        /// </summary>
        private void InitJobManage()
        {
            if (this.jobthreadstate == false)
            {
                this.jobthreadstate = true;
                this.jobthread = new Thread(this.JobManageThread);
                // Background threads do not keep the process alive when the application exits.
                this.jobthread.IsBackground = true;
                this.jobthread.Start();

                // The cache queue exists only once this runs with caching on. WriteQueue,
                // CheckQueue and ReadQueue rely on it, so they depend on a dispenser having
                // initialized successfully first.
                if (DispensersConfig.Instance.CacheDispenseJob == 1)
                {
                    this.cachetaskqueue = new Queue<CacheTask>();
                    this.cachethread = new Thread(this.ThreadAction);
                    this.cachethread.IsBackground = true;
                    this.cachethread.Start();
                }
            }
        }

        #region 转换处理
        /// <summary>
        /// Split the color.
        /// </summary>
        private void SplitBasePrint(DispenseJob job)
        {
            // Marks the job as split and rebuilds SubJobs, with the base-paint portion always
            // first.
            job.IsSplitColor = true;

            var oldingreds = job.SubJobs[0];
            job.SubJobs.Clear();

            // Example: BaseAmount 1000 with Proportion 30 gives swamount 300 and ycamount 700. A
            // proportion of 100 or more leaves ycamount at zero or below, so no remainder portion
            // is added.
            var swamount = Math.Round(job.BaseAmount * DispensersConfig.Instance.Proportion / 100, 3);//Substrate paint quantity
            var ycamount = job.BaseAmount - swamount;//Remaining volume

            //Substrate paint distribution.
            var newsj = new SubDispenseJob();
            // The base paint is written as its own ingredient with density 1 and colour FFFFFF,
            // using the base print code for both code fields.
            newsj.ColorIngredients = new List<ColorIngredient> 
            { 
                new ColorIngredient {ComponentCode = job.BasePrint, DisplayComponentCode = job.BasePrint, RGB = "FFFFFF", Density = 1, PreferredAmount = swamount }
            };
            job.SubJobs.Add(newsj);

            //The remaining of substrate paint.
            if (DispensersConfig.Instance.BlendBase == 1)//Blended with other pigments.
            {
                // With BlendBase 1 the remainder is dispensed together with the colorants in the
                // original sub-job. From the example: [300 base], [colorants + 700 base].
                if (ycamount > 0)
                {
                    oldingreds.ColorIngredients.Add(new ColorIngredient { ComponentCode = job.BasePrint, DisplayComponentCode = job.BasePrint, RGB = "FFFFFF", Density = 1, PreferredAmount = ycamount });
                }

                if (oldingreds.ColorIngredients.Count > 0)
                    job.SubJobs.Add(oldingreds);
            }
            else//Separate from other colorants.
            {
                // Otherwise the colorants come next and the remainder gets a sub-job of its own.
                // From the example: [300 base], [colorants], [700 base]. An empty colorant sub-job
                // is left out.
                if (oldingreds.ColorIngredients.Count > 0)
                    job.SubJobs.Add(oldingreds);

                if (ycamount > 0)
                {
                    var newsj1 = new SubDispenseJob();
                    newsj1.ColorIngredients = new List<ColorIngredient> 
                    { 
                        new ColorIngredient {ComponentCode = job.BasePrint, DisplayComponentCode = job.BasePrint, RGB = "FFFFFF", Density = 1, PreferredAmount = ycamount }
                    };
                    job.SubJobs.Add(newsj1);
                }
            }
        }

        /// <summary>
        /// Separate the excipients and put them on the bottom.
        /// </summary>
        private void SplitExcipients(DispenseJob job)
        {
            // Ingredients whose code is listed in PrintBaseSet are treated as excipients and
            // separated from the colorants.
            var productingreds = job.SubJobs[0].ColorIngredients.Where(s => { return DispensersConfig.Instance.PrintBaseSet.Contains(s.ComponentCode); }).ToList();
            // Nothing changes when there is no excipient or when every ingredient is one, because
            // a split would leave an empty sub-job.
            if (productingreds.Count <= 0 || job.SubJobs[0].ColorIngredients.Count == productingreds.Count)
                return;

            productingreds.ForEach(s => { job.SubJobs[0].ColorIngredients.Remove(s); });
            var newsj = new SubDispenseJob();
            newsj.ColorIngredients = productingreds;
            // ExcipientSplit 1 dispenses the excipients after the colorants; any other non-zero
            // value puts them first.
            if (DispensersConfig.Instance.ExcipientSplit == 1)
            {
                job.SubJobs.Add(newsj);
            }
            else
            {
                job.SubJobs.Insert(0, newsj);
            }
        }

        /// <summary>
        /// Separate things begin with a large amount of subdivision colorants.
        /// </summary>
        private void SplitBigAmount(DispenseJob job, List<ColorIngredient> ingreds, double splitvalue)
        {
            // Recursive. Each call peels off the first (largest, since the caller sorted
            // descending) ingredient, until the remaining total fits in one sub-job.
            if (ingreds.Count <= 0) return;
            // Once the remaining total is within the limit, all remaining ingredients share one
            // sub-job. Example: ingredients 40 and 30 with a limit of 100 give one sub-job of 70.
            if (ingreds.Sum(s => { return s.PreferredAmount; }) <= splitvalue)
            {
                var sj = new SubDispenseJob();
                sj.ColorIngredients = ingreds;
                job.SubJobs.Add(sj);
                return;
            }

            var oldingred = ingreds.First();

            // Ceiling of amount divided by limit. Example: 250 with limit 100 gives 2 + 1 = 3
            // parts of 83.333 each; an ingredient of 90 gives 1 part holding the whole amount.
            int sjcount = (int)(oldingred.PreferredAmount / splitvalue) + (oldingred.PreferredAmount % splitvalue > 0 ? 1 : 0);
            double newamount = Math.Round(Math.Round(oldingred.PreferredAmount / sjcount, 6), 3);
            double newweighing = Math.Round(Math.Round(oldingred.PreferredWeighing / sjcount, 6), 3);
            for (int i = 0; i < sjcount; i++)
            {
                // The last part takes whatever rounding left over, so the parts add back to the
                // original: 250 − 2 × 83.333 = 83.334. Weight is handled the same way.
                double ina = i < sjcount - 1 ? newamount : Math.Round(Math.Round(oldingred.PreferredAmount - newamount * (sjcount - 1), 6), 3);
                double inw = i < sjcount - 1 ? newweighing : Math.Round(Math.Round(oldingred.PreferredWeighing - newweighing * (sjcount - 1), 6), 3);

                var newsj = new SubDispenseJob();
                newsj.ColorIngredients = new List<ColorIngredient> 
                { 
                    new ColorIngredient 
                    { 
                        CanisterId = oldingred.CanisterId,
                        ComponentCode = oldingred.ComponentCode,
                        DisplayComponentCode = oldingred.DisplayComponentCode,
                        RGB = oldingred.RGB, 
                        Density = oldingred.Density, 
                        PreferredAmount = ina, 
                        PreferredWeighing = inw,
                        DispensedAmount = oldingred.DispensedAmount
                    }
                };
                job.SubJobs.Add(newsj);
            }

            // IsSplitColor is set only when an ingredient really was divided; a single-part
            // ingredient leaves it unchanged.
            if (sjcount > 1)
            {
                job.IsSplitColor = true;
            }
            // Removes from the list the caller passed in; the dispatcher always passes a fresh
            // sorted copy.
            ingreds.Remove(oldingred);

            this.SplitBigAmount(job, ingreds, splitvalue);
        }

        /// <summary>
        /// Separate things begin with a large amount of subdivision colorants.
        /// </summary>
        private void SplitBigAmount(DispenseJob job, List<ColorIngredient> ingreds, int splitcount)
        {
            // Ceiling of count divided by chunk size, with the order kept. Example: 7 ingredients
            // with SplitCount 3 give sub-jobs of 3, 3 and 1.
            int sjcount = ingreds.Count / splitcount + (ingreds.Count % splitcount > 0 ? 1 : 0);
            for (int i = 0; i < sjcount; i++)
            {
                var newsj = new SubDispenseJob();
                newsj.ColorIngredients = ingreds.Skip(i * splitcount).Take(splitcount).ToList();
                job.SubJobs.Add(newsj);
            }
        }

        /// <summary>
        /// Split the job of intergrated
        /// </summary>
        private bool IntegratedSplitJob(DispenseJob job)
        {
            bool rvalue = true;
            // GroupComponents groups the job's components by dispenser code. A "" key means some
            // component has no dispenser, and the job is then refused with the job left unchanged.
            var driversdicts = driverlist.GroupComponents(job);
            rvalue = !driversdicts.ContainsKey("");//Check whether all the components have the driver code.

            // An empty grouping returns true without changing the job. Otherwise there is one
            // sub-job per dispenser, ordered by dispenser code, and the job is marked integrated
            // so JobManageThread assigns it through SetDispenserForJob.
            if (rvalue && driversdicts.Count > 0)
            {
                job.Integrated = true;
                job.SubJobs.Clear();
                foreach (var item in driversdicts.OrderBy(s => s.Key).Select(s => s.Value).ToList())
                {
                    var sj = new SubDispenseJob();
                    sj.ColorIngredients = item;
                    job.SubJobs.Add(sj);
                }
            }
            return rvalue;
        }

        /// <summary>
        /// Distributed into single color pigment task.
        /// </summary>
        private bool SplitToSingleColor(DispenseJob job, DriverController driver)
        {
            bool result = true;
            try
            {
                // The sub-jobs are copied before SubJobs is cleared, so the originals can be read
                // while new single-colour sub-jobs are added.
                var sjs = job.SubJobs.ToList();
                job.SubJobs.Clear();
                foreach (var sj in sjs)
                {
                    // Each source sub-job's ingredients are ordered by the canister
                    // DispenseOrderRule before expansion.
                    var ingreds = this.SortColorIngredients(sj.ColorIngredients, driver.DriverConfig);
                    foreach (ColorIngredient ingred in ingreds)
                    {
                        // The controller may expand one ingredient into several; each result gets
                        // its own sub-job carrying the adding-colour and punch flags of the
                        // sub-job it came from.
                        var cingreds = driver.AnalysisColorIngred(ingred);
                        cingreds.ForEach(s => {
                            var newsj = new SubDispenseJob();
                            newsj.IsAddingColor = sj.IsAddingColor;
                            newsj.PunchNeeded = sj.PunchNeeded;
                            newsj.PunchCan = sj.PunchCan;
                            newsj.ColorIngredients = new List<ColorIngredient> { s };
                            job.SubJobs.Add(newsj);
                        });
                        if (cingreds.Count > 1)
                        {
                            job.IsSplitColor = true;
                        }
                    }
                }

                // The first and last flags are set again over the whole new list, because
                // expansion changes which sub-job is first and which is last.
                for (int i = 0; i < job.SubJobs.Count; i++)
                {
                    job.SubJobs[i].IsFirstSubJob = i == 0;
                    job.SubJobs[i].IsLastSubJob = i == job.SubJobs.Count - 1;
                }
            }
            catch (Exception ex)
            {
                // Any failure returns false, and JobManageThread then skips this job for the
                // current pass.
                result = false;
                CommUtility.WriteErrorLog(ex);
            }

            return result;
        }

        /// <summary>
        /// Distributed into insufficient coloring, relevant bucket will be initialized.
        /// </summary>
        private bool SplitToNotEnough(DispenseJob djob, MaintenanceJob mjob, DispenserConfig driverconfig)
        {
            bool flag = false;
            try
            {
                // This flag picks a special path for one machine variant: a non-semiautomatic
                // double-car dispenser without multiple outjection whose model string is "AC60".
                var isdoublesimul = driverconfig.DispenserType == DispenserType.DoubleCarDispense && driverconfig.Semiautomatic == 0 && driverconfig.Canisters.MultipleOutjection == 0 && driverconfig.DispenserModel == "AC60";

                // canids starts with every canister in the adding-colour job. Canisters handled by
                // splitting are removed from it, and the rest stay in the adding job.
                var canids = mjob.CanisterIds.ToList();
                var cancongs = driverconfig.Canisters.CanisterSet.Where(s => canids.Contains(s.CanisterId)).ToList();//全部加色桶

                // For that variant the split is attempted only if some canister is still above its
                // warning level, or the job needs more colorants than there are low canisters. For
                // every other machine it is always attempted.
                if (!isdoublesimul || (cancongs.Exists(s => { return s.CurrentAmount > s.WarnLevel; }) || djob.SubJobs[0].ColorIngredients.Count > mjob.CanisterIds.Length))
                {
                    var sj = new SubDispenseJob();
                    sj.ColorIngredients = new List<ColorIngredient>();
                    foreach (var cc in cancongs)
                    {
                        // First throws if the canister's component is not in the first sub-job;
                        // the catch then returns false, so the adding-colour path is taken.
                        var ingred = djob.SubJobs[0].ColorIngredients.First(s => { return s.ComponentCode == cc.ComponentCode; });
                        // At or below the warning level, only the special variant moves the whole
                        // ingredient to the later sub-job and drops the canister from the adding
                        // job. Other machines keep the canister for adding colour.
                        if (cc.CurrentAmount <= cc.WarnLevel)
                        {
                            //One simultaneous double machine, drops to the warning value, directly from the color, do not add color.
                            if (isdoublesimul)
                            {
                                djob.SubJobs[0].ColorIngredients.Remove(ingred);
                                sj.ColorIngredients.Add(ingred);
                                canids.Remove(cc.CanisterId);
                            }
                        }
                        else
                        {
                            double newingredamount, newingredweiging;
                            // Above the warning level the ingredient is split when the machine is
                            // the special variant, or when even a full canister (MaxLevel −
                            // MinLevel) could not cover it, or when the sub-job is already marked
                            // for adding colour. Otherwise the canister stays in the adding job.
                            if (isdoublesimul || Math.Round(cc.MaxLevel - cc.MinLevel, 3) < ingred.PreferredAmount || djob.SubJobs[0].IsAddingColor)
                            {
                                // The first part dispenses what is above MinLevel now. Example:
                                // level 120, minimum 20, need 300, weight 450 gives 100 now at
                                // weight 150, and 200 later at weight 300. The later part is
                                // dispensed after colour is added.
                                newingredamount = (Math.Round(cc.CurrentAmount - cc.MinLevel, 6));
                                newingredamount = Math.Round(newingredamount, 3);

                                newingredweiging = Math.Round(Math.Round(ingred.PreferredWeighing * newingredamount / ingred.PreferredAmount, 6), 3);

                                var oldingredamount = Math.Round(Math.Round(ingred.PreferredAmount - newingredamount, 6), 3);
                                var oldingredweiging = Math.Round(Math.Round(ingred.PreferredWeighing - newingredweiging, 6), 3);

                                ingred.PreferredAmount = newingredamount;
                                ingred.PreferredWeighing = newingredweiging;

                                var newingred = ingred.DeepClone();
                                newingred.PreferredAmount = oldingredamount;
                                newingred.PreferredWeighing = oldingredweiging;

                                sj.ColorIngredients.Add(newingred);
                                canids.Remove(cc.CanisterId);

                                djob.IsSplitColor = true;
                            }
                        }
                    }

                    if (sj.ColorIngredients.Count > 0)
                    {
                        // The later portion normally goes right after the first sub-job. On
                        // semiautomatic-1 single-position double-car machines it goes after the
                        // last sub-job whose first ingredient has the same component; a missing
                        // match gives index −1 and so position 0.
                        if (isdoublesimul || driverconfig.DispenserType != DispenserType.DoubleCarDispense || driverconfig.Semiautomatic != 1 || driverconfig.SinglePosFlag != 1)
                        {
                            djob.SubJobs.Insert(1, sj);
                        }
                        else
                        {
                            var index = djob.SubJobs.FindLastIndex(s => { return s.ColorIngredients[0].ComponentCode == sj.ColorIngredients[0].ComponentCode; });
                            djob.SubJobs.Insert(index + 1, sj);
                        }

                        // Only IsLastSubJob is recomputed, because the insert may have moved the
                        // last position.
                        for (int i = 0; i < djob.SubJobs.Count; i++)
                        {
                            djob.SubJobs[i].IsLastSubJob = i == djob.SubJobs.Count - 1;
                        }
                    }

                    // The adding-colour job is edited in place to hold only the canisters that
                    // still need colour.
                    mjob.CanisterIds = canids.ToArray();
                    mjob.CanNotBack = isdoublesimul;

                    // True means every low canister was handled by splitting, so the caller starts
                    // the job without queuing any adding-colour work.
                    flag = canids.Count <= 0;
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }

            return flag;
        }

        private List<ColorIngredient> SortColorIngredients(List<ColorIngredient> coloringds, DispenserConfig driverconfig)
        {
            List<ColorIngredient> sortcolors = null;

            // Zero or one ingredient needs no ordering; the input list itself is returned.
            if (coloringds.Count <= 1)
            {
                sortcolors = coloringds;
            }
            else
            {
                switch (driverconfig.Canisters.DispenseOrderRule)
                {
                    case 0: //no sort rule
                        sortcolors = coloringds;
                        break;
                    case (int)dDispenseOrderRule.MaxFirst:
                    case (int)dDispenseOrderRule.MaxLast:
                        // MaxFirst and MaxLast move the first ingredient with the largest amount
                        // to the front or the back. They change the input list in place, so the
                        // caller's list is reordered too.
                        var maxingred = coloringds.First(s => s.PreferredAmount == coloringds.Max(c => c.PreferredAmount));
                        coloringds.Remove(maxingred);
                        sortcolors = coloringds;
                        if (driverconfig.Canisters.DispenseOrderRule == (int)dDispenseOrderRule.MaxFirst)
                        {
                            sortcolors.Insert(0, maxingred);
                        }
                        else
                        {
                            sortcolors.Add(maxingred);
                        }
                        break;
                    case (int)dDispenseOrderRule.DescSort:
                        // The descending and ascending rules return new sorted lists and leave the
                        // input list as it was.
                        sortcolors = coloringds.OrderByDescending(s => s.PreferredAmount).ToList();
                        break;
                    case (int)dDispenseOrderRule.AscSort:
                        sortcolors = coloringds.OrderBy(s => s.PreferredAmount).ToList();
                        break;
                    default:
                        sortcolors = coloringds;
                        break;
                }
            }

            return sortcolors;
        }

        private int[] SortCanisterIds(int[] scids, DispenserConfig driverconfig)
        {
            var result = scids;

            // Only double-car machines with multiple outjection and semiautomatic 0 or 2 are
            // reordered; for all others the ids come back unchanged.
            if (driverconfig.DispenserType == DispenserType.DoubleCarDispense && driverconfig.Canisters.MultipleOutjection == 1)
            {
                if (driverconfig.Semiautomatic == 0 || driverconfig.Semiautomatic == 2)
                {
                    // Canister ids fall into three equal ranges of PosCount / 3 and are
                    // interleaved one from each range. Example: PosCount 30 gives ranges up to 10,
                    // 20 and above; ids [1,2,11,21,22] become [1,11,21,2,22].
                    var poscount = driverconfig.PosCount / 3;
                    var poscanids1 = new List<int>();
                    var poscanids2 = new List<int>();
                    var poscanids3 = new List<int>();

                    foreach (var item in scids)
                    {
                        if (item <= poscount)
                        {
                            poscanids1.Add(item);
                        }
                        else if (item <= 2 * poscount)
                        {
                            poscanids2.Add(item);
                        }
                        else
                        {
                            poscanids3.Add(item);
                        }
                    }

                    var jdgcount = Math.Max(Math.Max(poscanids1.Count, poscanids2.Count), poscanids3.Count);
                    var index = -1;
                    for (int i = 0; i < jdgcount; i++)
                    {
                        // The output is written back into the input array, since result refers to
                        // scids. The caller's array is therefore reordered too.
                        if (i < poscanids1.Count) result[++index] = poscanids1[i];
                        if (i < poscanids2.Count) result[++index] = poscanids2[i];
                        if (i < poscanids3.Count) result[++index] = poscanids3[i];
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Handling of automatic cans for multiple simultaneous machines
        /// </summary>
        private Dictionary<CanisterConfig, double> AssignColorsForAU(Dictionary<string, string> dict, DispenserConfig driverconfig, bool isunique, out bool hasdisabled)
        {
            // The dictionary maps a colorant code to "name#rgb#density" with an optional fourth
            // field holding the first canister id to search from. The result lists newly assigned
            // canisters with amount 0, for resetting levels.
            hasdisabled = false;
            var result = new Dictionary<CanisterConfig, double>();

            foreach (var kvp in dict)
            {
                var info = " : [ " + kvp.Key + " | " + kvp.Value + " ]";

                try
                {
                    #region 先更新已经分配的色浆
                    if (string.IsNullOrEmpty(kvp.Key))
                    {
                        CommUtility.WriteSystemLog("Assign Colors Error -> Data format error" + info);
                        continue;
                    }

                    // Any field missing from the value throws an index error. It is caught per
                    // entry and logged as a format error, and the remaining entries continue.
                    var contents = kvp.Value.Split(new char[] { '#' });
                    // Canisters already holding this colorant get their name, colour and density
                    // refreshed. In unique mode that ends the entry; otherwise one more free
                    // canister is also assigned below.
                    if (driverconfig.Canisters.CanisterSet.Exists(s => s.ComponentCode == kvp.Key))
                    {
                        foreach (var canister in driverconfig.Canisters.CanisterSet.Where(s => { return s.ComponentCode == kvp.Key; }).ToList())
                        {
                            canister.ComponentName = contents[0];
                            canister.ComponentRGB = contents[1];
                            canister.ComponentDensity = LanguageLocal.ConvertStringToDoubleWithEn(contents[2], -1);

                            CommUtility.WriteSystemLog("Assign Colors Success -> Update the canister's colors info succeed(" + canister.CanisterId + ")" + info);
                        }

                        if (isunique) continue;
                    }
                    #endregion

                    #region 查找未分配的色浆桶
                    // Search starts at canister id 1 unless a start id is given; a non-numeric
                    // start id throws and is logged per entry.
                    var startcanid = contents.Length > 3 ? int.Parse(contents[3]) : 1;
                    // A free canister is one that is disabled or has no component code; the first
                    // one at or after the start id is taken.
                    var freecanister = driverconfig.Canisters.CanisterSet.FirstOrDefault(s => s.CanisterId >= startcanid && (s.Disabled == 1 || string.IsNullOrEmpty(s.ComponentCode)));
                    if (freecanister != null)
                    {
                        // Re-enabling a disabled canister is recorded, so the caller knows to
                        // queue a parameter-write job.
                        if (freecanister.Disabled == 1) hasdisabled = true;

                        freecanister.Disabled = 0;
                        freecanister.ComponentCode = kvp.Key;
                        freecanister.ComponentName = contents[0];
                        freecanister.ComponentRGB = contents[1];
                        freecanister.ComponentDensity = LanguageLocal.ConvertStringToDoubleWithEn(contents[2], -1);
                        result.Add(freecanister, 0);

                        CommUtility.WriteSystemLog("Assign Colors Success -> The canister assign color succeed (" + freecanister.CanisterId + ")" + info);
                    }
                    else
                    {
                        CommUtility.WriteSystemLog("Assign Colors Failed -> There is no free color paste barrel" + info);
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    CommUtility.WriteSystemLog("Assign Colors Error -> Data format error" + info);
                    CommUtility.WriteErrorLog(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Processing of manual cans for multiple simultaneous machines
        /// </summary>
        private Dictionary<CanisterConfig, double> AssignColorsForDF(Dictionary<string, string> dict, DispenserConfig driverconfig, bool isforced, out bool hasdisabled)
        {
            // Keys are canister ids; values are "code#name#rgb#density". A key that is not a
            // number throws, and the catch logs that entry and skips it.
            hasdisabled = false;
            var result = new Dictionary<CanisterConfig, double>();

            foreach (var kvp in dict)
            {
                var info = " : [ " + kvp.Key + " | " + kvp.Value + " ]";

                try
                {
                    var canid = int.Parse(kvp.Key);
                    var canister = driverconfig.Canisters.CanisterSet.FirstOrDefault(s => s.CanisterId == canid);
                    if (canister == null)
                    {
                        CommUtility.WriteSystemLog("Assign Colors Error -> The canister is not exit" + info);
                        continue;
                    }

                    var contents = kvp.Value.Split(new char[] { '#' });

                    // An empty colorant code is refused for that canister, and the loop moves on.
                    if (string.IsNullOrEmpty(contents[0]))
                    {
                        CommUtility.WriteSystemLog("Assign Colors Error -> Data format error" + info);
                        continue;
                    }

                    // An enabled canister with a code is already assigned. A different code is
                    // replaced only in forced mode, and the old assignment is logged first. The
                    // same code only refreshes name, colour and density and is not added to the
                    // result, so its level is kept.
                    if (canister.Disabled == 0 && !string.IsNullOrEmpty(canister.ComponentCode))
                    {
                        if (canister.ComponentCode != contents[0])
                        {
                            //It has been allocated and needs to be reassigned
                            if (!isforced)
                            {
                                CommUtility.WriteSystemLog("Assign Colors Error -> The canister has been allocated" + info);
                                continue;
                            }

                            var oldinfo = " : [ " + canister.CanisterId + " | " + canister.ComponentCode + "#" + canister.ComponentName + "#" + canister.ComponentRGB + "#" + canister.ComponentDensity + "#" + canister.CurrentAmount + " ]";
                            canister.ComponentCode = contents[0];
                            canister.ComponentName = contents[1];
                            canister.ComponentRGB = contents[2];
                            canister.ComponentDensity = LanguageLocal.ConvertStringToDoubleWithEn(contents[3], -1);
                            result.Add(canister, 0);

                            CommUtility.WriteSystemLog("The canister old assign info" + oldinfo);
                            CommUtility.WriteSystemLog("Assign Colors Success -> The canister reallocation color succeed" + info);
                        }
                        else // The name of the color pigment is the same.
                        {
                            canister.ComponentName = contents[1];
                            canister.ComponentRGB = contents[2];
                            canister.ComponentDensity = LanguageLocal.ConvertStringToDoubleWithEn(contents[3], -1);
                            CommUtility.WriteSystemLog("Assign Colors Success -> Update the canister's colors info succeed" + info);
                        }
                    }
                    else
                    {
                        // A disabled or empty canister is enabled and assigned. A re-enabled
                        // disabled one sets hasdisabled, and the canister goes into the result so
                        // its level is reset to 0.
                        if (canister.Disabled == 1) hasdisabled = true;

                        canister.Disabled = 0;
                        canister.ComponentCode = contents[0];
                        canister.ComponentName = contents[1];
                        canister.ComponentRGB = contents[2];
                        canister.ComponentDensity = LanguageLocal.ConvertStringToDoubleWithEn(contents[3], -1);
                        result.Add(canister, 0);
                        CommUtility.WriteSystemLog("Assign Colors Success -> The canister assign color succeed" + info);
                    }
                }
                catch (Exception ex)
                {
                    CommUtility.WriteSystemLog("Assign Colors Error -> Data format error" + info);
                    CommUtility.WriteErrorLog(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Update the color paste.
        /// </summary>
        private void UpdateColorPastes(Dictionary<string, string> dict, DispenserConfig driverconfig)
        {
            // Keys are colorant codes; values are "name#rgb#density", where an empty field leaves
            // that property as it was.
            foreach (var kvp in dict)
            {
                var info = " : [ " + kvp.Key + " | " + kvp.Value + " ]";

                try
                {
                    var cancongs = driverconfig.Canisters.CanisterSet.Where(s => s.ComponentCode == kvp.Key).ToList();
                    // Codes not assigned to any canister, and empty codes, are logged and skipped.
                    if (cancongs.Count <= 0 || string.IsNullOrEmpty(kvp.Key))
                    {
                        CommUtility.WriteSystemLog("Update Color Pastes Error -> Undistributed barrels of this colorant" + info);
                        continue;
                    }

                    var contents = kvp.Value.Split(new char[] { '#' });
                    foreach (var canister in cancongs)
                    {
                        if (!string.IsNullOrEmpty(contents[0]))
                        {
                            canister.ComponentName = contents[0];
                            // A value with fewer fields stops after the last field given for this
                            // canister. An entry whose only field is empty reaches contents[1] and
                            // is logged as a format error.
                            if (contents.Length <= 1) continue;
                        }

                        if (!string.IsNullOrEmpty(contents[1]))
                        {
                            canister.ComponentRGB = contents[1];
                            if (contents.Length <= 2) continue;
                        }

                        if (!string.IsNullOrEmpty(contents[2]))
                        {
                            canister.ComponentDensity = LanguageLocal.ConvertStringToDoubleWithEn(contents[2], -1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommUtility.WriteSystemLog("Update Color Pastes Error -> Data format error" + info);
                    CommUtility.WriteErrorLog(ex);
                }
            }

            // Saved once after all entries, even if every entry failed.
            driverconfig.Canisters.SaveConfig();
        }
        #endregion

        #region 操作数据库日志
        /// <summary>
        /// Input the log of equipment - canned operation.
        /// </summary>
        private void InputAddingColorLog(string dispensercode, double addamount, CanisterConfig canister)
        {
            try
            {
                // One LogEntry, built on first use from DriverConfigPath, is shared by all logging
                // and cache-table methods in this class.
                if (this.logentry == null) this.logentry = new LogEntry(Configuration.DriverConfigPath);

                string losecode = string.Empty;
                // A lot code is recorded only when ShowLotCode is 1 and a refill entry exists for
                // this colorant; otherwise it stays empty.
                if (DispensersConfig.Instance.ShowLotCode == 1)
                {
                    var losecodeconfig = DispensersConfig.Instance.RefillLotCodeSet.FirstOrDefault(s => s.ColorantCode == canister.ComponentCode);
                    if (losecodeconfig != null) losecode = losecodeconfig.LotCode;
                }

                // Id is 0 and the time is the local clock at logging, not the time colour was
                // actually added.
                var log = new AddingColorLog
                {
                    Id = 0,
                    DispenserCode = dispensercode,
                    CanisterId = canister.CanisterId,
                    ColorantsCode = canister.ComponentCode,
                    AddingAmount = addamount,
                    LotCode = losecode,
                    InputDate = DateTime.Now,
                    Remarks = "",
                };

                this.logentry.InputAddingColor(log);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Inbound alloy and clean up.
        /// </summary>
        private void InputPumpPurgeLog(string dispensercode, PurgeAnalysisInfo purgeinfo)
        {
            try
            {
                if (this.logentry == null) this.logentry = new LogEntry(Configuration.DriverConfigPath);

                // A purge record uses the canister and channel from the controller's analysis; the
                // colorant code is stored empty.
                var log = new PumpPurgeLog
                {
                    Id = 0,
                    DispenserCode = dispensercode,
                    CanisterId = purgeinfo.CanisterId,
                    PumpId = purgeinfo.ChannelId,
                    ColorantsCode = "",
                    PurgeAmount = purgeinfo.PurgeAmount,
                    InputDate = DateTime.Now,
                    Remarks = "",
                };

                this.logentry.InputPumpPurge(log);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Inbound circulation log.
        /// </summary>
        private void InputBackFlowLog(string dispensercode, int canisterid, int times)
        {
            try
            {
                if (this.logentry == null) this.logentry = new LogEntry(Configuration.DriverConfigPath);

                // One record per canister; times is the dispenser's configured recirculation
                // count, passed in by the job-done handler.
                var log = new BackFlowLog
                {
                    Id = 0,
                    DispenserCode = dispensercode,
                    CanisterId = canisterid,
                    BFTimes = times,
                    InputDate = DateTime.Now,
                    Remarks = "",
                };

                this.logentry.InputBackFlow(log);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Input the log of step motor.
        /// </summary>
        private void InputStepMotorTimesLog(string dispensercode, int stepmotorid, int times)
        {
            try
            {
                if (this.logentry == null) this.logentry = new LogEntry(Configuration.DriverConfigPath);

                // Stores a run count per step motor, as uploaded by the controller with ParamsType
                // 1.
                var log = new StepMotorTimesLog
                {
                    Id = 0,
                    DispenserCode = dispensercode,
                    StepMotorId = stepmotorid,
                    RunTimes = times,
                };

                this.logentry.InputStepMotorTimes(log);
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }
        #endregion

        #region 操作数据库缓冲任务
        /// <summary>
        /// Update the database of cache jobs.
        /// </summary>
        private void DoCacheJobDB(CacheTask task)
        {
            try
            {
                if (this.logentry == null) this.logentry = new LogEntry(Configuration.DriverConfigPath);

                //Do cache job db task.
                switch (task.TaskType)
                {
                    // The three task types used across this class: 0 inserts a serialized waiting
                    // job, 1 deletes one job by id, 2 empties the table.
                    case 0: this.logentry.InputCacheDriverJob(task.JobId, task.ObjData); break;
                    case 1: this.logentry.RemoveCacheDriverJob(task.JobId); break;
                    case 2: this.logentry.ClearCacheDriverJobs(); break;
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Read the count of cache jobs.
        /// </summary>
        private int LoadCacheJobCount()
        {
            // Returns 0 when the read fails, which CheckReminds treats as "nothing cached".
            int result = 0;
            try
            {
                if (this.logentry == null) this.logentry = new LogEntry(Configuration.DriverConfigPath);

                result = this.logentry.GetCacheJobCount();
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }

        /// <summary>
        /// Read all the cache jobs and clear them.
        /// </summary>
        private List<DispenseJob> LoadAndClearCacheJob(bool onlyclear)
        {
            var result = new List<DispenseJob>();
            try
            {
                // When only clearing, the database is not read at all and an empty list is
                // returned.
                if (!onlyclear)
                {
                    if (this.logentry == null) this.logentry = new LogEntry(Configuration.DriverConfigPath);

                    var jobdatas = this.logentry.GetCacheDriverJobs();
                    foreach (var jobdata in jobdatas)
                    {
                        // Each row is deserialized back into a DispenseJob; one bad row throws and
                        // ends loading, keeping the jobs already read.
                        result.Add(jobdata.Deserialize<DispenseJob>());
                    }
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }

            //Clear cache tables.
            this.WriteQueue(new CacheTask() { TaskType = 2 });

            return result;
        }

        /// <summary>
        /// Check whether there are some object in the queue.
        /// </summary>
        private bool CheckQueue()
        {
            lock (lockobj)
            {
                // Read under the same lock as the writers, so the count is consistent with enqueue
                // and dequeue.
                return this.cachetaskqueue.Count > 0;
            }
        }

        /// <summary>
        /// Write a cache job object.
        /// </summary>
        private void WriteQueue(CacheTask task)
        {
            lock (lockobj)
            {
                // Callers on any thread share this queue. It exists only after InitJobManage has
                // run with caching on.
                this.cachetaskqueue.Enqueue(task);
            }
        }

        /// <summary>
        /// Read a cache job object.
        /// </summary>
        private CacheTask ReadQueue()
        {
            lock (lockobj)
            {
                // Only ThreadAction dequeues, and only after CheckQueue saw an item. The single
                // consumer thread is what keeps the table in queue order.
                return this.cachetaskqueue.Dequeue();
            }
        }
        #endregion

        #region 线程-任务管理
        /// <summary>
        /// Put driver job in the threads.
        /// </summary>
        private void ThreadAction()
        {
            // Runs only while jobthreadstate is true. When a shutdown clears it, tasks still
            // queued are not written.
            while (this.jobthreadstate)
            {
                try
                {
                    if (!this.CheckQueue())
                    {
                        // An empty queue is polled again every 10 ms.
                        Thread.Sleep(10);
                        continue;
                    }

                    var task = this.ReadQueue();
                    // Exceptions from writing are logged inside DoCacheJobDB; the empty catch
                    // around it keeps the loop alive on anything else.
                    this.DoCacheJobDB(task);
                }
                catch { }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Add a distribution job.
        /// </summary>
        private void AddDriverJob(DispenseJob[] jobs)
        {
            // Each job goes into the list at Primary priority. With caching on, its serialized
            // form is queued for insertion; JobBegin queues the delete when the job starts.
            foreach (var job in jobs)
            {
                this.driverjoblist.AddDispenseJob(job, JobPriority.Primary);

                //Add in jobs to db.
                if (DispensersConfig.Instance.CacheDispenseJob == 1)
                {
                    this.WriteQueue(new CacheTask() { TaskType = 0, JobId = job.JobId, ObjData = job.Serialize() });
                }
            }
        }

        /// <summary>
        /// Create a Adding-color job.
        /// </summary>
        private void AddAddingColorJob(MaintenanceJob job, bool isall)
        {
            // An unknown dispenser code makes the indexer throw; inside AddMaintenanceJob's action
            // that ends the request without an event.
            var driver = this.driverlist.DispenserDict[job.DispenserCode];
            // With no ids given, the controller chooses the canisters that need colour; isall is
            // passed through unchanged.
            if (job.CanisterIds == null || job.CanisterIds.Length == 0) job.CanisterIds = driver.GetNeedAddingCanisters(isall).ToArray();

            // One job covers all canisters for a single canister, for the simultaneous machine
            // types, and for semiautomatic 1 or 2 double-car machines. Other machines get one job
            // per canister.
            if (job.CanisterIds.Length <= 1 ||
                driver.DriverConfig.DispenserType == DispenserType.SingleSimultDispense ||
                driver.DriverConfig.DispenserType == DispenserType.DoubleSimultDispense ||
                driver.DriverConfig.DispenserType == DispenserType.DiffSimultDispense ||
                driver.DriverConfig.DispenserType == DispenserType.MixedSimultDispense ||
                (driver.DriverConfig.DispenserType == DispenserType.DoubleCarDispense && (driver.DriverConfig.Semiautomatic == 1 || driver.DriverConfig.Semiautomatic == 2))
                )
            {
                this.driverjoblist.AddAddingColorJob(job, JobPriority.Tertiary);
            }
            else
            {
                var canids = job.CanisterIds;
                // The original values are kept before the first job is narrowed to one canister.
                var cannotback = job.CanNotBack;

                job.CanNotBack = false;
                job.CanisterIds = new int[] { canids[0] };
                this.driverjoblist.AddAddingColorJob(job, JobPriority.Tertiary);

                // Follow-up jobs copy only the code, type, CanOutside and CanisterIds; CanNotBack
                // goes only to the last one. Example: ids [3,7,9] with CanNotBack true give [3]
                // false, [7] false, [9] true.
                for (int i = 1; i < canids.Length; i++)
                {
                    var nextjob = new MaintenanceJob()
                    {
                        DispenserCode = job.DispenserCode,
                        JobType = job.JobType,
                        CanOutside = job.CanOutside,
                        CanNotBack = cannotback && (i + 1 == canids.Length),
                        CanisterIds = new int[] { canids[i] },
                    };

                    this.driverjoblist.AddAddingColorJob(nextjob, JobPriority.Tertiary);
                }
            }
        }

        /// <summary>
        /// Create a cleaning job
        /// </summary>
        private void AddPurgeJob(MaintenanceJob job)
        {
            var driver = this.driverlist.DispenserDict[job.DispenserCode];
            switch (job.JobType)
            {
                // AllPurge uses every purgeable canister, and SmartPurge asks the controller for
                // its smart selection. Any given ids are replaced in both cases.
                case JobType.AllPurge:
                    job.CanisterIds = driver.GetCanPugureCanisters(false);
                    break;

                case JobType.SmartPurge:
                    job.CanisterIds = driver.GetCanPugureCanisters(true);
                    break;

                case JobType.PartPurge:
                case JobType.SinglePurge:
                    var cids = driver.GetCanPugureCanisters(false);
                    // Part and single purges keep only requested ids that are purgeable, in the
                    // controller's order. Requested ids that cannot be purged are dropped
                    // silently.
                    job.CanisterIds = cids.Where(s => job.CanisterIds.Contains(s)).ToArray();
                    break;
                default:
                    break;
            }

            // With PurgeGroupCount 0 or below, only an empty id list fits in one job; any ids go
            // to the grouped branch with a group size of 32.
            if (job.CanisterIds.Length <= driver.DriverConfig.PurgeGroupCount)
            {
                this.driverjoblist.AddPurgeJob(job, JobPriority.Primary);
            }
            else
            {
                var canids = job.CanisterIds;
                var purgecount = driver.DriverConfig.PurgeGroupCount <= 0 ? 32 : driver.DriverConfig.PurgeGroupCount;

                // Ceiling of count divided by group size. Example: 70 ids with groups of 32 give
                // jobs of 32, 32 and 6.
                var jobcount = (canids.Length / purgecount) + (canids.Length % purgecount > 0 ? 1 : 0);
                job.CanisterIds = canids.Take(purgecount).ToArray();
                this.driverjoblist.AddPurgeJob(job, JobPriority.Primary);

                for (int i = 1; i < jobcount; i++)
                {
                    // Follow-up jobs copy only the code, type and canister ids; other settings on
                    // the submitted job stay on the first job only.
                    var nextjob = new MaintenanceJob()
                    {
                        DispenserCode = job.DispenserCode,
                        JobType = job.JobType,
                        CanisterIds = canids.Skip(purgecount * i).Take(purgecount).ToArray(),
                    };

                    this.driverjoblist.AddPurgeJob(nextjob, JobPriority.Primary);
                }
            }
        }

        /// <summary>
        /// Create Backing job
        /// </summary>
        private void AddBackFlowJob(MaintenanceJob job)
        {
            var driver = this.driverlist.DispenserDict[job.DispenserCode];
            // A null id list becomes empty so that the length checks below work.
            job.CanisterIds = job.CanisterIds ?? new int[0];

            // An empty list means every enabled canister, except on semiautomatic-1 double-car
            // machines, where it stays empty and is queued as one job.
            if (job.CanisterIds.Length == 0 && (driver.DriverConfig.DispenserType != DispenserType.DoubleCarDispense || driver.DriverConfig.Semiautomatic != 1))
                job.CanisterIds = driver.DriverConfig.Canisters.CanisterSet.Where(s => s.Disabled != 1).Select(s => s.CanisterId).ToArray();

            if (job.CanisterIds.Length <= driver.DriverConfig.BackFlowGroupCount)
            {
                this.driverjoblist.AddBackFlowJob(job, JobPriority.Primary);
            }
            else
            {
                // Ids are interleaved by SortCanisterIds only when splitting, so each group of
                // flowcount draws from different position ranges.
                var canids = this.SortCanisterIds(job.CanisterIds, driver.DriverConfig);
                // Falls back to 4 per job when BackFlowGroupCount is 0 or below. Example: 10 ids
                // give jobs of 4, 4 and 2.
                var flowcount = driver.DriverConfig.BackFlowGroupCount <= 0 ? 4 : driver.DriverConfig.BackFlowGroupCount;

                var jobcount = (canids.Length / flowcount) + (canids.Length % flowcount > 0 ? 1 : 0);
                job.CanisterIds = canids.Take(flowcount).ToArray();
                this.driverjoblist.AddBackFlowJob(job, JobPriority.Primary);

                for (int i = 1; i < jobcount; i++)
                {
                    var nextjob = new MaintenanceJob()
                    {
                        DispenserCode = job.DispenserCode,
                        JobType = job.JobType,
                        CanisterIds = canids.Skip(flowcount * i).Take(flowcount).ToArray(),
                    };

                    this.driverjoblist.AddBackFlowJob(nextjob, JobPriority.Primary);
                }
            }
        }

        /// <summary>
        /// Create the ventilation.
        /// </summary>
        private void AddExhaustAirJob(MaintenanceJob job)
        {
            // With no ids given, every enabled canister is used.
            if (job.CanisterIds == null || job.CanisterIds.Length == 0)
            {
                var driver = this.driverlist.DispenserDict[job.DispenserCode];
                job.CanisterIds = driver.DriverConfig.Canisters.CanisterSet.Where(s => s.Disabled != 1).Select(s => s.CanisterId).ToArray();
            }

            // SplitExhaustAirJob 1 queues one job per canister, each copying ExhaustAirTimes;
            // otherwise one job covers all.
            if (DispensersConfig.Instance.SplitExhaustAirJob == 1)
            {
                if (job.CanisterIds.Length <= 1)
                {
                    this.driverjoblist.AddExhaustAirJob(job, JobPriority.Primary);
                }
                else
                {
                    var canids = job.CanisterIds;
                    job.CanisterIds = new int[] { canids[0] };
                    this.driverjoblist.AddExhaustAirJob(job, JobPriority.Primary);

                    for (int i = 1; i < canids.Length; i++)
                    {
                        var nextjob = new MaintenanceJob()
                        {
                            DispenserCode = job.DispenserCode,
                            JobType = job.JobType,
                            ExhaustAirTimes = job.ExhaustAirTimes,
                            CanisterIds = new int[] { canids[i] },
                        };

                        this.driverjoblist.AddExhaustAirJob(nextjob, JobPriority.Primary);
                    }
                }
            }
            else
            {
                this.driverjoblist.AddExhaustAirJob(job, JobPriority.Primary);
            }
        }

        /// <summary>
        /// Create inner ventilation.
        /// </summary>
        private void AddInnerExhaustAirJob(MaintenanceJob job)
        {
            if (job.CanisterIds == null || job.CanisterIds.Length == 0)
            {
                var driver = this.driverlist.DispenserDict[job.DispenserCode];
                job.CanisterIds = driver.DriverConfig.Canisters.CanisterSet.Where(s => s.Disabled != 1).Select(s => s.CanisterId).ToArray();
            }

            // Inner exhaust always uses fixed groups of 4 canisters. Example: 9 ids give jobs of
            // 4, 4 and 1.
            if (job.CanisterIds.Length <= 4)
            {
                this.driverjoblist.AddInnerExhaustAirJob(job, JobPriority.Primary);
            }
            else
            {
                var canids = job.CanisterIds;
                var jobcount = (canids.Length / 4) + (canids.Length % 4 > 0 ? 1 : 0);
                job.CanisterIds = canids.Take(4).ToArray();
                this.driverjoblist.AddInnerExhaustAirJob(job, JobPriority.Primary);

                for (int i = 1; i < jobcount; i++)
                {
                    var nextjob = new MaintenanceJob()
                    {
                        DispenserCode = job.DispenserCode,
                        JobType = job.JobType,
                        CanisterIds = canids.Skip(4 * i).Take(4).ToArray(),
                    };

                    this.driverjoblist.AddInnerExhaustAirJob(nextjob, JobPriority.Primary);
                }
            }
        }

        /// <summary>
        /// Create a washing job.
        /// </summary>
        private void AddCleanNozzleJob(MaintenanceJob job)
        {
            // No default ids here: CanisterIds must be set by the caller, and each canister gets
            // its own job.
            if (job.CanisterIds.Length <= 1)
            {
                this.driverjoblist.AddCleanNozzleJob(job, JobPriority.Primary);
            }
            else
            {
                var canids = job.CanisterIds;
                job.CanisterIds = new int[] { canids[0] };
                this.driverjoblist.AddCleanNozzleJob(job, JobPriority.Primary);

                for (int i = 1; i < canids.Length; i++)
                {
                    var nextjob = new MaintenanceJob()
                    {
                        DispenserCode = job.DispenserCode,
                        JobType = job.JobType,
                        CanisterIds = new int[] { canids[i] },
                    };

                    this.driverjoblist.AddCleanNozzleJob(nextjob, JobPriority.Primary);
                }
            }
        }

        /// <summary>
        /// Quick cleaning operation
        /// </summary>
        private void AddRushCleansingJob(MaintenanceJob job)
        {
            // One job per canister at Tertiary priority; follow-up jobs copy OffsetFlag.
            if (job.CanisterIds.Length <= 1)
            {
                this.driverjoblist.AddRushCleansingJob(job, JobPriority.Tertiary);
            }
            else
            {
                var canids = job.CanisterIds;
                job.CanisterIds = new int[] { canids[0] };
                this.driverjoblist.AddRushCleansingJob(job, JobPriority.Tertiary);

                for (int i = 1; i < canids.Length; i++)
                {
                    var nextjob = new MaintenanceJob()
                    {
                        DispenserCode = job.DispenserCode,
                        JobType = job.JobType,
                        OffsetFlag = job.OffsetFlag,
                        CanisterIds = new int[] { canids[i] },
                    };

                    this.driverjoblist.AddRushCleansingJob(nextjob, JobPriority.Tertiary);
                }
            }
        }

        /// <summary>
        /// Create a Repair valve job.
        /// </summary>
        private void AddRepairValveJob(string drivercode, int canisterid)
        {
            // Used by driver_DriverJobDone when a failed job reports a canister id. The job goes
            // in at Quartus priority.
            var job = new MaintenanceJob() { ClientId = "", DispenserCode = drivercode, JobType = JobType.RepairValve, CanisterIds = new int[] { canisterid } };
            this.driverjoblist.AddRepairValveJob(job, JobPriority.Quartus);
        }

        private void CheckAddCloseHumidorJob(string dispensercode)
        {
            // An unknown code makes the indexer throw, which the AddDispenseJob catch logs. The
            // close job is queued only for humidor-equipped simultaneous dispenser types.
            var driverconfig = this.driverlist.DispenserDict[dispensercode].DriverConfig;

            if (driverconfig.Humidor == 1 && (driverconfig.DispenserType == DispenserType.SingleSimultDispense || driverconfig.DispenserType == DispenserType.DoubleSimultDispense || driverconfig.DispenserType == DispenserType.DiffSimultDispense || driverconfig.DispenserType == DispenserType.MixedSimultDispense))
            {
                var job = new MaintenanceJob() { ClientId = "", DispenserCode = dispensercode, JobType = JobType.CloseHumidor };
                this.driverjoblist.AddCloseHumidorJob(job, JobPriority.Primary);
            }
        }

        private void CheckAddWriteParamJob(DispenserConfig driverconfig)
        {
            // Parameter writes are needed for the two sequence-pair types, or for double-car
            // machines that are not semiautomatic 1 and not the semiautomatic-0 variant without
            // multiple outjection.
            var issequencepair = driverconfig.DispenserType == DispenserType.DoubleSequenceDispense || driverconfig.DispenserType == DispenserType.DiffSequenceDispense;
            var isdoublecarwithparams = driverconfig.DispenserType == DispenserType.DoubleCarDispense && driverconfig.Semiautomatic != 1 && !(driverconfig.Semiautomatic == 0 && driverconfig.Canisters.MultipleOutjection == 0);

            if (!issequencepair && !isdoublecarwithparams)
            {
                CommUtility.WriteSystemLog("It is not need writting enable status SCM params for [" + driverconfig.DispenserCode + "]");
                return;
            }

            var job = new DriverParamJob() { ClientId = "", DispenserCode = driverconfig.DispenserCode, JobType = JobType.WriteDriverParam };
            job.SequenceParams = new SequenceDriverParams();
            // Builds the position enable data from the canister configuration and queues it at
            // Primary priority; on success driver_DriverJobDone shows a restart notice outside
            // service-temp mode.
            job.SequenceParams.PosEnableInfos = CommUtility.BuildPosEnableInfos(driverconfig);
            this.driverjoblist.AddWriteDriverParamJob(job, JobPriority.Primary);
        }
        
        #region Eexection
        #region 创建线程用于处理任务
        /// <summary>
        /// Processing job queue thread.
        /// </summary>
        private void JobManageThread()
        {
            // Runs while jobthreadstate is true, which InitJobManage sets and a successful
            // shutdown clears.
            while (this.jobthreadstate)
            {
                try
                {
                    // Sleeping at the top of every pass, including after a skip, keeps the loop to
                    // at most one pass every 200 ms.
                    Thread.Sleep(200);
                    // Skips the pass when no job is ready to run or every dispenser reports busy.
                    if (this.driverjoblist.NoPerDoJob || this.driverlist.AllDriverIsBusy)
                    {
                        continue;
                    }

                    // The flag tells JobList whether several dispensers can receive jobs in one
                    // pass.
                    var preworkjobs = this.driverjoblist.GetNextJobs(DispensersConfig.Instance.MultiDispense == 1);
                    foreach (var preworkjob in preworkjobs)
                    {
                        if (preworkjob.JobType == JobType.Dispense || preworkjob.JobType == JobType.MDispense)
                        {
                            var djob = preworkjob as DispenseJob;
                            // Jobs without a dispenser, and integrated jobs, get one chosen by
                            // SetDispenserForJob. A false result leaves the job queued for a later
                            // pass.
                            if (string.IsNullOrEmpty(djob.DispenserCode) || djob.Integrated)
                            {
                                if (!this.driverlist.SetDispenserForJob(djob))
                                    continue;
                            }
                            else
                            {
                                // When CheckDriverBusy returns false, the job is left for a later
                                // pass; true lets it go ahead.
                                if (!this.driverlist.CheckDriverBusy(djob.DispenserCode))
                                    continue;
                            }

                            //Single double machine case 1.0(Disbursement of the task and then allocation between the two halves to mix pigments).
                            var driver = this.driverlist.DispenserDict[djob.DispenserCode];

                            #region single-color splitting of the plant chit machine dispensing or discharging products.
                            // On semiautomatic-1 single-position double-car machines each colorant
                            // gets its own sub-job. The split runs only while the first sub-job
                            // carries IsFirstSubJob.
                            if (driver.DriverConfig.SinglePosFlag == 1 && driver.DriverConfig.Semiautomatic == 1 && driver.DriverConfig.DispenserType == DispenserType.DoubleCarDispense)
                            {
                                if (djob.SubJobs[0].IsFirstSubJob) //It's important to do this. isfristjob and other properties are marked separately.
                                {
                                    if (!this.SplitToSingleColor(djob, driver))
                                    {
                                        continue;
                                    }
                                }
                            }
                            #endregion

                            #region Color judgment paint is added.
                            // The colour-level check runs only outside service-temp mode, outside
                            // interface mode, and for Dispense jobs.
                            if (Configuration.IsServiceTmpConfig == false && DispensersConfig.Instance.IsInterface == 0 && preworkjob.JobType != JobType.MDispense)
                            {
                                MaintenanceJob checkjob = null;
                                // With NotEnoughSplit the job starts at once if nothing needs
                                // colour, or if SplitToNotEnough handled every low canister;
                                // otherwise the narrowed adding job carries on to the check below.
                                if (DispensersConfig.Instance.CheckColorBeforeDispense == 1 && driver.DriverConfig.Canisters.NotEnoughSplit == 1)//When the paint is not allowed, the pigment will be deducted and filled.
                                {
                                    checkjob = driver.CheckIsNeedAddingColor(djob);
                                    if (checkjob == null || this.SplitToNotEnough(djob, checkjob, driver.DriverConfig))//Nothing to add, or the insufficient colorants have been split off completely.
                                    {
                                        this.JobBegin(preworkjob);
                                        continue;
                                    }
                                }

                                // Each job is checked only once: the IsAddingColor flag is set
                                // before any prompt, so a later pass starts the job without
                                // checking again.
                                if (DispensersConfig.Instance.CheckColorBeforeDispense == 1 && djob.SubJobs[0].IsAddingColor == false)
                                {
                                    if (checkjob == null) checkjob = driver.CheckIsNeedAddingColor(djob);
                                    if (checkjob != null)
                                    {
                                        djob.SubJobs[0].IsAddingColor = true;

                                        if (DispensersConfig.Instance.ShowAskIfAddingColor == 1)//Ask whether or not the color is required
                                        {
                                            var name = string.Join(",", driver.DriverConfig.Canisters.CanisterSet.Where(s => checkjob.CanisterIds.Contains(s.CanisterId)).Select(s => { return s.ComponentCode + "(" + s.CanisterId.ToString() + ")"; }));
                                            var errortext0 = djob.DispenserCode + ":" + string.Format(CommUtility.TranslateInformation(DriverValidKeys.CurrentLevlEnough), name);
                                            this.DriverInformation?.Invoke(this, new DriverInformationEventArgs(true, true, djob.DispenserCode, NoticeType.Remind, ButtonType.OkButton, DriverValidKeys.CurrentLevlEnough, errortext0));

                                            myautoreset.WaitOne();
                                            // A decline skips this job for now. Because the flag
                                            // is already set, the next pass starts it without
                                            // adding colour.
                                            if (myautoreset.ReturnResult <= 0) continue;
                                        }

                                        // The adding-colour job is queued and the loop breaks. The
                                        // dispense job and any other ready jobs stay queued for
                                        // the next pass.
                                        this.AddAddingColorJob(checkjob, false);
                                        DriverJobSetChanged?.Invoke(this, new DriverJobSetChangedEventArgs(false, 1, 2));
                                        break;
                                    }
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            // Non-dispense jobs always name their dispenser; CheckDriverBusy
                            // returning false leaves them for a later pass.
                            if (!this.driverlist.CheckDriverBusy(preworkjob.DispenserCode))
                                continue;
                        }

                        //给Idle状态的机器更新当前任务信息
                        JobBegin(preworkjob);
                    }
                }
                catch (Exception ex)
                {
                    CommUtility.WriteErrorLog(ex);
                }
            }

        }

        /// <summary>
        /// Called from the polling thread. The controller lookup and the IsWaitTask flag happen
        /// synchronously; the job start itself runs on a pool thread.
        /// </summary>
        private void JobBegin(BaseJob job)
        {
            var driver = this.driverlist.DispenserDict[job.DispenserCode];

            // Set before the asynchronous part starts and cleared only after BeginDriverJob
            // returns, so the flag spans the gap between dispatch and start.
            driver.IsWaitTask = true;
            Action action = () =>
            {
                // Obsolete jobs for this dispenser are cleared and the job is marked Preproces
                // before the controller receives it.
                this.driverjoblist.ClearObsoleteJob(job.DispenserCode);
                job.JobState = JobState.Preproces;
                if (job.IsBackground == false)
                    this.DriverJobSetChanged?.Invoke(this, new DriverJobSetChangedEventArgs(false, 2, job.JobType == JobType.Dispense ? 1 : 2));

                driver.BeginDriverJob(job);

                // A Dispense job's cache row is deleted once it starts, so the cache holds only
                // jobs that had not yet begun.
                if (job.JobType == JobType.Dispense && DispensersConfig.Instance.CacheDispenseJob == 1)
                    this.WriteQueue(new CacheTask() { TaskType = 1, JobId = job.JobId });

                driver.IsWaitTask = false;
            };

            Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
        }
        #endregion
        #endregion

        #region 事件处理
        private void driver_DriverInitDone(object sender, DriverInitDoneEventArgs e)
        {
            try
            {
                // One success anywhere is enough to start the job manager.
                if (e.IsSuccess) this.driversucce = true;
                // With MultiDispense 0, or for a single-dispenser operation, each result is
                // forwarded as it arrives.
                if (0 == DispensersConfig.Instance.MultiDispense || singledriver)
                {
                    DriverInitDone?.Invoke(this, e);
                }
                else
                {
                    // Otherwise results are counted until every dispenser has reported. The
                    // combined event succeeds if any one succeeded, joins the failures' texts with
                    // CRLF, and carries the last reporter's code and error code.
                    this.drivercount++;
                    if (!e.IsSuccess) this.errormsgs.Add(e.DispenserCode + ":" + e.ErrorText);
                    // Example: two dispensers, A fails and then B succeeds. After A the count is 1
                    // and the handler returns; after B it is 2 and one success event is raised
                    // with A's error text.
                    if (this.drivercount < driverlist.DispenserDict.Count) return;
                    DriverInitDone?.Invoke(this, new DriverInitDoneEventArgs(e.DispenserCode, this.driversucce, e.ErrorCode, string.Join("\r\n", this.errormsgs)));
                }

                if (this.driversucce)
                {
                    // Starts the job and cache threads after a success; InitJobManage does nothing
                    // if they are already running.
                    this.InitJobManage();
                }

            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                // A failure in this handler is reported to the caller as a failed init carrying
                // the exception message.
                DriverInitDone?.Invoke(this, new DriverInitDoneEventArgs(e.DispenserCode, false, DriverExceptionKeys.DispenserInitError, ex.Message));
            }
        }

        private void driver_DriverShutDownDone(object sender, DriverShutDownDoneEventArgs e)
        {
            try
            {
                // One failed shutdown is enough to keep the job thread running.
                if (false == e.IsSuccess) this.driversucce = false;
                if (0 == DispensersConfig.Instance.MultiDispense)
                {
                    // With MultiDispense 0 each result is forwarded directly.
                    DriverShutDownDone?.Invoke(this, e);
                }
                else
                {
                    this.drivercount++;
                    // In multi-dispense mode each failure is forwarded at once. When all have
                    // reported, a final event with success true is raised, so callers see any
                    // failures first.
                    if (false == e.IsSuccess) DriverShutDownDone?.Invoke(this, e);//传回第一个异常
                    if (this.drivercount < driverlist.DispenserDict.Count) return;
                    DriverShutDownDone?.Invoke(this, new DriverShutDownDoneEventArgs("", true));
                }

                // Clearing the flag stops JobManageThread and ThreadAction at their next loop
                // check.
                if (this.driversucce) this.jobthreadstate = false;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
                DriverShutDownDone?.Invoke(this, new DriverShutDownDoneEventArgs(e.DispenserCode, false, e.ErrorCode, ex.Message));
            }
        }

        /// <summary>
        /// Raised by controllers, and called directly by this class with a null sender for jobs
        /// rejected before queuing. It runs follow-ups, removes the job and always forwards the
        /// event.
        /// </summary>
        private void driver_DriverJobDone(object sender, DriverJobDoneEventArgs e)
        {
            try
            {
                if (e.IsSuccess)
                {
                    switch (e.JobType)
                    {
                        case JobType.Dispense:
                        case JobType.MDispense:
                            var driver = driverlist.DispenserDict[e.DispenserCode];
                            #region 加入快速洗色任务
                            // After a successful dispense with RushCleansing 1, most machines get
                            // a rush-cleansing job for the current canister with OffsetFlag 1.
                            // Double-car and diff-sequence machines instead get a debug rotation
                            // of RushTurnsNumber turns.
                            if (driver.DriverConfig.RushCleansing == 1)
                            {
                                if (driver.DriverConfig.DispenserType != DispenserType.DoubleCarDispense && driver.DriverConfig.DispenserType != DispenserType.DiffSequenceDispense)
                                {
                                    var currentid = driver.GetCurrentCanId();
                                    // A current canister id of 0 or less means no rush-cleansing
                                    // job is added.
                                    if (currentid > 0)
                                    {
                                        var rushjob = new MaintenanceJob() { DispenserCode = e.DispenserCode, JobType = JobType.RushCleansing, CanisterIds = new int[] { currentid }, OffsetFlag = 1 };
                                        this.driverjoblist.AddRushCleansingJob(rushjob, JobPriority.Tertiary);
                                    }
                                }
                                else
                                {
                                    var jobsd = new SingleDebugJob() { ClientId = "", DispenserCode = e.DispenserCode, JobType = JobType.SingleDebug, DebugType = DebugType.GrailCircumrotate, RoundCount = driver.DriverConfig.RushTurnsNumber, TaskAllowBreak = 1 };
                                    this.driverjoblist.AddSingleDebugJob(jobsd, JobPriority.Tertiary);
                                }
                            }
                            #endregion
                            break;

                        case JobType.AllPurge:
                        case JobType.SmartPurge:
                        case JobType.PartPurge:
                        case JobType.SinglePurge:
                            // For purge jobs ExtraPrams holds the per-channel purge results; each
                            // one is logged before listeners hear that canister levels changed.
                            foreach (var purgeinfo in e.ExtraPrams as List<PurgeAnalysisInfo>)
                            {
                                this.InputPumpPurgeLog(e.DispenserCode, purgeinfo);
                            }

                            CanisterSetChanged?.Invoke(this, new CanisterSetChangedEventArgs(e.DispenserCode));
                            break;

                        case JobType.BackFlow:
                            // One backflow record per canister in the finished job, each with the
                            // dispenser's recirculation count.
                            var canids = (e.DriverJob as MaintenanceJob).CanisterIds;
                            var times = this.driverlist.DispenserDict[e.DispenserCode].DriverConfig.Channels.RecirculationTimes;
                            foreach (var canid in canids)
                            {
                                this.InputBackFlowLog(e.DispenserCode, canid, times);
                            }

                            break;

                        case JobType.AddingColor:
                            // The finished adding-colour job is handed to listeners in a notice,
                            // with no message text.
                            this.DriverInformation?.Invoke(sender, new DriverInformationEventArgs(true, true, e.DispenserCode, NoticeType.AddColor, ButtonType.OkButton, "", "", e.DriverJob));
                            break;

                        case JobType.CleanNozzle:
                            var cannozzleid = (e.DriverJob as MaintenanceJob).CanisterIds[0];
                            // The notice text is formatted with the first canister id of the job.
                            this.DriverInformation?.Invoke(sender, new DriverInformationEventArgs(true, true, e.DispenserCode, NoticeType.GenericMsg, ButtonType.OkButton, DriverMessageKeys.CleanNozzle, string.Format(CommUtility.TranslateInformation(DriverMessageKeys.CleanNozzle), cannozzleid), e.DriverJob));
                            break;

                        case JobType.OpenHumidor:
                            this.DriverInformation?.Invoke(sender, new DriverInformationEventArgs(true, true, e.DispenserCode, NoticeType.GenericMsg, ButtonType.CloseButton, DriverMessageKeys.HumidorCleanNozzle, CommUtility.TranslateInformation(DriverMessageKeys.HumidorCleanNozzle), e.DriverJob));
                            break;

                        case JobType.RepairValve:
                            this.DriverInformation?.Invoke(sender, new DriverInformationEventArgs(true, true, e.DispenserCode, NoticeType.GenericMsg, ButtonType.OkButton, DriverMessageKeys.PleaseCorrectValve, CommUtility.TranslateInformation(DriverMessageKeys.PleaseCorrectValve), e.DriverJob));
                            break;

                        case JobType.WriteDriverParam:
                            // The restart notice is shown only outside service-temp mode; the
                            // variable holds the translated message text.
                            if (!Configuration.IsServiceTmpConfig)
                            {
                                var filepath = CommUtility.TranslateInformation(DriverMessageKeys.ReStartDispenserMachine);
                                this.DriverInformation?.Invoke(sender, new DriverInformationEventArgs(true, false, e.DispenserCode, NoticeType.GenericMsg, ButtonType.OkButton, DriverMessageKeys.ReStartDispenserMachine, filepath, e.DriverJob));
                            }
                            break;

                        default: break;
                    }
                }
                else
                {
                    // "Abort" marks a failure the user already chose; no error prompt and no
                    // repair job follow it.
                    if (e.ErrorCode != "Abort")
                    {
                        // On other failures a non-null ExtraPrams is read as a canister id, and a
                        // repair-valve job is queued for it.
                        if (e.ExtraPrams != null) AddRepairValveJob(e.DispenserCode, Convert.ToInt32(e.ExtraPrams));
                        switch (e.JobType)
                        {
                            case JobType.Dispense:
                            case JobType.MDispense:
                                // Retry is offered only when the dispenser's configuration allows
                                // retrying this error code. Otherwise, interrupted jobs or jobs
                                // rejected before queuing get OK, and other jobs get Abort.
                                var buttontype = string.IsNullOrEmpty(e.DispenserCode) || !driverlist.DispenserDict.ContainsKey(e.DispenserCode) || !driverlist.DispenserDict[e.DispenserCode].DriverConfig.CheckReTryDispense(e.ErrorCode) ? (e.IsInterrupt || sender == null ? ButtonType.OkButton : ButtonType.AbortButton) : ButtonType.ReTryButton;
                                this.DriverInformation?.Invoke(sender, new DriverInformationEventArgs(true, e.IsInterrupt, e.DispenserCode, NoticeType.ErrorMsg, buttontype, e.ErrorCode, e.ErrorMessage, e.DriverJob, -1));
                                break;

                            default:
                                // Non-dispense failures never offer retry: interrupted jobs and
                                // jobs rejected before queuing get OK, and the rest get Abort.
                                var buttontype1 = e.IsInterrupt || sender == null ? ButtonType.OkButton : ButtonType.AbortButton;
                                this.DriverInformation?.Invoke(sender, new DriverInformationEventArgs(true, e.IsInterrupt, e.DispenserCode, NoticeType.ErrorMsg, buttontype1, e.ErrorCode, e.ErrorMessage, e.DriverJob, -1));
                                break;
                        }
                    }
                }

                // The list changes and listeners are told only when RemoveJob reports a removal.
                // The empty-list flag and job kind go into the event.
                if (this.driverjoblist.RemoveJob(e.DriverJob.JobId, false))
                {
                    if (!e.DriverJob.IsBackground)
                    {
                        this.DriverJobSetChanged?.Invoke(this, new DriverJobSetChangedEventArgs(this.driverjoblist.VisibleJobCount <= 0, 3, e.JobType == JobType.Dispense ? 1 : 2));
                    }
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            finally
            {
                // Runs even after an exception above and keeps the original sender, which is null
                // for jobs rejected before queuing.
                this.DriverJobDone?.Invoke(sender, e);
            }
        }

        private void driver_DriverInformation(object sender, DriverInformationEventArgs e)
        {
            // Controller questions are forwarded unchanged; answers come back through
            // RelieveThread.
            this.DriverInformation?.Invoke(sender, e);
        }

        private void driver_DispenseProgress(object sender, DispenseProgressEventArgs e)
        {
            try
            {
                // Each progress report is also treated as a canister-level change for the job's
                // dispenser.
                this.DispenseProgress?.Invoke(sender, e);
                this.CanisterSetChanged?.Invoke(this, new CanisterSetChangedEventArgs(e.DispenseJob.DispenserCode));
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }

        private void Driver_UploadDriverError(object sender, UploadDriverErrorEventArgs e)
        {
            this.UploadDriverError?.Invoke(sender, e);
        }

        private void Driver_UploadDriverParams(object sender, UploadDriverParamsEventArgs e)
        {
            try
            {
                // Type 1 uploads carry step-motor run counts, which are logged on a pool thread so
                // the controller is not held up by the database.
                if (e.ParamsType == 1)
                {
                    Action action = () =>
                    {
                        foreach (var item in e.StepMotorDict)
                        {
                            this.InputStepMotorTimesLog(e.DispenserCode, item.Key, item.Value);
                        }
                    };

                    Task.Factory.FromAsync(action.BeginInvoke, action.EndInvoke, null);
                }

                // Forwarding to the caller happens only when UploadDriverData is 1; the step-motor
                // logging above does not depend on it.
                if (DispensersConfig.Instance.UploadDriverData == 1)
                {
                    this.UploadDriverParams?.Invoke(sender, e);
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }
        #endregion
    }
}
