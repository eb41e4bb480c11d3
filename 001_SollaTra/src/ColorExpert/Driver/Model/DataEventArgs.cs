/*
 * Event-argument types that carry dispenser outcomes to subscribers: shutdown results, finished
 * jobs, notices to show, dispense progress, changes to the job set and canister data, error
 * reports and parameter uploads. Every property is set only in a constructor through a private
 * setter, apart from ExtraPrams on DriverJobDoneEventArgs, which can be assigned after
 * construction. Overloaded constructors let a caller leave out error or display details; omitted
 * strings and exceptions stay null, and omitted display options get fixed values. Some arguments
 * read their values through a wrapped job on each access instead of storing them, so those getters
 * depend on that job not being null.
 */
using System;
using System.Collections.Generic;

namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 下位机关闭连接完成事件参数
    /// </summary>
    internal class DriverShutDownDoneEventArgs : EventArgs
    {
        /// <summary>
        /// 下位机编号
        /// </summary>
        public string DispenserCode { get; private set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; private set; }

        /// <summary>
        /// 错误码
        /// </summary>
        public string ErrorCode { get; private set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorText { get; private set; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="drivercode"></param>
        /// <param name="success"></param>
        public DriverShutDownDoneEventArgs(string drivercode, bool success)
        {
            // This overload leaves ErrorCode and ErrorText null. A subscriber that reads them
            // after a failed shutdown must handle null.
            DispenserCode = drivercode;
            IsSuccess = success;
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="drivercode"></param>
        /// <param name="success"></param>
        public DriverShutDownDoneEventArgs(string drivercode, bool success, string code, string message)
        {
            // IsSuccess and the error fields are stored independently. Nothing here requires
            // success to be false when a code or message is passed.
            DispenserCode = drivercode;
            IsSuccess = success;

            ErrorCode = code;
            ErrorText = message;
        }
    }

    /// <summary>
    /// 下位机任务完成事件参数
    /// </summary>
    internal class DriverJobDoneEventArgs : EventArgs
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; private set; }

        /// <summary>
        /// 是否从中断中返回的任务
        /// </summary>
        public bool IsInterrupt { get; private set; }

        /// <summary>
        /// 返回的任务类型
        /// </summary>
        public JobType JobType { get { return DriverJob.JobType; } }

        /// <summary>
        /// 下位机编号
        /// </summary>
        public string DispenserCode { get { return DriverJob.DispenserCode; } }

        /// <summary>
        /// 返回的任务对象
        /// </summary>
        public BaseJob DriverJob { get; private set; }

        /// <summary>
        /// 错误码
        /// </summary>
        public string ErrorCode { get; private set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// 内部异常
        /// </summary>
        public Exception InternalException { get; private set; }

        /// <summary>
        /// 额外参数
        /// </summary>
        public object ExtraPrams { get; set; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="issuccess"></param>
        /// <param name="driverjob"></param>
        public DriverJobDoneEventArgs(bool issuccess, bool isinterrupt, BaseJob driverjob)
        {
            // ErrorCode, ErrorMessage and InternalException stay null with this overload. JobType
            // and DispenserCode are not stored; they read through DriverJob on every access, so a
            // null driverjob makes both getters throw NullReferenceException.
            IsSuccess = issuccess;
            IsInterrupt = isinterrupt;
            DriverJob = driverjob;
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="issuccess"></param>
        /// <param name="driverjob"></param>
        public DriverJobDoneEventArgs(bool issuccess, bool isinterrupt, BaseJob driverjob, string errorcode, string errormessage, Exception internalexception = null)
        {
            // Same job and flag handling as the short overload. Use this one when a failure has to
            // carry an error code and message for display or upload.
            IsSuccess = issuccess;
            IsInterrupt = isinterrupt;
            DriverJob = driverjob;

            ErrorCode = errorcode;
            ErrorMessage = errormessage;
            // internalexception defaults to null, so a coded failure can be reported without an
            // exception object.
            InternalException = internalexception;
        }
    }

    /// <summary>
    /// 下位机展示信息事件参数
    /// </summary>
    internal class DriverInformationEventArgs : EventArgs
    {
        /// <summary>
        /// 批量开关弹窗信息
        /// </summary>
        public bool OpenOrClose { get; private set; }

        /// <summary>
        /// 是否从中断状态返回
        /// </summary>
        public bool IsInterrupt { get; private set; }

        /// <summary>
        /// 弹窗是否显示关闭按钮
        /// </summary>
        public bool HasCloseBtn { get; private set; }

        /// <summary>
        /// 允许客户端强制关闭
        /// </summary>
        public bool AllowForceClosed { get; private set; }
        
        /// <summary>
        /// 陈述持续时间
        /// </summary>
        public int LockedDuration { get; private set; }

        /// <summary>
        /// 下位机编号
        /// </summary>
        public string DispenserCode { get; private set; }

        /// <summary>
        /// 陈述类型
        /// </summary>
        public NoticeType NoticeType { get; private set; }

        /// <summary>
        /// 按键类型
        /// </summary>
        public ButtonType ButtonType { get; private set; }

        /// <summary>
        /// 陈述代码
        /// </summary>
        public string NoticeCode { get; private set; }

        /// <summary>
        /// 陈述内容
        /// </summary>
        public string NoticeText { get; private set; }

        /// <summary>
        /// 下位机任务
        /// </summary>
        public BaseJob DriverJob { get; private set; }

        /// <summary>
        /// UDCP标识
        /// </summary>
        public int UDCPFlag { get; private set; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="issuccess"></param>
        /// <param name="driverjob"></param>
        public DriverInformationEventArgs(bool openorclose, bool isinterrupt, string dispensercode, NoticeType noticetype, ButtonType buttontype, string noticecode, string noticetext, BaseJob driverjob, int udcpflag = 0)
        {
            // This overload takes OpenOrClose and the job from the caller. It always sets
            // HasCloseBtn false, AllowForceClosed true and LockedDuration 0, so the notice has no
            // close button, can be force-closed and is not locked.
            OpenOrClose = openorclose;
            IsInterrupt = isinterrupt;

            HasCloseBtn = false;
            AllowForceClosed = true;
            LockedDuration = 0;
            DispenserCode = dispensercode;
            NoticeType = noticetype;
            ButtonType = buttontype;
            NoticeCode = noticecode;
            NoticeText = noticetext;
            DriverJob = driverjob;
            UDCPFlag = udcpflag;
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="issuccess"></param>
        /// <param name="driverjob"></param>
        public DriverInformationEventArgs(bool isinterrupt, bool hasclosebtn, string dispensercode, NoticeType noticetype, ButtonType buttontype, string noticecode, string noticetext, int udcpflag = 0)
        {
            // With no openorclose parameter, this overload always sets OpenOrClose true and
            // DriverJob null. It suits notices not tied to a job, and HasCloseBtn comes from the
            // caller.
            OpenOrClose = true;
            IsInterrupt = isinterrupt;

            HasCloseBtn = hasclosebtn;
            AllowForceClosed = true;
            LockedDuration = 0;
            DispenserCode = dispensercode;
            NoticeType = noticetype;
            ButtonType = buttontype;
            NoticeCode = noticecode;
            NoticeText = noticetext;
            DriverJob = null;
            UDCPFlag = udcpflag;
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="issuccess"></param>
        /// <param name="driverjob"></param>
        public DriverInformationEventArgs(bool openorclose, bool isinterrupt, bool allowforceclosed, int lockedduration, string dispensercode, NoticeType noticetype, ButtonType buttontype, string noticecode, string noticetext, BaseJob driverjob, int udcpflag = 0)
        {
            // Like the first overload, but the caller also sets AllowForceClosed and
            // LockedDuration. HasCloseBtn still stays false here.
            OpenOrClose = openorclose;
            IsInterrupt = isinterrupt;

            HasCloseBtn = false;
            AllowForceClosed = allowforceclosed;
            LockedDuration = lockedduration;
            DispenserCode = dispensercode;
            NoticeType = noticetype;
            ButtonType = buttontype;
            NoticeCode = noticecode;
            NoticeText = noticetext;
            DriverJob = driverjob;
            UDCPFlag = udcpflag;
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="issuccess"></param>
        /// <param name="driverjob"></param>
        public DriverInformationEventArgs(bool isinterrupt, bool hasclosebtn, bool allowforceclosed, int lockedduration, string dispensercode, NoticeType noticetype, ButtonType buttontype, string noticecode, string noticetext, int udcpflag = 0)
        {
            // Job-free counterpart of the previous overload: OpenOrClose is forced to true,
            // DriverJob to null, and the close button, force-close and lock duration all come from
            // the caller.
            OpenOrClose = true;
            IsInterrupt = isinterrupt;

            HasCloseBtn = hasclosebtn;
            AllowForceClosed = allowforceclosed;
            LockedDuration = lockedduration;
            DispenserCode = dispensercode;
            NoticeType = noticetype;
            ButtonType = buttontype;
            NoticeCode = noticecode;
            NoticeText = noticetext;
            DriverJob = null;
            // udcpflag defaults to 0 in every overload, so callers set it only when the notice has
            // to carry that flag.
            UDCPFlag = udcpflag;
        }
    }

    /// <summary>
    /// 出液进度事件参数
    /// </summary>
    internal class DispenseProgressEventArgs : EventArgs
    {
        /// <summary>
        /// 任务编号
        /// </summary>
        public int JobId { get { return DispenseJob.JobId; } }

        /// <summary>
        /// 出液量信息字典
        /// </summary>
        public Dictionary<string, double> CurrentAmountDict { get; private set; }

        /// <summary>
        /// 正在出液的颜料任务
        /// </summary>
        public DispenseJob DispenseJob { get; private set; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="job"></param>
        /// <param name="amountdict"></param>
        public DispenseProgressEventArgs(DispenseJob job, Dictionary<string, double> amountdict)
        {
            // The dictionary is kept as the caller's reference, not copied, so later changes by
            // the caller show through CurrentAmountDict. JobId reads DispenseJob.JobId on each
            // access and throws if job is null.
            DispenseJob = job;
            CurrentAmountDict = amountdict;
        }
    }

    /// <summary>
    /// 改变下位机任务集事件参数
    /// </summary>
    internal class DriverJobSetChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 是否为空
        /// </summary>
        public bool NoJobs { get; private set; }

        /// <summary>
        /// 任务集状态
        /// </summary>
        public int JobState { get; private set; }
        
        /// <summary>
        /// Set only through the constructor, together with NoJobs and JobState; this class attaches
        /// no further meaning to the int.
        /// </summary>
        public int LastJobType { get; private set; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="nojobs"></param>
        public DriverJobSetChangedEventArgs(bool nojobs, int jobstate, int lastjobtype)
        {
            // All three values are fixed at construction. A subscriber sees the job-set state as
            // it was when the event was raised, not as it is when the handler runs.
            NoJobs = nojobs;
            JobState = jobstate;
            LastJobType = lastjobtype;
        }
    }

    /// <summary>
    /// 颜料罐数据发生变化的事件参数
    /// </summary>
    internal class CanisterSetChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 下位机编号
        /// </summary>
        public string DispenserCode { get; private set; }

        /// <summary>
        /// 变化种类标识
        /// </summary>
        public int ChangedFlag { get; private set; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="drivercode"></param>
        public CanisterSetChangedEventArgs(string drivercode)
        {
            // The one-argument overload sets ChangedFlag to 0. Use the second overload to tag
            // another kind of change.
            DispenserCode = drivercode;
            ChangedFlag = 0;
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="drivercode"></param>
        public CanisterSetChangedEventArgs(string drivercode, int changedflag)
        {
            // changedflag is stored unchecked, so any int passes through to subscribers.
            DispenserCode = drivercode;
            ChangedFlag = changedflag;
        }
    }

    /// <summary>
    /// 上报下位机出现问题的事件参数
    /// </summary>
    internal class UploadDriverErrorEventArgs : EventArgs
    {
        /// <summary>
        /// 下位机编号
        /// </summary>
        public string DispenserCode { get; private set; }

        /// <summary>
        /// 机台号
        /// </summary>
        public string MachineNumber { get; private set; }

        /// <summary>
        /// 错误码
        /// </summary>
        public string ErrorCode { get; private set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// 下位机任务类型
        /// </summary>
        public TaskType DriverTaskType { get; private set; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="dispensercode"></param>
        /// <param name="machinenumber"></param>
        public UploadDriverErrorEventArgs(string dispensercode, string machinenumber, string errorcode, string errormessage, TaskType tasktype)
        {
            // All five values are stored as given, with no null or format checks. DriverTaskType
            // records which kind of dispenser task raised the error.
            DispenserCode = dispensercode;
            MachineNumber = machinenumber;

            ErrorCode = errorcode;
            ErrorMessage = errormessage;

            DriverTaskType = tasktype;
        }
    }

    /// <summary>
    /// 上传下位机参数事件参数
    /// </summary>
    internal class UploadDriverParamsEventArgs : EventArgs
    {
        /// <summary>
        /// 参数类型
        /// 0：颜料参数
        /// 1：步进电机速度参数
        /// </summary>
        public int ParamsType { get; private set; }

        /// <summary>
        /// 下位机编号
        /// </summary>
        public string DispenserCode { get; private set; }

        /// <summary>
        /// 机台号
        /// </summary>
        public string MachineNumber { get; private set; }

        /// <summary>
        /// 色剂参数组
        /// </summary>
        public List<ColorIngredient> IngredientSet { get; private set; }

        /// <summary>
        /// 步进电机转速字典
        /// </summary>
        public Dictionary<int, int> StepMotorDict { get; private set; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="machinenumber"></param>
        /// <param name="ingredientset"></param>
        public UploadDriverParamsEventArgs(string dispensercode, string machinenumber, List<ColorIngredient> ingredientset)
        {
            // ParamsType 0 marks an ingredient upload. StepMotorDict gets a new empty dictionary
            // instead of null, so a subscriber can read either payload without a null check.
            ParamsType = 0;

            DispenserCode = dispensercode;
            MachineNumber = machinenumber;
            IngredientSet = ingredientset;
            StepMotorDict = new Dictionary<int, int>();
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="machinenumber"></param>
        /// <param name="ingredientset"></param>
        public UploadDriverParamsEventArgs(string dispensercode, string machinenumber, Dictionary<int, int> stepmotordict)
        {
            // ParamsType 1 marks a step-motor speed upload. IngredientSet is set to an empty list
            // so it is never null from this overload, while stepmotordict is stored by reference.
            ParamsType = 1;

            DispenserCode = dispensercode;
            MachineNumber = machinenumber;
            IngredientSet = new List<ColorIngredient>();
            StepMotorDict = stepmotordict;
        }
    }
}
