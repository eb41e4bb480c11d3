/*
 * Holds the shared state of the DriverController partial class: configuration, port, job analysis,
 * command builder and scale objects, the queue of outgoing commands, and the flags that the reply
 * and error handlers in the other parts read and change. Public properties expose progress such as
 * DriverInitState, DriverTask and CurrentDriverJob. The events carry init, shutdown, job,
 * progress, error and parameter reports back to the caller, usually from inside the reply
 * handlers.
 */
using SollaTra.ColorExpert.Driver.CommunicateManage;
using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.DispenserCommand;
using SollaTra.ColorExpert.Driver.JobAnalysis;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.ScaleDriver;
using SollaTra.ColorExpert.LanguageKeys;
using SollaTra.Common.Utility;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace SollaTra.ColorExpert.Driver.DispenserManage
{
    /// <summary>
    /// 机器控制器 - 部分
    /// </summary>
    internal partial class DriverController
    {
        private DispenserConfig driverconfig;
        private IPortManage portmanage;
        private IDispenserJobAnalysis jobanalysis;
        private IDispenserCommand drivercommand;
        private ScaleManage scalemanage;
        private MyAutoResetEvent myautoreset;
        /// <summary>
        /// Commands waiting to go out; each ACK from the device dequeues and sends the next one,
        /// and job-done, init-done and shutdown-done handling clear it.
        /// </summary>
        private Queue<string> sendcmdqueue;
        private RepairParamCache repairparam;
        /// <summary>
        /// Backing field of DriverTask; AbortJob writes it directly so that jobdonestate keeps its
        /// value while the abort is under way.
        /// </summary>
        private TaskType drivertask;
        /// <summary>
        /// Task that was active before Abort, Continue or ShutdownDriver replaced it; those paths
        /// restore it or report against it when they finish.
        /// </summary>
        private TaskType forwardtask;
        /// <summary>
        /// Last command sent, kept so that a resend request from the device can send it again
        /// unchanged.
        /// </summary>
        private string currentcmd;
        private string scmversioncmd;
        private bool onlyinitdriver;
        private bool jobabortstate;
        /// <summary>
        /// True once a job-done event has been raised for the current job; every assignment through
        /// the DriverTask setter clears it again.
        /// </summary>
        private bool jobdonestate;
        /// <summary>
        /// True once the dequeued command equals the closing BYE, so the whole batch has been sent;
        /// TaskDone replies that arrive earlier are ignored.
        /// </summary>
        private bool cmdbyestate;
        private bool canstate;
        private bool laserstate;
        private bool suckbackmoto;
        private bool checkonlineflag;
        private bool addingcolorflag;
        private bool isredtarevalue;
        private bool spillchecking;
        private bool shieldweight;
        /// <summary>
        /// Joins two arrivals in either order: task completion or can removal adds 2, a suck-back
        /// reply adds 1, and the value 3 means both came, so the task can end and the counter
        /// returns to 0.
        /// </summary>
        private int suckstate;
        private int getdonecmdcount;
        /// <summary>
        /// 0 while IsOnline is waiting, 1 when the online command queue has drained, -1 after a
        /// communication error.
        /// </summary>
        private int isonlineflag;
        private double cupcapacity;
        private double totalvolume;

        /// <summary>
        /// 机器设备编号
        /// </summary>
        public string DispenserCode
        {
            get;
            private set;
        }
        /// <summary>
        /// 初始化新的机器驱动状态
        /// </summary>
        public bool DriverNewState
        {
            get;
            private set;
        }
        /// <summary>
        /// 初始化机器完成
        /// </summary>
        public bool DriverInitState
        {
            get;
            private set;
        }
        /// <summary>
        /// 等待执行任务
        /// </summary>
        public bool IsWaitTask
        {
            get;
            set;
        }
        /// <summary>
        /// 是否已经吸回
        /// </summary>
        public bool IsSuckBackDone
        {
            get;
            private set;
        }
        /// <summary>
        /// 当前驱动机器任务
        /// </summary>
        public TaskType DriverTask
        {
            get
            {
                return this.drivertask;
            }
            // Assigning a task also marks the job as not done, so the completion checks in the
            // reply handlers start fresh for the new task.
            private set
            {
                this.drivertask = value;
                this.jobdonestate = false;
            }
        }
        /// <summary>
        /// 当前驱动机器Job
        /// </summary>
        public BaseJob CurrentDriverJob
        {
            get;
            private set;
        }
        /// <summary>
        /// 设备配置
        /// </summary>
        public DispenserConfig DriverConfig
        {
            get
            {
                return this.driverconfig;
            }
        }
        /// <summary>
        /// 线程通讯控制
        /// </summary>
        public MyAutoResetEvent MyAutoReset
        {
            get
            {
                return this.myautoreset;
            }
        }
        /// <summary>
        /// 启动完成事件
        /// </summary>
        public event EventHandler<DriverInitDoneEventArgs> DriverInitDone;
        /// <summary>
        /// 关闭机器完成事件
        /// </summary>
        public event EventHandler<DriverShutDownDoneEventArgs> DriverShutDownDone;
        /// <summary>
        /// 任务完成事件
        /// </summary>
        public event EventHandler<DriverJobDoneEventArgs> DriverJobDone;
        /// <summary>
        /// 设备上报状态
        /// </summary>
        public event EventHandler<DriverInformationEventArgs> DriverInformation;
        /// <summary>
        /// 配料进度通知
        /// </summary>
        public event EventHandler<DispenseProgressEventArgs> DispenseProgress;
        /// <summary>
        /// 上报设备错误
        /// </summary>
        public event EventHandler<UploadDriverErrorEventArgs> UploadDriverError;
        /// <summary>
        /// 参数上传通知
        /// </summary>
        public event EventHandler<UploadDriverParamsEventArgs> UploadDriverParams;
    }
}
