/*
 * Turns public calls into jobs for the driver's job dispatcher, and turns dispatcher events into
 * the public event types through three static lookup tables. Licence work (RegisterSDK,
 * GetLocalCode and the check in OpenDispensers) needs no dispatcher; every device call goes
 * through the Dispatch property. The only other state is a retry job kept per dispenser. It is
 * written when a message event arrives and consumed by the next AnswerMessage for that dispenser,
 * so an answer is expected to follow its message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.JobManage;
using SollaTra.ColorExpert.Driver.Model;

namespace SollaTra.Driver.Dispensers
{
    /// <summary>
    /// 调色机驱动SDK：只在调用方与内部的授权(LimitManager)和任务调度(JobDispatch)之间传递调用和事件。
    /// 授权校验通过之前不创建JobDispatch，所有设备操作都不可用。
    /// </summary>
    public class DispenserSDK
    {
        /// <summary>
        /// Maps each public maintenance kind to exactly one job type, so Purge always sends
        /// PartPurge and Agitation always sends StartAgitate; a MaintainType not listed here makes
        /// Maintain throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<MaintainType, JobType> jobtypes = new Dictionary<MaintainType, JobType>
        {
            { MaintainType.AddingColor, JobType.AddingColor }, { MaintainType.Backflow, JobType.BackFlow }, { MaintainType.Purge, JobType.PartPurge },
            { MaintainType.Agitation, JobType.StartAgitate }, { MaintainType.ExhaustAir, JobType.ExhaustAir }
        };
        /// <summary>
        /// The reverse mapping for completion events, where several job types fold into one kind:
        /// all four purges report as Purge, and StopAgitate reports as Agitation. A job type
        /// missing here raises no MaintenanceDone.
        /// </summary>
        private static readonly Dictionary<JobType, MaintainType> maintaintypes = new Dictionary<JobType, MaintainType>
        {
            { JobType.AddingColor, MaintainType.AddingColor }, { JobType.BackFlow, MaintainType.Backflow },
            { JobType.AllPurge, MaintainType.Purge }, { JobType.SmartPurge, MaintainType.Purge }, { JobType.PartPurge, MaintainType.Purge }, { JobType.SinglePurge, MaintainType.Purge },
            { JobType.StartAgitate, MaintainType.Agitation }, { JobType.StopAgitate, MaintainType.Agitation },
            { JobType.ExhaustAir, MaintainType.ExhaustAir }, { JobType.InnerExhaustAir, MaintainType.ExhaustAir }
        };
        /// <summary>
        /// Gives the caller the answers a driver button allows: Continue and ReTry give Continue |
        /// Suspend, and every other button gives one flag. A button not listed here makes the
        /// message handler throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<ButtonType, ButtonTypeEnum> buttontypes = new Dictionary<ButtonType, ButtonTypeEnum>
        {
            { ButtonType.OkButton, ButtonTypeEnum.Confirm }, { ButtonType.CloseButton, ButtonTypeEnum.Confirm }, { ButtonType.CanPutButton, ButtonTypeEnum.Confirm },
            { ButtonType.CanMovedButton, ButtonTypeEnum.Confirm }, { ButtonType.AbortButton, ButtonTypeEnum.Suspend },
            { ButtonType.ContinueButton, ButtonTypeEnum.Continue | ButtonTypeEnum.Suspend }, { ButtonType.ReTryButton, ButtonTypeEnum.Continue | ButtonTypeEnum.Suspend },
            { ButtonType.NoButton, ButtonTypeEnum.NoButton }
        };

        /// <summary>
        /// Null until the first OpenDispensers whose licence check succeeds; after that it is kept
        /// for the life of this object, including after CloseDispensers.
        /// </summary>
        private JobDispatch jobdispatch;
        // 各设备最近一条消息所带的可重试失败作业
        private readonly ConcurrentDictionary<string, DispenseJob> retryjobs = new ConcurrentDictionary<string, DispenseJob>();

        /// <summary>
        /// 授权校验或注册结果
        /// </summary>
        public event EventHandler<RegResultEventArgs> RegResultFeedback;
        /// <summary>
        /// 设备初始化完成
        /// </summary>
        public event EventHandler<ResultEventArgs> DispensersOpened;
        /// <summary>
        /// 设备关闭完成
        /// </summary>
        public event EventHandler<ResultEventArgs> DispensersClosed;
        /// <summary>
        /// 调色完成
        /// </summary>
        public event EventHandler<DispenseDoneEventArgs> DispenseDone;
        /// <summary>
        /// 仪器维护完成
        /// </summary>
        public event EventHandler<MaintenanceDoneEventArgs> MaintenanceDone;
        /// <summary>
        /// 仪器消息反馈
        /// </summary>
        public event EventHandler<MessageFeedbackEventArgs> MessageFeedback;
        /// <summary>
        /// 调色进度
        /// </summary>
        public event EventHandler<DriverProgressEventArgs> DriverProgress;

        /// <summary>
        /// 校验授权，通过后在用户数据路径上初始化所有设备
        /// </summary>
        public void OpenDispensers(string userdatapath)
        {
            // The licence result is raised first on every call, success included; any other result
            // returns here, so no device event follows.
            RegResult regresult = LimitManager.Instance.CheckSDKLimit();
            this.RegResultFeedback?.Invoke(this, new RegResultEventArgs(regresult));
            if (regresult != RegResult.RegSuccess) return;

            // Created and wired only once, so a reopen reuses the dispatcher and its handlers, and
            // no event is raised twice.
            if (this.jobdispatch == null)
            {
                this.jobdispatch = new JobDispatch(userdatapath, "");
                this.jobdispatch.DriverInitDone += (s, e) => this.DispensersOpened?.Invoke(this, new ResultEventArgs(e.IsSuccess, e.ErrorCode, e.ErrorText));
                this.jobdispatch.DriverShutDownDone += (s, e) => this.DispensersClosed?.Invoke(this, new ResultEventArgs(e.IsSuccess, e.ErrorCode, e.ErrorText));
                this.jobdispatch.DriverJobDone += this.JobDispatch_DriverJobDone;
                this.jobdispatch.DispenseProgress += (s, e) => this.DriverProgress?.Invoke(this, new DriverProgressEventArgs(e.DispenseJob.DispenserCode, ToComponents(e.DispenseJob)));
                this.jobdispatch.DriverInformation += this.JobDispatch_DriverInformation;
            }
            // Called on every licensed open, not only the first.
            this.jobdispatch.InitDispensers(true);
        }

        /// <summary>
        /// 用激活码注册SDK
        /// </summary>
        public void RegisterSDK(string regcode)
        {
            // Raised on the caller's thread before this method returns, whether or not the
            // dispensers are open.
            this.RegResultFeedback?.Invoke(this, new RegResultEventArgs(LimitManager.Instance.RegisterSDK(regcode)));
        }

        /// <summary>
        /// 获取注册用的机器码
        /// </summary>
        public string GetLocalCode()
        {
            return LimitManager.Instance.GetLocalCode();
        }

        /// <summary>
        /// 关闭所有设备
        /// </summary>
        public void CloseDispensers()
        {
            this.Dispatch.ShutDownDispensers();
        }

        /// <summary>
        /// 获取设备的颜料罐
        /// </summary>
        public List<CanisterModel> GetCanisterSet(string dispensername)
        {
            // Copies each canister into the public model; a null set from the dispatcher yields
            // null, not an empty list.
            return this.Dispatch.GetCanisterSet(dispensername)?.Select(s => new CanisterModel
            {
                CanisterId = s.CanisterId, ComponentCode = s.ComponentCode, ComponentName = s.ComponentName, ComponentRGB = s.ComponentRGB, ComponentDensity = s.ComponentDensity,
                MinLevel = s.MinLevel, MaxLevel = s.MaxLevel, WarnLevel = s.WarnLevel, CurrentAmount = s.CurrentAmount
            }).ToList();
        }

        /// <summary>
        /// 颜料罐加色(负值为取出)，键为罐号
        /// </summary>
        public void AddCanisterLevel(string dispensername, Dictionary<int, double> addamounts)
        {
            this.Dispatch.AddCanisterLevel(dispensername, addamounts);
        }

        /// <summary>
        /// 按配方调色，完成后触发DispenseDone
        /// </summary>
        public void Dispense(string dispensername, List<ComponentInfo> components)
        {
            // Makes one ingredient per component, with its display code set to its code, all
            // inside a single sub-job marked both first and last. A null list throws
            // ArgumentNullException from Select.
            var ingredients = components.Select(s => new ColorIngredient { ComponentCode = s.ComponentCode, DisplayComponentCode = s.ComponentCode, PreferredAmount = s.TargetAmount, PreferredWeighing = s.TargetWeight }).ToList();
            this.Dispatch.AddDispenseJob(new DispenseJob
            {
                JobType = JobType.Dispense,
                DispenserCode = dispensername,
                SubJobs = new List<SubDispenseJob> { new SubDispenseJob { IsFirstSubJob = true, IsLastSubJob = true, ColorIngredients = ingredients } }
            });
        }

        /// <summary>
        /// 仪器维护，完成后触发MaintenanceDone
        /// </summary>
        public void Maintain(string dispensername, MaintainType maintaintype, params int[] canisterids)
        {
            this.Dispatch.AddMaintenanceJob(new MaintenanceJob { DispenserCode = dispensername, JobType = jobtypes[maintaintype], CanisterIds = canisterids });
        }

        /// <summary>
        /// 回答仪器消息：确认、继续或中止作业
        /// </summary>
        public void AnswerMessage(string dispensername, ButtonTypeEnum buttontype)
        {
            DispenseJob failedjob;
            // The stored job is removed on every answer, whatever the button, so a retry is tried
            // at most once per message; with no entry, failedjob stays null.
            this.retryjobs.TryRemove(dispensername, out failedjob);
            // 可重试错误的继续即重试按钮：重新调出失败作业未完成的部分；中止则作业保持失败
            if (buttontype == ButtonTypeEnum.Continue && failedjob != null)
            {
                this.Dispatch.ReTryDispenseJob(failedjob);
                return;
            }
            // Continue with no stored job resumes the job, and Suspend aborts it. Confirm does
            // neither and only releases the waiting thread, with 1 passed for Continue or Confirm
            // and -1 for Suspend.
            if (buttontype == ButtonTypeEnum.Continue) this.Dispatch.ContinueJob(dispensername);
            if (buttontype == ButtonTypeEnum.Suspend) this.Dispatch.AbortExecutiveJob(dispensername);
            // 等待应答的消息由RelieveThread放行；没有线程等待时这个应答被丢弃
            if (buttontype != ButtonTypeEnum.NoButton) this.Dispatch.RelieveThread(dispensername, buttontype == ButtonTypeEnum.Suspend ? -1 : 1);
        }

        /// <summary>
        /// Every device call reads the dispatcher here, so a call before a licensed open fails with
        /// InvalidOperationException rather than NullReferenceException.
        /// </summary>
        private JobDispatch Dispatch
        {
            get
            {
                if (this.jobdispatch == null) throw new InvalidOperationException("The dispensers are not open.");
                return this.jobdispatch;
            }
        }

        private void JobDispatch_DriverJobDone(object sender, DriverJobDoneEventArgs e)
        {
            MaintainType maintaintype;
            // Any DispenseJob is reported as DispenseDone, whatever its JobType. Other jobs are
            // reported only when their JobType maps to a maintenance kind, and are dropped
            // otherwise.
            if (e.DriverJob is DispenseJob)
            {
                this.DispenseDone?.Invoke(this, new DispenseDoneEventArgs(e.IsSuccess, e.DriverJob.JobId, e.DispenserCode, e.ErrorCode, e.ErrorMessage, ToComponents((DispenseJob)e.DriverJob)));
            }
            else if (maintaintypes.TryGetValue(e.JobType, out maintaintype))
            {
                // The canister ids are those of the finished job, not of the Maintain call, and
                // are null when the job isn't a MaintenanceJob.
                this.MaintenanceDone?.Invoke(this, new MaintenanceDoneEventArgs(maintaintype, e.IsSuccess, e.DispenserCode, e.ErrorCode, e.ErrorMessage, (e.DriverJob as MaintenanceJob)?.CanisterIds));
            }
        }

        private void JobDispatch_DriverInformation(object sender, DriverInformationEventArgs e)
        {
            // Each message with a dispenser code overwrites that dispenser's entry. A ReTry button
            // stores the job (null if it isn't a DispenseJob) and any other button stores null, so
            // the latest message decides what Continue does.
            if (e.DispenserCode != null) this.retryjobs[e.DispenserCode] = e.ButtonType == ButtonType.ReTryButton ? e.DriverJob as DispenseJob : null;
            // ErrorMsg becomes Error, Remind becomes Warning, and every other notice type becomes
            // Information.
            var messagetype = e.NoticeType == NoticeType.ErrorMsg ? MessageType.Error : e.NoticeType == NoticeType.Remind ? MessageType.Warning : MessageType.Information;
            this.MessageFeedback?.Invoke(this, new MessageFeedbackEventArgs(e.OpenOrClose, messagetype, buttontypes[e.ButtonType], e.DispenserCode, e.NoticeCode, e.NoticeText));
        }

        private static List<ComponentInfo> ToComponents(DispenseJob job)
        {
            // Targets come from PreferredAmount and PreferredWeighing, and actuals from
            // DispensedAmount and ActualWeighing, for each component that ComponentSet returns.
            return job.ComponentSet().Select(s => new ComponentInfo { ComponentCode = s.ComponentCode, TargetAmount = s.PreferredAmount, TargetWeight = s.PreferredWeighing, ActualAmount = s.DispensedAmount, ActualWeight = s.ActualWeighing }).ToList();
        }
    }
}
